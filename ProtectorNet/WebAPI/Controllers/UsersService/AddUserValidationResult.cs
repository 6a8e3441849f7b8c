/*
 * Supplies an equality comparer that flags duplicate cards, and a pair that holds a User with its
 * ValidationResult.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public class CardComparer : IEqualityComparer<AddCardViewModel>
    {
        public bool Equals(AddCardViewModel x, AddCardViewModel y)
        {
            // Two cards that both have site 60000 and card number 0 never match.
            if (x.SiteCode == 60000 && y.SiteCode == 60000 && x.CardNumber == 0 && y.CardNumber == 0) return false;
            // Otherwise, a nonzero site matches on site and card number, so 10/500 equals 10/500.
            // Two site-0 cards match on an equal, non-null PIN.
            return x.SiteCode != 0 && x.SiteCode == y.SiteCode && x.CardNumber == y.CardNumber || x.SiteCode == 0 && y.SiteCode == 0 && x.PinNumber == y.PinNumber && x.PinNumber != null;
        }


        public int GetHashCode(AddCardViewModel obj)
        {
            // Returns the comparer's own hash, which is the same for every card, so hash lookups
            // always defer to Equals.
            return base.GetHashCode();
        }
    }

    public class AddUserToDBResult
    {
        public AddUserToDBResult(User user, ValidationResult validationResult)
        {
            this.User = user;
            this.ValidationResult = validationResult;
        }

        public ValidationResult ValidationResult { get; }
        public User User { get; }
    }
}
