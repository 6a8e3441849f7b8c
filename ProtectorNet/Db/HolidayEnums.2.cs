/*
 * Numbers each holiday that can be generated for a holiday group, from 0 to 52 with no gaps.
 */
namespace ProtectorNet.Db
{
    /// <summary>
    /// Observed holidays that can be generated for a holiday group.
    /// </summary>
    public enum HolidayEnums
    {
        /// <summary>
        /// Every value is set explicitly, so reordering members in the source does not change the
        /// stored numbers.
        /// </summary>
        GoodFriday = 0,
        EasterMonday = 1,
        VictoriaDay = 2,
        CanadaDay = 3,
        LabourDay = 4,
        ThanksgivingDay = 5,
        MLKDay = 6,
        PresidentsDay = 7,
        MemorialDay = 8,
        Juneteenth = 9,
        IndependenceDay = 10,
        ColumbusDay = 11,
        VeteranDay = 12,
        AmericanThanksgivingDay = 13,
        RoshHashana1 = 14,
        RoshHashana2 = 15,
        RoshHashana3 = 16,
        YomKippur1 = 17,
        YomKippur2 = 18,
        Hannuka1 = 19,
        Hannuka2 = 20,
        Hannuka3 = 21,
        Atzeret1 = 22,
        Atzeret2 = 23,
        Torah1 = 24,
        Torah2 = 25,
        Shauvot1 = 26,
        Shauvot2 = 27,
        Shauvot3 = 28,
        /// <summary>
        /// Holidays with a numeric suffix get one member per suffix, each with its own value; for
        /// example, Passover1 to Passover9 are values 29 to 37.
        /// </summary>
        Passover1 = 29,
        Passover2 = 30,
        Passover3 = 31,
        Passover4 = 32,
        Passover5 = 33,
        Passover6 = 34,
        Passover7 = 35,
        Passover8 = 36,
        Passover9 = 37,
        ErevPurim = 38,
        Purim = 39,
        ShushanPurim = 40,
        ErevTishaBAv = 41,
        TishaBAv = 42,
        ErevSukkot = 43,
        Sukkot1 = 44,
        Sukkot2 = 45,
        Sukkot3 = 46,
        Sukkot4 = 47,
        Sukkot5 = 48,
        Sukkot6 = 49,
        Sukkot7 = 50,
        ShminiAtzeret = 51,
        /// <summary>
        /// SimchatTorah holds the highest value, 52, which gives 53 members in all.
        /// </summary>
        SimchatTorah = 52
    }
}
