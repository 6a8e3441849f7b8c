/*
 * Extension helpers that locate the last or nth weekday of a month, number a date's ISO week
 * within its month, format dates and times by an admin session's preferences, and relabel DateTime
 * values as UTC. FindNextOccurenceOf handles the last-weekday case itself and hands the
 * nth-weekday cases to FindNextOccurenceByInterval.
 */
using ProtectorNet.Auth.Abstract;
using System;
using System.Globalization;

namespace ProtectorNet.Data.Helpers;

public enum DateInterval
{
    Last = 0,
    First = 1,
    Second = 2,
    Third = 3,
    Fourth = 4
}

public static class DateHelpers
{
    public static DateTime FindNextOccurenceOf(this DateTime date, DayOfWeek dow, DateInterval interval)
    {
        // The search always stays within the month of the given date; only the day changes, while
        // time of day and Kind are kept.
        DateTime first = new DateTime(date.Year, date.Month, 1, date.Hour, date.Minute, date.Second, date.Kind);
        switch (interval)
        {
            case DateInterval.Last:
                // Moving to the 1st of the next month and back one day gives the last day of this
                // month.
                first = first.AddMonths(1).AddDays(-1);
                int len = DateTime.DaysInMonth(first.Year, first.Month);
                // The loop walks backwards from the last day; every weekday occurs within any
                // seven days, so a match always comes before the loop ends.
                for (int i = 0; i < len; i++)
                {
                    DateTime current = first.AddDays(i * -1);
                    if (current.DayOfWeek == dow) return current;
                }
                break;

            case DateInterval.First:
            case DateInterval.Second:
            case DateInterval.Third:
            case DateInterval.Fourth:
                return FindNextOccurenceByInterval(first, dow, interval);

            default:
                break;
        }
        throw new InvalidOperationException("Shouldnt have got this far");
    }

    private static DateTime FindNextOccurenceByInterval(DateTime date, DayOfWeek dow, DateInterval interval)
    {
        // The enum value doubles as the count, so Second means the second matching weekday from
        // the 1st.
        int occurence = (int)interval;
        // The bound of occurence times seven days always contains enough matches; for example, in
        // a month starting on a Friday, the second Monday falls on the 11th.
        for (int i = 0, j = 0; i < (occurence * 7); i++)
        {
            DateTime day = date.AddDays(i);
            if (day.DayOfWeek == dow) j++;

            if (j == occurence) return day;
        }
        throw new InvalidOperationException("Shouldnt have got this far");
    }

    public static int GetWeekInMonth(this DateTime time)
    {
        // Week numbers are ISO weeks, which start on Monday.
        int weekOfYear = ISOWeek.GetWeekOfYear(time);
        int firstWeek = ISOWeek.GetWeekOfYear(new DateTime(time.Year, time.Month, 1));
        if (weekOfYear < firstWeek)
        {
            // When the 1st of January belongs to the previous ISO year's last week, it is numbered
            // 0, so a date in ISO week 2 becomes week 3 of the month.
            if (time.Month == 1) firstWeek = 0;
            else weekOfYear += ISOWeek.GetWeeksInYear(time.Year);
        }
        // For a late December date already in ISO week 1, the year's week count is added first; a
        // month whose 1st falls in week 48 then puts week 1 at 53 - 48 + 1 = 6.
        return weekOfYear - firstWeek + 1;

    }

    public static string ToAdminDateFormat(this DateTime time, IAdminSession session)
    {
        // This returns a .NET format pattern rather than a formatted date; the slashes in the
        // preference become hyphens.
        switch (session.DateFormat)
        {
            case "DD/MM/YYYY":
                return "dd-MM-yyyy";
            case "MM/DD/YYYY":
                return "MM-dd-yyyy";
            case "YYYY/MM/DD":
                return "yyyy-MM-dd";
            case "YYYY/DD/MM":
                return "yyyy-dd-MM";
            case "dddd, MM/DD/YYYY":
                return "dddd, MM-dd-yyyy";
            case "dddd, DD/MM/YYYY":
                return "dddd, dd-MM-yyyy";
            default:
                return "MM-dd-yyyy";
        }
    }

    public static string ToAdminDateTimeFormat(this DateTime time, IAdminSession session)
    {
        return time.ToAdminDateOnlyFormat(session) + " " + time.ToAdminTimeFormat(session);
    }
    public static string ToAdminDateOnlyFormat(this DateTime time, IAdminSession session)
    {
        return time.ToString(time.ToAdminDateFormat(session));
    }

    public static string ToAdminTimeFormat(this DateTime time, IAdminSession session)
    {
        // The "tt" specifier uses the current culture's AM/PM designator.
        return time.ToString(session.MilitaryTime ? "HH:mm:ss" : "hh:mm:ss tt");
    }

    /// <summary>
    /// An Unspecified value is assumed to hold UTC already and is relabelled without any shift,
    /// while a Local value is converted.
    /// </summary>
    public static DateTime AsUtc(this DateTime time) => time.Kind switch
    {
        DateTimeKind.Utc => time,
        DateTimeKind.Local => time.ToUniversalTime(),
        _ => DateTime.SpecifyKind(time, DateTimeKind.Utc)
    };
    /// <summary>
    /// A null input compares equal to default and stays null.
    /// </summary>
    public static DateTime? AsUtc(this DateTime? time) => time == default ? null : time.Value.AsUtc();

    public static DateTime SpecifyKind(this DateTime time, DateTimeKind kind) => DateTime.SpecifyKind(time, kind);

    public static DateTime ConvertTime(this DateTime time, TimeZoneInfo source, TimeZoneInfo destination) =>
        TimeZoneInfo.ConvertTime(time, source, destination);
}
