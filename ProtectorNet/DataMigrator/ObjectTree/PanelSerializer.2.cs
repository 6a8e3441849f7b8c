/*
 * YAML object-serializer backend that passes member names and values straight to the default
 * backend. Whenever the member being read has type List<PanelExportModelBase>, it first writes
 * that member's descriptor to the console.
 */
using SharpYaml.Serialization;
using SharpYaml.Serialization.Serializers;
using System;
using System.Collections.Generic;
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.DataMigrator.ObjectTree
{
    public class PanelSerializer: DefaultObjectSerializerBackend
    {
        public override string ReadMemberName(ref ObjectContext objectContext, string memberName, out bool skipMember) => 
            base.ReadMemberName(ref objectContext, memberName, out skipMember);

        public override object? ReadMemberValue(ref ObjectContext objectContext, IMemberDescriptor member, object memberValue, Type memberType)
        {
            if (memberType == typeof(List<PanelExportModelBase>))
                Console.Write(member);

            return base.ReadMemberValue(ref objectContext, member, memberValue, memberType);
        }
    }

}
