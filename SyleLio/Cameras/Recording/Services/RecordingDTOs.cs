/*
 * Each class is a data-only body that shares a CallId, which links the separate events of one
 * call; no validation or defaults are applied.
 */
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db.Intercoms;

namespace ProtectorNet.Cameras.Recording.Services;
public class CallIncomingBody
{
    public Guid CallId { get; set; }
    public CallSourceType SourceType { get; set; }
    public int SourceId { get; set; }
    public string Extension { get; set; }
    public bool SupportsVideo { get; set; }
}

public class CallRingingBody
{
    public Guid CallId { get; set; }
    public CallDestinationType DestType { get; set; }
    public string Number { get; set; }
    public int Timeout { get; set; }
    public bool Parallel { get; set; }
}

public class CallAnswerBody
{
    public Guid CallId { get; set; }
    public CallDestinationType DestType { get; set; }
    /// <summary>
    /// Nullable here, whereas the ringing body declares Number non-nullable.
    /// </summary>
    public string? Number { get; set; }
}

public class CallRingingEndBody
{
    public Guid CallId { get; set; }
    public CallDestinationType DestType { get; set; }
    public string? Number { get; set; }
}

public class CallHangupBody
{
    public Guid CallId { get; set; }
    /// <summary>
    /// Integer count whose unit is set by the sender.
    /// </summary>
    public int Duration { get; set; }
}

public class CallDTMFToneBody
{
    public Guid CallId { get; set; }
    /// <summary>
    /// May be null.
    /// </summary>
    public string? Tone { get; set; }
}
