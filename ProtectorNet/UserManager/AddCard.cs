/*
 * Groups a batch of credential entries together with flags for the whole batch. By default the
 * batch is not mobile, changes more than the credential action only, and has no credential action.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.UserManager
{
    public class AddCard
    {
        public List<AddCardViewModel> CardViewModel { get; set; }
        public bool ModifyOnlyCredAction { get; set; } = false;
        public bool IsMobileCred { get; set; } = false;
        public CredentialAction CredentialAction { get; set; } = CredentialAction.NONE;
    }
}
