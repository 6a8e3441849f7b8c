/*
 * Clock abstraction that supplies the current UTC and local time to date calculations.
 */
using System;

namespace ProtectorNet.DateHelpers;

public interface ITimeProvider
{
    DateTime UtcNow();
    DateTime Now();
}
