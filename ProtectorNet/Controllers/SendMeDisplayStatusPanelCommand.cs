using System;
using System.Text;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Parsed display status: relay flags, a 32-character LCD text, LED state and panel clock.
    /// </summary>
    public class SendMeDisplayStatusPanelCommand
    {
       

        /// <summary>
        /// This constructor is private to prevent direct instantiation of this class
        /// </summary>
        private SendMeDisplayStatusPanelCommand()
        {

        }
        #region Properties

        /// <summary>
        /// The panel's current date and time, read from bytes 37-43 of the status reply.
        /// </summary>
        public DateTime CurrentTime { get; private set; }

        /// <summary>
        /// This property returns the current relay status of the panel
        /// </summary>
        public ushort RelayStatusFlags { get; private set; }

        /// <summary>
        /// This property returns the current relay override status of the panel
        /// </summary>
        public ushort RelayOverrideStatusFlags { get; private set; }

        /// <summary>
        /// This property returns whatever text is currently written to the LCD screen of the panel
        /// </summary>
        public string LcdDisplay { get; private set; }

        /// <summary>
        /// This property returns the current state of the LEDs on the panel
        /// </summary>
        public byte LEDStatus { get; set; }
        #endregion

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static SendMeDisplayStatusPanelCommand PopulateFieldsFromData(byte[] data)
        {
            SendMeDisplayStatusPanelCommand obj = new SendMeDisplayStatusPanelCommand();

            // Both flag words use BitConverter, so they follow the host's byte order.
            obj.RelayOverrideStatusFlags = BitConverter.ToUInt16(data, 0);
            obj.RelayStatusFlags = BitConverter.ToUInt16(data, 2);

            int x = 0;
            // The buffer is pre-filled with spaces so that text cut off by a zero byte pads out to
            // 32 characters.
            byte[] lcd = new byte[32];
            for (x = 0; x < 32; x++)
            {
                lcd[x] = 0x20;
            }

            // Fill out as many bytes as possible in the first 16 bytes
            for (x = 0; x < 16; x++)
            {
                if (data[x + 4] == 0)
                {
                    break;
                }
                lcd[x] = data[x + 4];
            }

            // Fill out as many bytes as possible in the second 16 bytes
            for (x = 16; x < 32; x++)
            {
                if (data[x + 4] == 0)
                {
                    break;
                }
                lcd[x] = data[x + 4];
            }

            // Offset 36 follows the 4 flag bytes and the 32 LCD bytes.
            obj.LEDStatus = data[36];
            obj.LcdDisplay = Encoding.ASCII.GetString(lcd, 0, lcd.Length);

            int day = data[37];
            int month = data[38];
            int year = data[39];

            byte weekday = data[40];

            int hour = data[41];
            int minute = data[42];
            int second = data[43];

            obj.CurrentTime = new DateTime(year, month, day, hour, minute, second);

            return obj;
        }


       

    }
}
