/*
 * Sends the panel a clock reading taken from the current UTC time when the payload is built, then
 * shifted by a time-zone or manual offset. The reading is seven bytes for year, month, day,
 * weekday, hour, minute and second, all but the weekday in packed decimal digits, followed by a
 * trailing zero. With ManualTimeOffset unset, the DateHelpers standard offset for TimeZone is
 * applied instead.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class HeresYourNewTimeCommand : CommandBase
    {
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var utcNow = DateTime.UtcNow;
            // Without a manual offset, adds the StandardOffset that DateHelpers reports for
            // TimeZone at this instant.
            if (!ManualTimeOffset.HasValue)
                utcNow = utcNow.Add(DateHelpers.DaylightSavings.GetPanelTimeSettings(TimeZone, utcNow).StandardOffset);
            else 
            {
                // The manual offset is in hours and may be fractional. TimeZone must be non-null
                // here because its method is called. The daylight check runs on the already
                // shifted value, not on UTC.
                utcNow = utcNow.AddHours(ManualTimeOffset.Value);
                if (TimeZone.IsDaylightSavingTime(utcNow))
                    utcNow = utcNow.AddHours(-1); // If its daylight savings, subtract an hour if we havent already
            }

            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);

            // The year keeps only its last two digits, so 2024 becomes 24. The other checks reset
            // any field outside its range to the first valid value: month or day to 1, and
            // weekday, hour, minute or second to 0.
            int year = utcNow.Year, month = utcNow.Month, day = utcNow.Day, dow = (int)utcNow.DayOfWeek, hour = utcNow.Hour, minute = utcNow.Minute, sec = utcNow.Second;
            if (year > 99)
                year %= 100;

            if (year < 0)
                year = 0;

            if (month < 1)
                month = 1;
            if (month > 12)
                month = 1;

            if (day < 1)
                day = 1;
            if (day > 31)
                day = 1;


            if (dow > 6)
                dow = 0;

            if (hour > 23)
                hour = 0;

            if (minute > 59)
                minute = 0;

            if (sec > 59)
                sec = 0;

            // Each number packs its tens digit into the high nibble and its units digit into the
            // low nibble: minute 47 becomes (4 << 4) + 7 = 0x47. The weekday is sent as its plain
            // DayOfWeek value, Sunday 0 to Saturday 6.
            byte[] buffer = new byte[] { (byte)((year / 10 << 4) + (year % 10)),
                                         (byte)((month / 10 << 4) + (month % 10)),
                                         (byte)((day / 10 << 4) + (day % 10)),
                                         (byte)dow,
                                         (byte)((hour / 10 << 4) + (hour % 10)),
                                         (byte)((minute / 10 << 4) + (minute % 10)),
                                         (byte)((sec / 10 << 4) + (sec % 10))
                                         , 0 }; //Last value seems to act as an error check

            packet.InitPayloadBuffer(0, buffer.Length);
            packet.SetPayload(buffer);

            return new List<TablePacket> { packet };
        }

        private uint panelId;
        private DateTime newTime;

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.HeresYourNewTime_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewTime;

        public override uint PanelId { get => panelId; set => panelId = value; }

        /// <summary>
        /// Order 1 makes this the first value for the reflection helpers in CommandBase.
        /// </summary>
        [InputParameter(typeof(DateTime), 1)]
        public DateTime NewTime { get => newTime; set => newTime = value; }

        public TimeZoneInfo TimeZone { get; set; }
        
        /// <summary>
        /// Null selects the time-zone standard offset, and a value selects the manual-hours path.
        /// </summary>
        public double? ManualTimeOffset { get; set; }

        /// <summary>
        /// Leaves TimeZone and ManualTimeOffset null, so GetPayloadData takes the zone-based path
        /// with no zone unless TimeZone is set first.
        /// </summary>
        public HeresYourNewTimeCommand(uint panelId) : base(panelId)
        {
            this.panelId = panelId;
        }

        public HeresYourNewTimeCommand(uint panelId, DateTime newTime, TimeZoneInfo tzInfo, double? manualTimeOffset = null) : base(panelId)
        {
            NewTime = newTime;
            TimeZone = tzInfo;
            this.panelId = panelId;
            ManualTimeOffset = manualTimeOffset;
        }
    }
}
