/*
 * One span entry of a time zone table, given by Index and a start time. It can be checked by
 * DataAnnotations validation through IValidatableObject.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Controllers.Gen1.ByteTables;

/// <summary> Time span structure in a time zone table definition. </summary>
public interface ITimezoneSpan : IValidatableObject
{
    int Index { get; }
    /// <summary> Day of the week ( 0 = sunday ) </summary>
    int DayOfWeek { get; }
    /// <summary> Time in 24 hour format </summary>
    int Hour { get; }
    int Min { get; }
    /// <summary> Mode to switch to when time of day/week falls within time span </summary>
    int Mode { get; }
}
