namespace ProtectorNet.Controllers.Gen1.Status;

public enum EmergencyAlarmStatus
{
    // 5장.패킷 데이터 포멧
    // 93/CA/D7(0xC, 0x20)–Realtime status message
    // 4번 단락 : Door Status Byte – 참조
    // [7-3] 필드
    // 100 & „User open the door‟ 중에서 EmergencyOpenMode를 bit 3 ~ 7번으로 옮김
    // [2-2] 필드
    // bit 2번 : 0이면 정상, 1이면 emergency activated
    // [1-0] 필드	 00 = 비정상, 01 = inactive, 10 = active
    Unknown, // Not included in panel defined statuses

    /// <summary>
    /// The enum numbers equal the field bits described above: 01 is Inactive (1) and 10 is Active
    /// (2).
    /// </summary>
    Inactive, // Emergency is off
    Active, // Emergency alarm is functioning
}
