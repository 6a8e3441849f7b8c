/*
 * Holds the outcome of an intercom connection check: a status plus keyed reasons and notes, each
 * with string parameters. Fail sets the status to Failed and records a reason. Fail and Note both
 * return the same object, so calls can be chained.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class IntercomCheckReason
    {
        public string Key { get; set; } = null!;

        public Dictionary<string, string?> Params { get; set; } = new();

        public IntercomCheckReason() { }
        public IntercomCheckReason(string key, params (string, object?)[] values)
        {
            Key = key;
            // Each value is stored as its ToString text, null stays null, and a repeated key keeps
            // the last value; for example ("port", 5060) stores "5060".
            foreach (var (k, v) in values) Params[k] = v?.ToString();
        }
    }

    public class IntercomCheckResult
    {
        public IntercomCheckStatus Result {get; set;}
        public List<IntercomCheckReason> Reasons { get; set; } = new();
        public List<IntercomCheckReason> Notes { get; set; } = new();

        public Dictionary<string, string>? Details { get; set; } = new();

        public IntercomCheckResult Fail(string key, params (string, object?)[] values)
        {
            Result = IntercomCheckStatus.Failed;
            Reasons.Add(new IntercomCheckReason(key, values));
            return this;
        }

        // Doesnt't mutate the Succeeded status, indicating the check still succeeded.
        public IntercomCheckResult Note(string key, params (string, object?)[] values)
        {
            Notes.Add(new IntercomCheckReason(key, values));
            return this; 
        }
    }
}
