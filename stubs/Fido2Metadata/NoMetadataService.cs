// Stands in for the FIDO Alliance Metadata Service (MDS), which the served Fido2 package can reach but
// does not register (its DI builder and cached metadata service are in Fido2.AspNet, not served): the web
// server asks no outside server, so no authenticator has a metadata entry and a security key is checked
// by its own attestation only.
using System;
using System.Threading;
using System.Threading.Tasks;
using Fido2NetLib;

namespace ProtectorNet.App.Deployed
{
    public class NoMetadataService : IMetadataService
    {
        public Task<MetadataBLOBPayloadEntry?> GetEntryAsync(Guid aaguid, CancellationToken cancellationToken = default) =>
            Task.FromResult<MetadataBLOBPayloadEntry?>(null);

        public bool ConformanceTesting() => false;
    }
}
