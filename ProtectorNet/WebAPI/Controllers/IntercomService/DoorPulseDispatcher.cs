/*
 * Pulses one door through whatever drives it, for the intercom routes (IntercomService,
 * UserCallService) that open a call's door: a door controller's door through the comm server
 * link, a Schlage lock through the Engage gateway, an ASSA ABLOY DSR access point through its
 * DSR, an Evo-Saffire lockset through the Kaba event server and a lockset integration's door
 * through the integration worker's queue (as /api/PanelCommands pulses them). The door's parent
 * panel must be loaded. The status tracker keeps a controller's door under its index on the panel
 * and an integration's door under its id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.IntegrationWorker.Commands;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Locksets.SolriRex.Common.DTO;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.Utilities.Queueing;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    public class DoorPulseDispatcher
    {
        private readonly IWebServerLink _webLink;
        private readonly IEngageLink _engageLink;
        private readonly IDSRAccessPointLink _dsrAccessPointLink;
        private readonly IKabaEventServer _kabaEventServer;
        private readonly IScopedWorkQueue _workQueue;

        public DoorPulseDispatcher(IWebServerLink webLink, IEngageLink engageLink, IDSRAccessPointLink dsrAccessPointLink,
            IKabaEventServer kabaEventServer, IScopedWorkQueue workQueue)
        {
            _webLink = webLink;
            _engageLink = engageLink;
            _dsrAccessPointLink = dsrAccessPointLink;
            _kabaEventServer = kabaEventServer;
            _workQueue = workQueue;
        }

        public bool IsIntegrationDoor(Door door) =>
            door is SchlageLock || door is DSRAccessPoint || door is EvoSaffireLockset || door is LocksetIntegrationDoor;

        public int GetStatusChildId(Door door) => IsIntegrationDoor(door) ? door.Id : door.IndexOnPanel ?? door.Id;

        public void Pulse(Guid tenantId, Door door)
        {
            switch (door)
            {
                case SchlageLock schlageLock:
                    if (_engageLink.Gateway != null)
                        _ = Task.Run(() => _engageLink.Gateway.EdgeDeviceLockPulseControl(tenantId, schlageLock.GatewaySerialNumber, schlageLock.LinkId,
                            new EngageLockState { NextLockState = "momentaryUnlock" }));
                    break;
                case DSRAccessPoint accessPoint:
                    _ = Task.Run(() => _dsrAccessPointLink.LockControl(tenantId, accessPoint, AssaLockControl.Pulse));
                    break;
                case EvoSaffireLockset lockset:
                    _ = Task.Run(() => _kabaEventServer.PulseDoors(tenantId, new List<string> { lockset.KabaEvoDeviceId }));
                    break;
                case LocksetIntegrationDoor integrationDoor:
                    var payload = new IntegrationDoorCommandPayload(tenantId, integrationDoor.IntegrationConfigId, "Dorma",
                        integrationDoor.ParentExternalDeviceId!, integrationDoor.ExternalDeviceId!, DoorCommandKind.Pulse, Guid.NewGuid().ToString("N"));
                    _workQueue.Enqueue(new ScopedWorkItem($"tenant:{tenantId}:intgw:{payload.GatewayExternalId}", "door.command",
                        async (sp, ct) => await sp.GetRequiredService<IDoorCommandProcessor>().ExecuteAsync(payload, ct), WorkPriority.High, payload.CorrelationId));
                    break;
                default:
                    if (door.IndexOnPanel.HasValue)
                        _webLink.PulseDoors(tenantId, new Dictionary<string, List<int>> { { door.ParentPanel.PanelMacAddress, new List<int> { door.IndexOnPanel.Value } } });
                    break;
            }
        }
    }
}
