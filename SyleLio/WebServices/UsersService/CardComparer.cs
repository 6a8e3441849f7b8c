using System.Collections.Generic;

namespace ProtectorNet.WebServices.UsersService
{
	public class CardComparer : IEqualityComparer<AddCardViewModel>
	{
		public bool Equals(AddCardViewModel x, AddCardViewModel y)
		{
			// Two cards that both have site code 60000 and card number 0 never count as
			// duplicates.
			if (x.SiteCode == 60000 && y.SiteCode == 60000 && x.CardNumber == 0U && y.CardNumber == 0U)
			{
				return false;
			}
			// A nonzero site code matches on site and card number. Two site code 0 cards match on PIN only
			// when a PIN is present.
			return x.SiteCode != 0 && (x.SiteCode == y.SiteCode && x.CardNumber == y.CardNumber) || x.SiteCode == 0 && y.SiteCode == 0 && x.PinNumber == y.PinNumber && x.PinNumber.HasValue;
		}

		public int GetHashCode(AddCardViewModel obj)
		{
			return base.GetHashCode();
		}
	}
}
