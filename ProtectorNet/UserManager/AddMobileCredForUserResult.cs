/*
 * Holds the validation outcome of adding a mobile credential and an optional Card record, both set
 * once at construction and read-only afterward.
 */
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.UserManager
{
    public class AddMobileCredForUserResult
    {
        public AddMobileCredForUserResult(ValidationResult validationResult, Card? card = default)
        {
            ValidationResult = validationResult;
            Card = card;
        }

        public ValidationResult ValidationResult { get; }

        /// <summary>
        /// Null when the constructor is given no card.
        /// </summary>
        public Card? Card { get; }
    }
}
