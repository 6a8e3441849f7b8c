/*
 * Encodes one sort column as text, with a trailing '!' marking descending order, and parses that
 * form back; for example, Name descending writes "Name!".
 */
using System;

namespace ProtectorNet.Reports
{
    public struct OrderBy
    {
        public string Column { get; set; }
        public bool Descending { get; set; }

        public override string ToString()
        {
            return Column + (Descending ? "!" : "");
        }

        /// <summary>
        /// Removes every '!' from the column name and sets Descending if any was present, so
        /// "Na!me" also reads as Name descending; null or empty gives a null column in ascending
        /// order.
        /// </summary>
        public static OrderBy Parse(string json)
        {
            return new OrderBy()
            {
                Column = !string.IsNullOrEmpty(json) ? json.Replace("!", "", StringComparison.CurrentCultureIgnoreCase) : null,
                Descending = string.IsNullOrEmpty(json) ? false : json.Contains("!", StringComparison.CurrentCultureIgnoreCase) ? true : false
            };
        }

    }
}
