/*
 * Acknowledges a panel login and sets its clock in the same packet, of type Login_Ack_With_Time,
 * with no reply expected. The payload is the time in 7 packed-BCD fields and one zero byte,
 * followed by the cipher session number when the session is encrypted. The time is taken from
 * DateTime.UtcNow when the payload is built. It is shifted by TimeZone or ManualTimeOffset, then
 * has an hour removed if TimeZone reports daylight saving.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProtectorNet.Controllers
{
	public class LoginAcknowledgeWithNewTimeCommand : CommandBase
	{
		private uint panelId;
		public LoginAcknowledgeWithNewTimeCommand(uint panelId, DateTime newTime, TimeZoneInfo tzInfo, double? manualTimeOffset = null)
			: base(panelId)
		{
			this.NewTime = newTime;
			this.TimeZone = tzInfo;
			this.panelId = panelId;
			this.ManualTimeOffset = manualTimeOffset;
		}

		public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				var timeToSend = DateTime.UtcNow; //Panel interprets time sent as local time therefore system need to use utc time 								


				// TimeZone must be non-null even when ManualTimeOffset is set, because the
				// daylight check below calls it on both paths.
				if (!this.ManualTimeOffset.HasValue)
					timeToSend = TimeZoneInfo.ConvertTime(timeToSend, this.TimeZone);
				else
					timeToSend = timeToSend.AddHours(ManualTimeOffset.Value);


				//this is to force daylight savings off, since it doesnt seem to work
				if (TimeZone.IsDaylightSavingTime(timeToSend))
					timeToSend = timeToSend.AddHours(-1);


				int year = timeToSend.Year;
				int month = timeToSend.Month;
				int day = timeToSend.Day;
				int dow = (int)timeToSend.DayOfWeek;
				int hour = timeToSend.Hour;
				int min = timeToSend.Minute;
				int sec = timeToSend.Second;


				//some validity checks for bad system clocks    
				if (year > 99) year = year % 100;
				if (year < 0) year = 0;
				if (month < 1) month = 1;
				if (month > 12) month = 1;
				if (day < 1) day = 1;
				if (day > 31) day = 1;
				if (dow > 6) dow = 0;
				if (hour > 23) hour = 0;
				if (min > 59) min = 0;
				if (sec > 59) sec = 0;


				ByteWriter.WriteTo(stream, true, writer =>
				{
					// Worked example: 16:07:09 on a Tuesday in year 31 is written as 31, month,
					// day, 02, 16, 07, 09, then one zero byte.
					writer.WriteByte((byte)(((year / 10) << 4) + (year % 10)))
						.WriteByte((byte)(((month / 10) << 4) + (month % 10)))
						.WriteByte((byte)(((day / 10) << 4) + (day % 10)))
						.WriteByte((byte)dow)
						.WriteByte((byte)(((hour / 10) << 4) + (hour % 10)))
						.WriteByte((byte)(((min / 10) << 4) + (min % 10)))
						.WriteByte((byte)(((sec / 10) << 4) + (sec % 10)))
						.WritePadding(1, 0);
					// Write cipher session number only when the session is encrypted
					if (session.IsEncypted) writer.WriteUInt(EncryptionHelper.CipherSessionNumber(session.SessionId));
				});

				var packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse);

				var data = stream.ToArray();
				packet.InitPayloadBuffer(0, data.Length);
				packet.SetPayload(data);

				return new List<TablePacket>() { packet };
			}
		}

		public override bool HasIDByte => false;

		public override byte CommandIdentifier => (byte)this.PacketType;

		public override bool IsAcknowledgement => true;

		public override bool RequiresReponse => false;

		public override PanelPacketType? SuccessResponse => null;

		public override PanelPacketType? FailedResponse => null;

		public DateTime NewTime { get; set; }

		public TimeZoneInfo TimeZone { get; set; }

		/// <summary>
		/// Hours added to UTC in place of the TimeZone conversion. The constructor defaults it to
		/// null.
		/// </summary>
		public double? ManualTimeOffset { get; set; }


		public override ServerPacketType PacketType => ServerPacketType.Login_Ack_With_Time;

		public override uint PanelId
		{
			get => panelId;
			set => panelId = value;
		}
	}
}
