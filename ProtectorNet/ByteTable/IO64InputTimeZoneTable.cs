using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Input Time Zone consists of the following options: Customer, PanelId, Index, Day, Hour, Minute, State
    ///     Index value represents time zone and can be 0 - 15
    ///     Hour value can be 0 - 23
    ///     Minute value can be 0 - 59
    /// </summary>
    [DataContract]
    public class IO64InputTimeZoneTable : IValidatableObject
    {
        /// <summary>
        /// Standard data validation routine. No special ranges are defined
        /// </summary>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // No checks are done per entry. Ranges and span counts are checked only in the
            // collection.
            List<ValidationResult> validationResults = new List<ValidationResult>();

            return validationResults;
        }

        #region DB requirements

        public int CustomerId { get; set; }

        public int PanelId { get; set; }

        public int DayOfWeek { get; set; }

        public int Hour { get; set; }

        public int Min { get; set; }

        public int TimeSpanState { get; set; }

        /// <summary>
        /// Entries are grouped by this value, and each change of it starts the next Index.
        /// </summary>
        public int TimeZoneId { get; set; }

        /// <summary>
        /// Index is not stored from input. The collection fills it in from the order of TimeZoneId.
        /// </summary>
        public int Index { get; set; }

        #endregion
    }
}
