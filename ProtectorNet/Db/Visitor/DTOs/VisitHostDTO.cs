/*
 * VisitHostDTO is what VisitHost.ToDTO builds, taking EmailAddress from User.Email; Host drops the
 * record and visit ids and adds an IsTemporary flag.
 */
using System;



using System.Text.Json.Serialization;
namespace ProtectorNet.Db.Visitor.DTOs;

public class VisitHostDTO
{
    public int Id { get; set; }
    public int VisitId { get; set; }
    public int UserId { get; set; }
    public String FirstName { get; set; }
    public String LastName { get; set; }
    public String EmailAddress { get; set; }
}

public class Host
{
    public int UserId { get; set; }
    public String FirstName { get; set; }
    public String LastName { get; set; }
    public String EmailAddress { get; set; }
    public bool IsTemporary { get; set; }
}
