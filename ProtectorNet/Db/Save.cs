/*
 * One of the up to five saved versions of an EmailTemplate: a name with the subject and body it
 * held when saved. The template keeps them in its Saves list and picks one by CurrentSaveId.
 */
namespace ProtectorNet.Db;

public class Save
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
}
