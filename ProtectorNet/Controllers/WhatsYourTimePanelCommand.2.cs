using System;

namespace ProtectorNet.Controllers
{ 
    /// <summary>
    /// Parsed panel clock. Each field is a packed decimal byte, forced into range rather than
    /// rejected.
    /// </summary>
    public class WhatsYourTimePanelCommand
    {
       
        /// <summary>
        /// This constructor is private to prevent direct instantiation of this class
        /// </summary>
        private WhatsYourTimePanelCommand()
        {

        }
        #region Properties

        /// <summary>
        /// This property returns the current date and time the panel is configured with
        /// </summary>
        public DateTime PanelsTime { get; private set; }
        #endregion

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static WhatsYourTimePanelCommand PopulateFieldsFromData(byte[] data)
        {
            WhatsYourTimePanelCommand obj = new WhatsYourTimePanelCommand();
            int pos = 0;
            
            // Each nibble is one decimal digit: 0x24 gives 2*10+4 = 24, so the year becomes 2024.
            int year = data[pos++];
            year %= 100;
            year = 2000 + (byte)((year >> 4) * 10 + (year & 15));
            
            int month = data[pos++];
            month %= 100;
            month = (byte)((month >> 4) * 10 + (month & 15));
            // Months are clamped to 1..12 so the DateTime constructor does not throw.
            if (month < 1) month = 1;
            if (month > 12) month = 12;
            
            int day = data[pos++];
            day %= 100;
            day = (byte)((day >> 4) * 10 + (day & 15));
            // Days are clamped to 1..31 only, so a day of 31 in a shorter month still throws.
            if (day < 1) day = 1;
            if (day > 31) day = 31;

            // The weekday is read only to advance the cursor to the hour byte.
            int weekday = data[pos++];
            weekday %= 7;

            int hour = data[pos++];
            hour %= 100;
            hour = (byte)((hour >> 4) * 10 + (hour & 15));
            // Time fields wrap instead of clamping: an hour of 0x25 gives 25 % 24 = 1.
            hour %= 24;

            int minute = data[pos++];
            minute %= 100;
            minute = (byte)((minute >> 4) * 10 + (minute & 15));
            minute %= 60;
            
            int second = data[pos++];
            second %= 100;
            second = (byte)((second >> 4) * 10 + (second & 15));
            second %= 60;
            
            obj.PanelsTime = new DateTime(year, month, day, hour, minute, second);
            
            // The DST byte at offset 7 adds an hour; any nonzero value counts as true.
            bool bDST = BitConverter.ToBoolean(data, pos++);
            if (bDST)
            {
                obj.PanelsTime = obj.PanelsTime.AddHours(1.0);
            }

            return obj;
        }


       
    }
}
