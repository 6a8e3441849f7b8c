/*
 * Builds one 8-byte packet that sets a panel's clock and waits for NewTimeAccepted. GetPayloadData
 * reads DateTime.UtcNow when the payload is built. It moves that time into TimeZone, or by
 * ManualTimeOffset hours, then takes off an hour if TimeZone reports daylight saving. Each field
 * is then sent as packed BCD, followed by a zero byte. TimeZone must be set before GetPayloadData
 * runs, because the daylight check uses it on both paths, and the one-argument constructor does
 * not set it.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class HeresYourNewTimeCommand : CommandBase, IGen1Command
    {
        private uint panelId;
        private DateTime newTime;

        public HeresYourNewTimeCommand(uint panelId)
            : base(panelId)
        {
            this.panelId = panelId;
        }

        public HeresYourNewTimeCommand(uint panelId, DateTime newTime, TimeZoneInfo tzInfo, double? manualTimeOffset)
            : base(panelId)
        {
            this.NewTime = newTime;
            this.TimeZone = tzInfo;
            this.panelId = panelId;
            this.ManualTimeOffset = manualTimeOffset;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // With no ManualTimeOffset, the UTC time is converted into TimeZone. Otherwise the
            // hours are added directly, so 2.5 moves the time forward by 2 hours 30 minutes.
            DateTime timeToSend = DateTime.UtcNow;
            if (!ManualTimeOffset.HasValue)
                timeToSend = TimeZoneInfo.ConvertTime(timeToSend, TimeZone);
            else
                timeToSend = timeToSend.AddHours(ManualTimeOffset.Value);

            //this is to force daylight savings off, since it doesnt seem to work
            if (TimeZone.IsDaylightSavingTime(timeToSend))
                timeToSend = timeToSend.AddHours(-1);

            var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse);

            int year = timeToSend.Year;
            int month = timeToSend.Month;
            int day = timeToSend.Day;
            int dow = (int)timeToSend.DayOfWeek;
            int hour = timeToSend.Hour;
            int min = timeToSend.Minute;
            int sec = timeToSend.Second;

            //some validity checks for bad system clocks    
            if (year > 99) year = year % 100;
            // DateTime already keeps month, day, hour, minute, second and day of week in range, so
            // in practice only the year reduction changes a value. For example, 2031 becomes 31.
            if (year < 0) year = 0;
            if (month < 1) month = 1;
            if (month > 12) month = 1;
            if (day < 1) day = 1;
            if (day > 31) day = 1;
            if (dow > 6) dow = 0;
            if (hour > 23) hour = 0;
            if (min > 59) min = 0;
            if (sec > 59) sec = 0;

            // Packed BCD puts the tens digit in the high nibble and the units in the low nibble,
            // so 31 becomes 0x31 and 59 becomes 0x59. The day of week is sent as a raw 0 to 6 (0
            // is Sunday), and the trailing 0 fills the eighth byte.
            var data = new byte[] { (byte)(((year / 10) << 4) + (year % 10))
                                    , (byte)(((month / 10) << 4) + (month % 10))
                                    , (byte)(((day / 10) << 4) + (day % 10))
                                    , (byte)dow
                                    , (byte)(((hour / 10) << 4) + (hour % 10))
                                    , (byte)(((min / 10) << 4) + (min % 10))
                                    , (byte)(((sec / 10) << 4) + (sec % 10))
                                    , 0 };

            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);

            return new List<TablePacket>() { packet };
        }

        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)this.PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.NewTimeAccepted;

        public override PanelPacketType? FailedResponse => null;


        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewTime;

        public override uint PanelId
        {
            get => panelId;
            set => panelId = value;
        }
        [InputParameterAttribute(typeof(DateTime), 1)]
        public DateTime NewTime
        {
            get => newTime;
            set => newTime = value;
        }

        /// <summary>
        /// Used both for the conversion and for the daylight-saving check, so it must not be null
        /// when the payload is built.
        /// </summary>
        public TimeZoneInfo TimeZone { get; set; }

        /// <summary>
        /// A whole or fractional number of hours added to UTC. When it is set, it replaces the time
        /// zone conversion but not the daylight check.
        /// </summary>
        public double? ManualTimeOffset { get; set; }

    }
}
