/*
 * An attribute that carries a unit type from the enum below, plus an integer step and base that
 * both default to 1.
 */
namespace ProtectorNet.Utilities
{
 
  public enum UnitTypes {
    Generic = 0,

    MilliSeconds = 10,
    Seconds = 11,
    Minutes = 12,
    Hours = 13,
    Days = 20,
    Months = 21,
    Years = 22,
    SecondScale1By100 = 14,
    PIRSampling = 30,
    None = Generic,
    Milliseconds = MilliSeconds, ms = MilliSeconds, Time_Ms = MilliSeconds, Millisecond1By1 = MilliSeconds, Time = MilliSeconds,
    MINUTES = Minutes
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
