/*
 * Holds one visitor e-mail template for a customer, with built-in default subject and body texts
 * keyed by Name and up to five saved custom versions. Subject and Body come from the save whose Id
 * equals CurrentSaveId, and fall back to the defaults when no save matches. SetHTML puts the
 * current body and subject into a layout, and Fill supplies placeholder values. The Html getter
 * applies those values each time it is read, and Variables lists the bracketed placeholders that
 * are still unfilled.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db;

// Since it's horrible to export locale resources to servery, the best option is to hide them here
public class EmailTemplate : IActor, IBelongToACustomer
{
    // Save our html override for later

    /// <summary>
    /// The message you asked to be sent
    /// </summary>
    private string? _html;
    /// <summary>
    /// Name/value pairs from Fill, applied only when Html is read, so they can be set before or
    /// after SetHTML.
    /// </summary>
    private List<Tuple<string, string>>? _variables;
    
    public int Id { get; set; }
    public TemplateType Type { get; set; }
    public string Name { get; set; }
    public string? FileName { get; set; }


    // Yes, this could be done with the CultureInfo, but it's so much cleaner like this.
    private static Dictionary<string, string> _defaultSubject = new()
    {
        {"Invitation-attendee", "Visit Invitation"},
        {"Invitation-host", "Visit Invitation"},
        {"VisitStatus", "Visit Cancelled"},
        {"CancelNotification-host", "Visit Cancelled"},
        {"CancelNotification-attendee", "Visit Cancelled"},
        {"MobileCredentialEnrollment", "Visit Invitation"},
        {"CheckinSuccess-attendee", "Check-in"},
        {"CheckinSuccess-host", "Check-in"},
        {"ApproveRequest", "Visit Approval Request"}
    };
    
    /// <summary>
    /// Keys match those of the subject table; Subject and Body index both tables by Name, so a Name
    /// missing from either one throws KeyNotFoundException unless a current save supplies the text.
    /// </summary>
    private static Dictionary<string, string> _defaultBody = new()
    {
        {"Invitation-attendee", "We are pleased to invite you to visit us on <strong>[DATE] at [TIME]</strong>. <br><br>"},
        {"Invitation-host", "A new visit has been scheduled on <strong>[date] at [time]</strong>. "},
        {"VisitStatus", "Visit [visitName] status has been updated to [status]"},
        {"CancelNotification-host", "Due to unforeseen circumstances, we regret to inform you that the planned visit has been canceled. We apologize for any inconvenience caused and will keep you updated on any rescheduling."},
        {"CancelNotification-attendee", "Due to unforeseen circumstances, we regret to inform you that the planned visit has been canceled. We apologize for any inconvenience caused and will keep you updated on any rescheduling."},
        {"MobileCredentialEnrollment", "Visit Invitation"},
        {"CheckinSuccess-attendee", "Your check-in was successful! Thank you for your prompt action, and we look forward to your visit."},
        {"CheckinSuccess-host", "The attendee has successfully checked in."},
        {"ApproveRequest", "I would like to request approval of visit on [date]. Please let me know if this is convenient, or if any adjustments are needed."}
    };


    /// <summary>
    /// The default email subject defined by us
    /// </summary>
    public string Subject => CurrentSave?.Subject ?? _defaultSubject[Name];
    
    /// <summary>
    /// The default email html body defined by us
    /// </summary>
    public string Body => CurrentSave?.Body ?? _defaultBody[Name];
    
    /// <summary>
    /// The user defined html mesasge, if exists. Otherwise, null
    /// </summary>
    public string? Html 
    {
        // Replaces each [name] token case-insensitively with its value, so ("visitName", "Lobby
        // tour") turns "Visit [visitName] status" into "Visit Lobby tour status"; tokens with no
        // matching pair stay as they are.
        get
        {
            if (string.IsNullOrEmpty(_html))
                return null;
            
            var html = _html;
            foreach (var variable in _variables ?? new List<Tuple<string, string>>())
            {
                html = html.Replace($"[{variable.Item1}]", variable.Item2, StringComparison.OrdinalIgnoreCase);
            }

            return html;
        }
    }    
        
    /// <summary>
    /// All variables inside the body
    /// </summary>
    public List<string> Variables
    {
        get
        {
            // Reads the filled Html, so only placeholders left without a value are returned.
            if (Html == null)
                return new List<string>();
            
            // Captures the text between each '[' and the nearest following ']', so "At [TIME] on
            // [date]" gives TIME and date, without the brackets.
            return System.Text.RegularExpressions.Regex.Matches(Html, "(?<=\\[).+?(?=\\])")
                .Select(x => x.Value).ToList();
        }
    }
    
    /// <summary>
    /// Copies Body and Subject at call time, so a later change of CurrentSaveId does not change
    /// stored html; {{body}} is replaced first, so a {{subject}} inside the body text is also
    /// replaced.
    /// </summary>
    public void SetHTML(string? html) => _html = html?.Replace("{{body}}", Body).Replace("{{subject}}", Subject);
    
    public void Fill(List<Tuple<string, string>> variables) => _variables = variables;
    
    private readonly List<Save> _saves = new();

    public void AddSave(Save save)
    {
        // With five saves already held, a sixth throws and the list is left unchanged.
        if (Saves.Count >= 5)
        {
            throw new InvalidOperationException("You only can save up to 5");
        }
        _saves.Add(save);
    }

    public void Update(Save save)
    {
        // The save must already be in the list under the same Id; SingleOrDefault throws if two
        // share it.
        var toUpdate = _saves.SingleOrDefault(x => x.Id == save.Id);
        // Only the name comes from the passed save; subject and body are copied from this
        // template's current Subject and Body.
        toUpdate.Name = save.Name;
        toUpdate.Subject = this.Subject;
        toUpdate.Body = this.Body;
    }
    
    public void RemoveSave(Save save)
    {
        _saves.Remove(save);
    }
    
    public int CustomerId { get; set; }
    public Customer Customer { get; set; }
    public IReadOnlyCollection<Save> Saves => _saves.AsReadOnly();
    /// <summary>
    /// Null when CurrentSaveId matches no save, for example 0 with no save of that Id, which makes
    /// Subject and Body use the defaults.
    /// </summary>
    public Save CurrentSave => Saves?.Where(x => x.Id == CurrentSaveId).SingleOrDefault();
    public int CurrentSaveId { get; set; }
}
