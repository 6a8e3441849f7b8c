/*
 * An attribute that carries a unit type from the enum below, plus an integer step and base that
 * both default to 1.
 */
namespace ProtectorNet.Utilities
{
 
  public enum UnitTypes {
    Generic = 0,
    None = Generic,
    Counts = 1,
    PIRSampling = Counts,

    MilliSeconds = 10,
    Milliseconds = MilliSeconds,
    Millisecond1By1 = MilliSeconds,
    Time_Ms = MilliSeconds,
    ms = MilliSeconds,
    Time = MilliSeconds,
    TimeSpan = MilliSeconds,
    Seconds = 11,
    Second = Seconds,
    Seconds_1 = Seconds,
    Minutes = 12,
    MINUTES = Minutes,
    Hours = 13,
    SecondScale1By100 = 14,
    TimeSpanSeconds = SecondScale1By100,
    Days = 20,
    Months = 21,
    Years = 22
  }

  public class UnitTypeAttribute : Attribute {

    public UnitTypeAttribute ( UnitTypes type, int step = 1, int numericBase = 1 )  {
      UnitType = type;
      Step = step;
      Base = numericBase;
    }
    public int Step { get; set; }
    public int Base { get; set; }
    public UnitTypes UnitType { get; set; }
  }
}
