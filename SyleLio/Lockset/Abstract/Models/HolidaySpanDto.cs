/*
 * Describes a holiday as a start and end date with an action code.
 */
using System;

namespace ProtectorNet.Lockset.Abstract.Models;

public sealed record HolidaySpanDto(
    DateTime StartDate,
    DateTime EndDate,
    string ActionCode
);
