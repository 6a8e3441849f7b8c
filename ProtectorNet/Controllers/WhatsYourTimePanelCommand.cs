/*
 * Parses a panel's clock reply, reading seven bytes in order as year, month, day, weekday, hour,
 * minute and second, then one daylight-saving flag byte. The private constructor leaves the static
 * parser as the only way to create an instance.
 */
using System;

namespace ProtectorNet.Controllers;

public class WhatsYourTimePanelCommand
{
    private WhatsYourTimePanelCommand()
    {

    }

    public DateTime PanelsTime { get; private set; }

    public static WhatsYourTimePanelCommand PopulateFieldsFromData(byte[] data)
    {
        var cfit = new WhatsYourTimePanelCommand();
        int i = 0;
        int year = data[i++];
        year %= 100;
        // Each nibble is one decimal digit, so byte 0x24 (36) gives 2*10+4 = 24 and the year 2024.
        year = (2000 + (byte)((year >> 4) * 10 + (year & 0xF)));
        int month = data[i++];
        month %= 100;
        month = (byte)((month >> 4) * 10 + (month & 0xF));
        // Months are clamped, so 0 becomes 1 and 13 becomes 12.
        if (month < 1) month = 1;
        if (month > 12) month = 12;
        int days = data[i++];
        days %= 100;
        days = (byte)((days >> 4) * 10 + (days & 0xF));
        if (days < 1)
            days = 1;
        if (days > 31)
            days = 31;
        int dayOfWeek = data[i++];
        dayOfWeek %= 7;
        int hour = data[i++];
        hour %= 100;
        hour = (byte)((hour >> 4) * 10 + (hour & 0xF));
        // Time fields wrap instead of clamping, so a decoded hour of 25 becomes 1.
        hour %= 24;
        int min = data[i++];
        min %= 100;
        min = (byte)((min >> 4) * 10 + (min & 0xF));
        min %= 60;
        int second = data[i++];
        second %= 100;
        second = (byte)((second >> 4) * 10 + (second & 0xF));
        second %= 60;
        cfit.PanelsTime = new DateTime(year, month, days, hour, min, second);
        // Any nonzero byte counts as true, and data needs at least eight bytes.
        bool isDaySaving = BitConverter.ToBoolean(data, i++);
        if (isDaySaving)
            cfit.PanelsTime = cfit.PanelsTime.AddHours(1);
        return cfit;
    }
}
