/*
 * Identifies each predefined holiday, civic ones first and family ones after, plus Civic and
 * Family markers for groups with no holidays. Early members take implicit values and later ones
 * explicit values. Inserting a member before Shauvot1 would shift every implicit member after the
 * insertion point, changing the integer each of them maps to.
 */
namespace ProtectorNet.Db
{
    public enum HolidayEnums
    {
        // Civic Holidays
        GoodFriday, // Good Friday - US, Canada
        EasterMonday, // Easter Monday - US, Canada
        VictoriaDay, // Victoria Day - US, Canada
        CanadaDay, // Canada Day - Canada
        LabourDay, // Labor Day - US, Canada
        ThanksgivingDay, // Thanksgiving - US, Canada
        MLKDay, // MLK Day (_Civil Rights Day_) - US
        PresidentsDay, // Presidents Day - US
        MemorialDay, // Memorial Day - US
        Juneteenth, // Juneteenth - US
        IndependenceDay, // Independence Day - US
        ColumbusDay, // Columbus Day - US
        VeteranDay, // Veteran Day - US
        AmericanThanksgivingDay, // Thanksgiving - US
        // Family Holidays
        RoshHashana1, // Rosh Hashana (1) - All
        RoshHashana2, // Rosh Hashana (2) - All
        RoshHashana3, // Rosh Hashana Obs - All
        YomKippur1, // Yom Kippur (1) - All
        YomKippur2, // Yom Kippur (2) - All
        Hannuka1, // Hannukah (1) - All
        Hannuka2, // Hannukah (2) - All
        Hannuka3, // Hannukah (3) - All
        Atzeret1 = 22,
        Atzeret2 = 23,
        Torah1 = 24,
        Torah2 = 25,
        Shauvot1 = 26, // Shavuot (1) - All
        Shauvot2 = 27, // Shavuot (2) - All
        Shauvot3 = 28, // Shavuot Observed - All
        Passover1 = 29, // First Day - All
        Passover2 = 30, // Second Day - All
        Passover3 = 31, // Third Day - All
        Passover4 = 32, // Forth Day - All
        Passover5 = 33, // Fifth Day - All
        Passover6 = 34, // Sixth Day - All
        Passover7 = 35, // Seventh Day - All
        Passover8 = 36, // Eighth Day - All
        Passover9 = 37, // Ninth Day - All
        ErevPurim = 38, // Fast of Esther - All
        Purim = 39, // Purim - All
        ShushanPurim = 40, // Shushan Purim - All
        ErevTishaBAv = 41, // Tisha B'Av - All
        TishaBAv = 42, // Tisha B'Av Observed - All
        ErevSukkot = 43, // Sukkot (Erev) - All
        Sukkot1 = 44, // Sukkot - All
        Sukkot2 = 45, // Sukkot Day 2 - All
        Sukkot3 = 46, // Sukkot Day 3 - All
        Sukkot4 = 47, // Sukkot Day 4 - All
        Sukkot5 = 48, // Sukkot Day 5 - All
        Sukkot6 = 49, // Sukkot Day 6 - All
        Sukkot7 = 50, // Sukkot Day 7 - All
        ShminiAtzeret = 51, // Shemini Atzeret - All
        SimchatTorah = 52, // Simchat Torah - All
        /// <summary>
        /// Hannuka4 to Hannuka8 take 53 to 57 and Hannuka8Day takes 58, apart from Hannuka1 to
        /// Hannuka3 at 19 to 21, so the Hannuka members do not form one numeric range.
        /// </summary>
        Hannuka4 = 53, // Hannuka 4 - All
        Hannuka5 = 54, // Hannuka 5 - All
        Hannuka6 = 55, // Hannuka 6 - All
        Hannuka7 = 56, // Hannuka 7 - All
        Hannuka8 = 57, // Hannuka 8 - All
        Hannuka8Day = 58, // Hannuka 8th Day - All
        /// <summary>
        /// Civic and Family sit directly after the last holiday value, 58.
        /// </summary>
        Civic = 59, // no predefined holidays in group, and no custom holidays set
        Family = 60, // no predefined holidays in group, and no custom holidays set
    }
}
