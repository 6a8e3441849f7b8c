/*
 * Lifecycle of a service account request; Pending is the zero value and therefore the default.
 */
namespace ProtectorNet.Auth.Abstract
{
  public enum ServiceAccountRequestStatus
  {
    Pending = 0,
    Approved = 1,
    Rejected = 2,
  }
}
