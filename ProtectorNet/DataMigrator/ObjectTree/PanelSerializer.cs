/*
 * Serializer backend that SharpYaml calls for each member while reading objects; both overrides
 * hand the work to DefaultObjectSerializerBackend and return its result unchanged.
 */
using SharpYaml.Serialization;
using SharpYaml.Serialization.Serializers;
using System;
using System.Collections.Generic;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class PanelSerializer : DefaultObjectSerializerBackend
    {
        /// <summary>
        /// Pass-through: member names map exactly as the default backend decides.
        /// </summary>
        public override string ReadMemberName(ref ObjectContext objectContext, string memberName, out bool skipMember)
        {
            return base.ReadMemberName(ref objectContext, memberName, out skipMember);
        }

        public override object? ReadMemberValue(ref ObjectContext objectContext, IMemberDescriptor member, object? memberValue, Type memberType)
        {
            if(memberType == typeof(List<PanelExportModelBase>))
                Console.Write(member);
            return base.ReadMemberValue(ref objectContext, member, memberValue, memberType);
        }
	}
}
