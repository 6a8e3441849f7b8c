/*
 * The minimal identity a token is issued for: an id and its owning customer id.
 */
namespace ProtectorNet.Auth.Abstract
{
  public interface ITokenEntity
  {
    int Id { get; }
    int CustomerId { get; }
  }
}
