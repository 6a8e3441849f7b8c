/*
 * Stand-in for a Gen1 door controller: its settings, taken from the command line as --name value
 * pairs (host, port, udp-port, mac, panel-id, aes-key, firmware, oem, tables).
 */
namespace ProtectorNet.Stubs.PanelStandIn;

public class StandInOptions
{
    public string Host { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 9876;
    /// <summary>The UDP firmware server's port, which the bootloader logs in to; 0 is the comm server's port.</summary>
    public int UdpPort { get; set; }
    public string Mac { get; set; } = "0050C2000001";
    public uint PanelId { get; set; } = 1;
    /// <summary>Empty means AES mode off; otherwise the panel's AesKey (its Latin-1 bytes are the AES key).</summary>
    public string AesKey { get; set; } = "";
    /// <summary>Firmware as the hex digits YYMMDDtm, e.g. 25123102 for 2025-12-31, type 0, major 2.</summary>
    public uint Firmware { get; set; } = 0x25123102;
    /// <summary>The OEM/flags byte of the prelogin (bits 4-6 are the OEM partner): 0x30 is VPI (3), the vendor build's partner.</summary>
    public byte Oem { get; set; } = 0x30;
    /// <summary>Folder where the tables the server sends are kept.</summary>
    public string Tables { get; set; } = "panel-tables";

    public static StandInOptions Parse(string[] args)
    {
        var o = new StandInOptions();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string v = args[i + 1];
            switch (args[i].TrimStart('-').ToLowerInvariant())
            {
                case "host": o.Host = v; break;
                case "port": o.Port = int.Parse(v); break;
                case "udp-port": o.UdpPort = int.Parse(v); break;
                case "mac": o.Mac = v.Replace(":", "").Replace("-", "").ToUpperInvariant(); break;
                case "panel-id": o.PanelId = uint.Parse(v); break;
                case "aes-key": o.AesKey = v; break;
                case "firmware": o.Firmware = Convert.ToUInt32(v, 16); break;
                case "oem": o.Oem = byte.Parse(v); break;
                case "tables": o.Tables = v; break;
                default: throw new ArgumentException($"unknown option {args[i]}");
            }
        }
        return o;
    }
}
