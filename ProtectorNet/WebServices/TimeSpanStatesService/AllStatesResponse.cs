/*
 * Describes each value of the enum type T as a list entry holding its integer index, its display
 * name and its colors, which DescriptiveEnumHelper reads for that value. The constructor fills the
 * whole list, so a new instance is ready to return. A ResponseStatus property travels with the
 * list.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProtectorNet.WebServices.TimeSpanStatesService
{
    /// <summary>
    /// T has no constraint, but Enum.GetValues throws ArgumentException when T is not an enum type,
    /// so T must be an enum.
    /// </summary>
    public class StatesResponse<T> : List<StateDescription>
    {
        public StatesResponse()
        {
            // Enum.GetValues returns the values sorted by their underlying value, so the entries
            // come out in that order rather than in declaration order.
            foreach (var enumValue in Enum.GetValues(typeof(T)))
            {
                this.Add(new StateDescription
                {
                    index = (int)enumValue,
                    name = DescriptiveEnumHelper.GetDescriptionForEnum<T>((Enum)enumValue),
                    color = DescriptiveEnumHelper.GetColorValueForEnum<T>((Enum)enumValue),
                    hoverColor = DescriptiveEnumHelper.GetHoverColorValueForEnum<T>((Enum)enumValue),
                    selectedColor = DescriptiveEnumHelper.GetColorValueForEnum<T>((Enum)enumValue),
                    textColor = DescriptiveEnumHelper.GetTextColorValueForEnum<T>((Enum)enumValue)
                });
            }
        }
        /// <summary>
        /// The constructor does not set this; callers assign it.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }
    }
    public class StateDescription
    {
        [Description("Index of State")]
        public int index { get; set; }
        [Description("Name of State")]
        public string name { get; set; }
        [Description("Color of State")]
        public string color { get; set; }
        [Description("Hover Color (not used)")]
        public string hoverColor { get; set; }
        [Description("Selected Color (not used)")]
        public string selectedColor { get; set; }
        [Description("Text Color")]
        public string textColor { get; set; }
    }
}
