/*
 * Pairs the stored User with the ValidationResult from adding it. Both are set only in the
 * constructor and are read-only afterwards.
 */
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.UserManager
{
    public record AddUserToDBResult
    {
        public AddUserToDBResult(User user, ValidationResult validationResult)
        {
            User = user;
            ValidationResult = validationResult;
        }

        public ValidationResult ValidationResult { get; }

        public User User { get; }
    }
}
