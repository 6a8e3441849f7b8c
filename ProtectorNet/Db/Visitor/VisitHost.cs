/*
 * Links a user as host of a visit and flattens that link, with the user's name and email, into a
 * VisitHostDTO.
 */
using ProtectorNet.Db.Visitor.DTOs;

namespace ProtectorNet.Db.Visitor;

public class VisitHost
{
    public int Id { get; set; }
    public int VisitId { get; set; }
    public Visit? Visit { get; set; }
    public int UserId { get; set; }
    public User? User { get; set; }

    public VisitHost() { }

    /// <summary>
    /// Sets the Visit navigation property rather than VisitId; userId must be positive.
    /// </summary>
    public VisitHost(Visit visit, int userId)
    {
        if (userId <= 0 || userId > Int32.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(userId));
        }

        UserId = userId;

        this.Visit = visit;
    }

    /// <summary>
    /// Both ids must be positive, otherwise ArgumentOutOfRangeException names the bad one; userId
    /// is checked first.
    /// </summary>
    public VisitHost(int visitId, int userId)
    {
        if (userId <= 0 || userId > Int32.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(userId));
        }

        UserId = userId;

        if (visitId <= 0 || visitId > Int32.MaxValue)
            throw new ArgumentOutOfRangeException(nameof(visitId));
        VisitId = visitId;
    }

    /// <summary>
    /// User must be loaded, since UserId, the names and the email are all read from it.
    /// </summary>
    public VisitHostDTO ToDTO()
    {
        return new VisitHostDTO
        {
            Id = Id,
            VisitId = VisitId,
            UserId = User.Id,
            FirstName = User.FirstName,
            LastName = User.LastName,
            EmailAddress = User.Email,
        };
    }
}
