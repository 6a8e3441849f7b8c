/*
 * Marks an entity that exposes its tags as a List of Tag.
 */
using System.Collections.Generic;

namespace ProtectorNet.Db
{
    public interface ITagged
    {
        List<Tag> Tags { get; }
    }
}
