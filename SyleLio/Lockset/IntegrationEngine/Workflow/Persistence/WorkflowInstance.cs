/*
 * Holds the stored state of one running recipe: which recipe it is, the integration and external
 * references it targets, its status, current step, retry count and next due time. The record is
 * immutable, so each progress update replaces the stored instance with a copy. CreatedAt,
 * UpdatedAt and NextRunAt take the UTC time when the object is built, so a new instance is due at
 * once.
 */
using ProtectorNet.Lockset.Abstract;

namespace ProtectorNet.Lockset.IntegrationEngine.Workflow.Persistence;

/// <summary>
/// Worker tarafından surekli calistirilabilmek icin nextRun ile çalışan kalıcı recipe instance
/// </summary>
public sealed record WorkflowInstance
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public required IntegrationKey IntegrationKey { get; init; }

    /// <summary>
    /// Hangi recipe çalışıyor (DI’dan çözeceğiz)
    /// </summary>
    public required string RecipeName { get; init; }

    /// <summary>
    /// Gateway external id (routing)
    /// </summary>
    public ExternalRef? GatewayExternalId { get; init; }

    /// <summary>
    /// Örnek: localsetExternalId cache edilebilir (resolve sonrası)
    /// </summary>
    public ExternalRef? LocksetExternalId { get; init; }

    /// <summary>
    /// A new instance starts Pending at step 0 with no attempts made.
    /// </summary>
    public WorkflowStatus Status { get; init; } = WorkflowStatus.Pending;

    /// <summary>
    /// Sağlık ile bir sonraki adım indexi 
    /// Worker tarafından o anki açık workflowın işlenmeye hazır olup olmadığı kontrol edilecek.
    /// Hazırsa gerekli şartlar ile iş yürütülecek burada execute dönmeli ardından koşullar gerçekleşince nextStep denmeli bu durum next index ile retry gösteriyor.
    /// </summary>
    public int CurrentStepIndex { get; init; } = 0;

    /// <summary>
    /// Retry Workflow adımı için
    /// </summary>
    public int Attempt { get; init; } = 0;

    /// <summary>
    /// Worker tarafından kontrol edip açık tetiklenme olup olmadığını kontrol etmoen kullanılıyor varsayılan olarak şimdiki zaman
    /// </summary>
    public DateTimeOffset NextRunAt { get; init; } = DateTimeOffset.UtcNow;

    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// This value is not refreshed automatically: a copy made with `with` keeps the old UpdatedAt
    /// unless the caller sets it.
    /// </summary>
    public DateTimeOffset UpdatedAt { get; init; } = DateTimeOffset.UtcNow;

    public string? LastError { get; init; }
}
