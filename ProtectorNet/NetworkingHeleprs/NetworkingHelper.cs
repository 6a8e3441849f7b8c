/*
 * Builds machine fingerprints from hardware: a MAC address chosen from the network interfaces,
 * plus the processor ID and the serial of the physical disk with the lowest tag, the last two read
 * through WMI and cut or padded to 12 characters none above 'F'. GetMacKey puts an eight-digit hex
 * encoding of the time provider's current date in front of the MAC and encrypts the result with a
 * fresh salt. The CPU and disk IDs are cached in static fields after the first non-empty result,
 * while failures return null and are retried on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using ProtectorNet.DateHelpers;
using ProtectorNet.Security;
using DateTime = System.DateTime;
namespace ProtectorNet.NetworkingHeleprs
{
    public static class NetworkingHelper
    {
        /// <summary>
        /// Null or empty means not yet found, so the WMI query runs again on each call until it
        /// yields a value.
        /// </summary>
        private static string _CpuId;
        private static string _HDId;

        /// <summary>
        ///     Return the First MAC Address
        /// </summary>
        /// <returns>MAC Address</returns>
        public static string GetMac()
        {
            // Null when no interface qualifies; on Windows this is the first qualifying interface
            // in enumeration order, not necessarily the fastest.
            return GetMacAddresses().FirstOrDefault();
        }

        
        /// <summary>
        /// WIN API CPU ID
        /// </summary>
        public static string GetCPUId()
        {
            if (!string.IsNullOrEmpty(_CpuId)) return _CpuId;

            try
            {
                using (var mc = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                using (var moc = mc.Get())
                {
                    // Only the first processor with a non-null ProcessorID is used, because every
                    // branch below returns.
                    foreach (var mo in moc)
                    {
                        var obj = mo["ProcessorID"];
                        if (obj == null) continue;
                        var returnCpuId = obj.ToString();
                        // Shorter IDs are left-padded with zeros and longer ones cut to their
                        // first 12 characters, so the cached value is 12 characters long.
                        if (returnCpuId.Length < 12)
                        {
                            while (returnCpuId.Length < 12) returnCpuId = "0" + returnCpuId;
                            _CpuId = Sanitize(returnCpuId);
                            return _CpuId;
                        }

                        if (returnCpuId.Length > 12)
                        {
                            _CpuId = Sanitize(returnCpuId.Substring(0, 12));
                            return _CpuId;
                        }

                        _CpuId = Sanitize(returnCpuId);
                        return _CpuId;
                    }
                }
            }
            catch
            {
                _CpuId = null;
            }

            _CpuId = null;
            return _CpuId;
        }

        public static string GetHDId()
        {
            if (!string.IsNullOrEmpty(_HDId)) return _HDId;

            try
            {
                var disks = new List<HDInfo>();
                using (var mc = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia"))
                using (var moc = mc.Get())
                {
                    foreach (var mo in moc)
                        disks.Add(new HDInfo { Path = mo["Tag"], SerialNumber = mo["SerialNumber"] });
                }

                // Disks lacking a tag or serial are skipped, and ordering by the tag string makes
                // the choice repeatable when several disks exist.
                var diskInfo = disks.Where(a => a.Path != null && a.SerialNumber != null).OrderBy(a => a.Path.ToString()).FirstOrDefault();
                if (diskInfo != null)
                {
                    var diskSerial = diskInfo.SerialNumber.ToString().Trim(); ;
                    // Most of these characters have codes below 70 and would otherwise pass
                    // through Sanitize unchanged, so they are first mapped to digits or letters A
                    // to F.
                    diskSerial = diskSerial
                        .Replace('-', 'F')
                        .Replace('_', 'C')
                        .Replace('?', 'F')
                        .Replace('=', 'F')
                        .Replace('[', 'A')
                        .Replace(']', '1')
                        .Replace('(', 'B')
                        .Replace(')', 'F')
                        .Replace('*', 'D')
                        .Replace('&', '0')
                        .Replace('^', 'F')
                        .Replace('%', 'F')
                        .Replace('$', 'C')
                        .Replace('#', 'F')
                        .Replace('@', 'A')
                        .Replace('!', 'B');

                    if (diskSerial.Length < 12)
                    {
                        while (diskSerial.Length < 12) diskSerial = "0" + diskSerial;
                        _HDId = Sanitize(diskSerial);
                        return _HDId;
                    }

                    if (diskSerial.Length > 12)
                    {
                        _HDId = Sanitize(diskSerial.Substring(0, 12));
                        return _HDId;
                    }

                    _HDId = Sanitize(diskSerial);
                    return _HDId;
                }
            }
            catch
            {
                _HDId = null;
                return _HDId;
            }

            _HDId = null;
            return _HDId;
        }

        /// <summary>
        /// Replaces each character whose code exceeds 70 ('F') with 'F', so G to Z and all
        /// lowercase letters collapse to 'F', while digits, A to F and lower codes such as spaces
        /// pass through. Length is preserved.
        /// </summary>
        private static string Sanitize(string val)
        {
            var sanitizeResult = new StringBuilder();
            foreach (var c in val)
                if (c > 70)
                    sanitizeResult.Append('F');
                else
                    sanitizeResult.Append(c);

            return sanitizeResult.ToString();
        }

        /// <summary>
        ///     Return a list of MAC Addresses
        /// </summary>
        /// <returns>List of MAC Addresses</returns>
        public static List<string> GetMacs()
        {
            return GetMacAddresses();
        }

       

        public static string GetMacKey(ITimeProvider timeProvider, out int salt)
        {
            return GetMacWithDate(timeProvider, out salt);
        }

        #region Private Methods
        private static string GetMacWithDate(ITimeProvider timeProvider, out int salt)
        {
            // The date becomes eight uppercase hex digits followed by the MAC; a null MAC leaves
            // only the date part.
            var dateInt = DateToInt(timeProvider.Now().Date).ToString("X8");
            var mac = GetMac();

            var macAndDate = dateInt + mac;

            // The salt goes back through the out parameter so the caller holds the value used to
            // encrypt.
            salt = CyvonixSecurityProvider.GetSalt();
            return CyvonixSecurityProvider.Encrypt(macAndDate, salt);
        }

        private static long DateToInt(DateTime date)
        {
            // Year is counted from 2000, and each part is zero-padded to two digits before the
            // digits are interleaved.
            var year = (date.Year - 2000).ToString(System.Globalization.CultureInfo.CurrentCulture);
            var month = date.Month.ToString(System.Globalization.CultureInfo.CurrentCulture);
            var day = date.Day.ToString(System.Globalization.CultureInfo.CurrentCulture);

            if (year.Length == 1)
                year = "0" + year;
            if (month.Length == 1)
                month = "0" + month;
            if (day.Length == 1)
                day = "0" + day;

            // With padded year Y1Y2, month M1M2 and day D1D2, the string is 2 Y1 0 M1 Y2 D2 D1 M2.
            // Because it starts with 2, the number lies from 20000000 to 29999999, so the value
            // 99999999 minus it lies from 70000000 to 79999999 and fits the eight digits of X8.
            string result = string.Format("2{0}0{1}{2}{3}{4}{5}", year[0], month[0], year[1], day[1], day[0], month[1]);

            return Convert.ToInt64((99999999 - Convert.ToUInt64(result)));
        }

        private static List<string> GetMacAddresses()
        {
            var macAddresses = new List<string>();

            var sBestMac = "";
            long lBestSpeed = -1;
            var nics = NetworkInterface.GetAllNetworkInterfaces();


            foreach (var networkInterface in nics)
            {
                // PhysicalAddress.ToString gives bare hex, so 12 characters is a six-byte address.
                var sMac = networkInterface.GetPhysicalAddress().ToString();


                // Only support windows network interface speed
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // An address is added only when its interface is faster than every earlier
                    // one, so the list holds successive speed records and its last entry is the
                    // fastest. Empty or short addresses are skipped.
                    if (networkInterface.Speed > lBestSpeed && !string.IsNullOrEmpty(sMac) && sMac.Length >= 12)
                    {
                        lBestSpeed = networkInterface.Speed;
                        sBestMac = sMac;

                        if (!string.IsNullOrEmpty(sBestMac))
                            macAddresses.Add(sBestMac);
                    }
                }
                else
                {
                    // Off Windows speed is not compared, so every interface with a non-empty
                    // address is kept in enumeration order.
                    var nonWindowsNIC = networkInterface.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(nonWindowsNIC))
                        macAddresses.Add(nonWindowsNIC);
                }
            }

            return macAddresses;
        }
        #endregion

        /// <summary>
        /// Holds the raw WMI Tag and SerialNumber values, either of which may be null.
        /// </summary>
        class HDInfo
        {
            public object Path;
            public object SerialNumber;
        }
    }
}
