/*
 * Carries a visitor door-access result: validity, user name, reader, optional expiry and a count
 * of uses.
 */
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.TransactionReportResponse;

namespace ProtectorNet.WebAPI.UserControllers.VisitorDoorService;

public class VisitorDetails
{
  public bool Valid { get; set; }
  public string User { get; set; }
  public string Reader { get; set; }
  public DateTime? ExpiresOn { get; set; }
  public int Uses { get; set; }
}
