/*
 * Marks enum fields only; it is internal and carries no data.
 */
using System;

namespace ProtectorNet.Licensing;

[AttributeUsage(AttributeTargets.Field)]
internal class FeatureOptionsAttribute : Attribute
{
    public FeatureOptionsAttribute()
    {

    }

}
