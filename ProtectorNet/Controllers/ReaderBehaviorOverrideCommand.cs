/*
 * Turns a requested reader behavior override into one GeneralCommand packet that expects a
 * GeneralCommand_Ack. The payload layout depends on the session. When PanelModelHelpers.PRS
 * returns true for it, a 6-byte layout starting with indicator 4 or 5 is used, and each behavior
 * maps to fixed byte values. Otherwise an 8-byte layout starting with 3 carries the stop flag, the
 * reader index and the behavior's numeric value. Behavior, IsStop and ReaderIndex are read only
 * when GetPayloadData runs, so they can still be changed after construction.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Controllers
{
    public class ReaderBehaviorOverrideCommand : CommandBase, IGen1Command
    {
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
            byte[] data = Array.Empty<byte>();
            // Bytes not written by a case stay zero. A behavior with no case below is sent with
            // bytes 2 to 5 all zero after the indicator and reader index.
            if (PanelModelHelpers.PRS<IPanelSession>(PanelModelHelpers.Is<IPanelSession>(session)))
            {
                data = new byte[6];
                data[0] = 4; // Packet indicator for new reader overrides.
                data[1] = ReaderIndex;
                switch (Behavior)
                {
                    // IsStop is ignored for None, ReaderOutputLedTurnOff, ReaderOutputBuzzerTurnOff
                    // and LEDsReadyToArm, which always send the same bytes.
                    case ReaderBehaviorOverrides.None:
                        data[2] = 2;
                        data[3] = 0;
                        break;
                    case ReaderBehaviorOverrides.ReaderOutputLedTurnOff:
                        // This case and LEDsReadyToArm switch the indicator byte to 5 and fill all
                        // six bytes, where the other cases leave bytes 4 and 5 at zero.
                        data[0] = 5;
                        data[2] = 2;
                        data[3] = 0xFF;
                        data[4] = 0xFF;
                        data[5] = 0;
                        break;
                    case ReaderBehaviorOverrides.ReaderOutputBuzzerTurnOff:
                        data[2] = 1;
                        data[3] = 0;
                        break;
                    case ReaderBehaviorOverrides.LocalUnlock:
                        data[2] = 1;
                        // For the lock and unlock cases, stopping puts 0 in byte 3 in place of the
                        // behavior's code. For example, LocalUnlock on reader 2 sends 04 02 01 05
                        // 00 00 to start and 04 02 01 00 00 00 to stop.
                        data[3] = IsStop ? (byte)0 : (byte)5;
                        break;
                    case ReaderBehaviorOverrides.RemoteUnlock:
                        data[2] = 1;
                        data[3] = IsStop ? (byte)0 : (byte)6;
                        break;
                    case ReaderBehaviorOverrides.LocalUnlockWithoutLED:
                        data[2] = 2;
                        data[3] = IsStop ? (byte)0 : (byte)10;
                        break;
                    case ReaderBehaviorOverrides.RemoteUnlockWithoutLED:
                        data[2] = 2;
                        data[3] = IsStop ? (byte)0 : (byte)11;
                        break;
                    case ReaderBehaviorOverrides.LocalLock:
                        data[2] = 2;
                        data[3] = IsStop ? (byte)0 : (byte)9;
                        break;
                    case ReaderBehaviorOverrides.LEDsReadyToArm:
                        data[0] = 5;
                        data[2] = 2;
                        data[3] = 1;
                        data[4] = 5;
                        data[5] = 1;
                        break;
                    case ReaderBehaviorOverrides.RemoteLock:
                        data[2] = 2;
                        data[3] = IsStop ? (byte)0 : (byte)8;
                        break;
                }
            }
            else
            {
                data = new byte[8];
                byte behaviorByte = (byte)Behavior;
                data[0] = 3;
                // The stop flag is stored inverted: 0 means stop and 1 means start.
                data[1] = (byte)(IsStop ? 0 : 1);
                data[2] = ReaderIndex;
                // Only the behavior's low byte is used, and bytes 4 to 7 end up zero. For example,
                // a behavior of value 7 on reader 2, not stopping, gives 03 01 02 07 00 00 00 00.
                data[3] = behaviorByte;
                data[4] = (byte)(behaviorByte >> 8);
                data[5] = (byte)(0);
                data[6] = (byte)(0);
                data[7] = (byte)(0);
            }
            packet.InitPayloadBuffer(0, data.Length);
            packet.SetPayload(data);
            return new TablePacket[] { packet };
        }

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.GeneralCommand_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.GeneralCommand;

        public override uint PanelId { get; set; }
        public override bool HasIDByte => true;

        public ReaderBehaviorOverrides Behavior { get; set; }

        public bool IsStop { get; set; }

        public byte ReaderIndex { get; set; }

        public ReaderBehaviorOverrideCommand(uint panelId) : base(panelId)
        {
        }

        public ReaderBehaviorOverrideCommand(uint panelId, byte readerIndex, ReaderBehaviorOverrides behavior, bool stop = false) : base(panelId)
        {
            Behavior = behavior;
            IsStop = stop;
            ReaderIndex = readerIndex;
        }

        /// <summary>
        /// Behavior keeps its default value until the property is set.
        /// </summary>
        public ReaderBehaviorOverrideCommand(uint panelId, byte readerIndex, bool stop = false) : base(panelId)
        {
            IsStop = stop;
            ReaderIndex = readerIndex;
        }
    }
}
