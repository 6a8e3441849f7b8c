/*
 * Byte-sized user debug event codes, 0x00 to 0x07, covering master status, holiday group and time
 * zone index, time zone modes, an expected PIN and working-date violations. The trailing notes on
 * some codes give what event_P3 holds for them.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{

 public enum EventDebugUser : byte
 {
  EventDebugUserIsMaster =                          0x00, // event_P3: 0 Normal User, 1: Master User (Master cannot be Limited, Max 2048)
  EventDebugUserHolidayGroupIndex =                 0x01, // event_P3: 0 NO Holiday Group, 1,..,Max Holiday Group (8)
  EventDebugUserTimeZoneMode =                      0x02, // event_P3: Time Zone Mode (Lock Down, Card only , PIN Only, Card or PIN, Card + PIN)
  EventDebugUserHolidayTimeZoneMode =               0x03, // event_P3: Time Zone Mode (Lock Down, Card only , PIN Only, Card or PIN, Card + PIN)
  EventDebugUserExpectingPin =                      0x04,
  EventDebugUserStartWorkingDateViolation =         0x05,
  EventDebugUserLastWorkingDateViolation =          0x06,
  EventDebugUserTimeZoneIndex =                     0x07, // TimeZone Index {0..7}
 }
}
