/*
 * A lock event the hub forwards from the lock vendor's cloud: the device and, where a credential was
 * used, its id, the notification state type and value it stands for, and when it happened (UTC).
 */
using System;

namespace ProtectorNet.Kaba.DTO.Events;

public class KabaEventDescription
{
    public string DeviceId { get; set; }
    public string CredentialId { get; set; }
    public string StateId { get; set; }
    public string StateVal { get; set; }
    public DateTime UtcTime { get; set; }
}
