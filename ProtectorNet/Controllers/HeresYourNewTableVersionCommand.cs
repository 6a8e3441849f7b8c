/*
 * Sends the panel a version number for every table of the enum type T, plus a bitmask of the
 * tables that the dictionary lists. The mask is four bytes for sessions in the new format and two
 * bytes otherwise. PanelId comes from the session through the base constructor and stays 0 without
 * one.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class HeresYourNewTableVersionCommand<T> : CommandBase
    {
        public override bool HasIDByte => true;

        public override byte CommandIdentifier => (byte)PacketType;

        public override bool IsAcknowledgement => false;

        public override bool RequiresReponse => true;

        public override PanelPacketType? SuccessResponse => PanelPacketType.HeresYourNewTableVersions_Ack;

        public override PanelPacketType? FailedResponse => null;

        public override ServerPacketType PacketType => ServerPacketType.HeresYourNewTableVersions;

        public override uint PanelId { get; set; }

        public Dictionary<T, uint> TableVersions { get; set; }

        public HeresYourNewTableVersionCommand(IGen1PanelSession associatedPanel, Dictionary<T, uint> tableVersions) : base(associatedPanel)
        {
            TableVersions = tableVersions;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            uint affected = 0;
            // Each listed table with enum value n ORs in 1 << (n - 1), which is its own bit: the
            // target tables start at 1, so value 1 adds 0b1 and value 3 adds 0b100.
            foreach (var item in Enum.GetValues(typeof(T)))
            {
                if (TableVersions.ContainsKey((T)item))
                {
                    var converted = Convert.ToInt32(item);
                    affected = affected | (((uint)1) << (converted - 1));
                }
            }

            using (var stream = new MemoryStream())
            {
                ByteWriter.WriteTo(stream, false, writer =>
                {
                    // The old format casts the mask to short, which keeps only its low 16 bits.
                    if (session.IsNewFormat)
                        writer.WriteUInt(affected, "Affected Tables");
                    else
                        writer.WriteShort((short)affected, "Affected Tables");
                    // Versions follow in ascending enum value order, four bytes each. A table
                    // missing from the dictionary is still written, with TryGetValue leaving its
                    // version at 0.
                    foreach (var item in Enum.GetValues(typeof(T)))
                    {
                        var table = (UInt16)item;
                        TableVersions.TryGetValue((T)item, out var tableVersion);
                        writer.WriteUInt(tableVersion, $"{item.ToString()} Version");
                    }

                });
                var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);
                // The payload length is the stream position after writing, so it matches exactly
                // what the writer emitted.
                packet.InitPayloadBuffer(0, (int)stream.Position);
                packet.SetPayload(stream.ToArray());

                return new List<TablePacket> { packet };
            }
        }
        
    }
}
