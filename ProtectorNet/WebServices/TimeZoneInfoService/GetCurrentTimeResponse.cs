/*
 * Carries the server's current time as an HH:mm:ss string.
 */
namespace ProtectorNet.WebServices.TimeZoneInfoService {
  public class GetCurrentTimeResponse {
    public string Time { get; set; }
  }
}
