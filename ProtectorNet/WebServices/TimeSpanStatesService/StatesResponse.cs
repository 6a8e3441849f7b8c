/*
 * Turns each value of enum type T into a StateDescription. Only values that DescriptiveEnumHelper
 * marks as selectable are kept, so the list holds the options a client can pick, with their labels
 * and colours. The constructor does all the work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.TimeSpanStatesService {
  public class StatesResponse<T> : List<StateDescription> {
    /// <summary>
    /// Constructor
    /// </summary>
    public StatesResponse() {
      // GetValues throws ArgumentException unless T is an enum. It returns the values sorted by
      // their numeric value, so entries keep that order.
      foreach (var val in Enum.GetValues(typeof(T))) {
        if (!DescriptiveEnumHelper.GetIsSelectableForEnum<T>((Enum)val)) {
          continue;
        }
        // Unboxing to int needs T to be int-backed, or it throws InvalidCastException.
        // selectedColor reuses the normal colour value.
        Add(new StateDescription {
          index = (int)val,
          name = DescriptiveEnumHelper.GetDescriptionForEnum<T>((Enum)val, null),
          color = DescriptiveEnumHelper.GetColorValueForEnum<T>((Enum)val),
          hoverColor = DescriptiveEnumHelper.GetHoverColorValueForEnum<T>((Enum)val),
          selectedColor = DescriptiveEnumHelper.GetColorValueForEnum<T>((Enum)val),
          textColor = DescriptiveEnumHelper.GetTextColorValueForEnum<T>((Enum)val)
        });
      }
    }

    /// <summary>
    /// Statuse of the response
    /// </summary>
    public ResponseStatus ResponseStatus { get; set; }
  }

  public class StateDescription {
    [Description( "Index of State" )]
    public int index { get; set; }

    [Description( "Name of State" )]
    public string name { get; set; }

    [Description( "Color of State" )]
    public string color { get; set; }

    [Description( "Hover Color (not used)" )]
    public string hoverColor { get; set; }

    [Description( "Selected Color (not used)" )]
    public string selectedColor { get; set; }

    [Description( "Text Color" )]
    public string textColor { get; set; }
  }
}
