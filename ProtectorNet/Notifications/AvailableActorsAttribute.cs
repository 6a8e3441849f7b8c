/*
 * Attribute holding a list of actor names, which StateEnumerator copies into Actors.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Notifications
{
    public class AvailableActorsAttribute : Attribute
    {
        public AvailableActorsAttribute(params string[] actors)
        {
            Actors = actors.ToList();
        }

        public List<string> Actors { get; set; }
    }
}
