/*
 * Carries the partition ids and the access group ids to assign, as two lists.
 */
using CommonValidators;
using ProtectorNet.CommonActors;
using System.Collections.Generic;

namespace ProtectorNet.UserManager
{
    public class AddAPG
    {
       public List<int> Partitions { get; set; }
       public List<int> AccessGroups { get; set; }
    }
}
