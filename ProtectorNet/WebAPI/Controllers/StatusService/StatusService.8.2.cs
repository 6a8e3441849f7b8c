/*
 * Returns the live on/off status of output relays, optionally narrowed by site, partition and
 * panel. It opens the current session and its database, then reads IOStatusDevices and follows
 * each device's PanelRelayConfiguration up through panel, partition and site, projecting every
 * match into an OutputStatus. Status comes from the configuration's OutputLatestStatus, and most
 * device fields prefer the latest-status values over the device row's own. A second pass fills
 * each Device.Name with its own lookup, and the finished list is returned as JSON.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;
using Newtonsoft.Json;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Hardware.Status.Abstract;
using ProtectorNet.ModelBinder;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Common.Status.Abstract;
using System.Threading;
using ProtectorNet.STID.Server.Status.Readers.Abstract;
using System;
using System.Collections.Concurrent;
using ProtectorNet.Controllers.Models;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.StatusViewer;
using ProtectorNet.Common.Status;
using ProtectorNet.Controllers.Abstract.Dynamic;
using ProtectorNet.NCE;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    /// <summary>
    /// Either cookie login or an API key is accepted on every action of this service.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies" + "," + "apikey")]
    public partial class StatusService : ProtectorNet.WebServices.SydeRo
    {
        /// <summary>
        /// The token is passed only to GetDatabaseAsync. The main query's ToList and the later name
        /// lookups take no token, so a cancelled request is only noticed while the database is
        /// being opened.
        /// </summary>
        public async Task<IActionResult> GetServiceOutputStatusesPaged(
             int? siteId = null
            , int? partitionId = null
            , int? panelId = null
            , OutputStatusPagedRequest request = null
            , CancellationToken ct = default)
        {
            // The session and database are disposed when the block ends. All queries, including
            // the per-item name lookups, must finish before the response leaves the using scope.
            using (var session = await ProtectorNet.WebServices.HighSessionManager.GetCurrentSession())
            using (var database = await session.GetDatabaseAsync(ct))
            {
                // This queryable and the one below are used only by the join that follows. The
                // result query reads database.IOStatusDevices again on its own.
                var prn = database.PanelRelayConfigurations.AsQueryable();

                var ioDevices = database.IOStatusDevices.AsQueryable();

                // This join is built but never enumerated, so it adds no query or filter to the
                // result.
                var devices = (from pr in prn join d in ioDevices on pr.RelayConfigurationID equals d.RelayConfigurationID where pr.RelayConfigurationID == d.RelayConfigurationID select d);

                // Filters on equality with the nullable siteId, partitionId and panelId. An
                // omitted argument applies no filter on that key.
                // The paging request is never applied, and every matching device comes back
                // in one list.
                var result = (from device in database.IOStatusDevices.AsQueryable()
                              where (panelId == null || device.PanelRelayConfiguration.PartitionPanel.Panel.PanelID == panelId) &&
                              (partitionId == null || device.PanelRelayConfiguration.PartitionPanel.Panel.Partition.PartitionID == partitionId) &&
                              (siteId == null || device.PanelRelayConfiguration.PartitionPanel.Panel.Partition.Site.SiteID == siteId)
                              select new OutputStatus
                              {
                                  // Site and Partition are new objects that carry only an id and a
                                  // name. Status is computed the same way for the record and for
                                  // its Device. If OutputExpireTime is earlier than DateTime.Now,
                                  // the result is MSG_IOSATUS_DEVICE_OFF whatever OutputIsOn says.
                                  // For example, an output set on but due to expire a minute ago
                                  // reports off. When OutputStatusIsSet is false, the change time
                                  // is null and the name, model, location and description come
                                  // from the device row. DeviceId, however, always comes from
                                  // OutputLatestStatus.
                                  Site = new Site
                                  {
                                      SiteID = device.PanelRelayConfiguration.PartitionPanel.Panel.Partition.Site.SiteID,
                                      Name = device.PanelRelayConfiguration.PartitionPanel.Panel.Partition.Site.Name
                                  },
                                  Partition = new Partition
                                  {
                                      PartitionID = device.PanelRelayConfiguration.PartitionPanel.Panel.Partition.PartitionID,
                                      Name = device.PanelRelayConfiguration.PartitionPanel.Panel.Partition.Name
                                  },
                                  Status = device.PanelRelayConfiguration.OutputLatestStatus.OutputExpireTime < DateTime.Now ? OutputStatusEnum.MSG_IOSATUS_DEVICE_OFF : (device.PanelRelayConfiguration.OutputLatestStatus.OutputIsOn ? OutputStatusEnum.MSG_IOSTATUS_DEVICE_ON : OutputStatusEnum.MSG_IOSTATUS_DEVICE_OFF),
                                  Device = new OutputDevice
                                  {
                                      Status = device.PanelRelayConfiguration.OutputLatestStatus.OutputExpireTime < DateTime.Now ? OutputStatusEnum.MSG_IOSATUS_DEVICE_OFF : (device.PanelRelayConfiguration.OutputLatestStatus.OutputIsOn ? OutputStatusEnum.MSG_IOSTATUS_DEVICE_ON : OutputStatusEnum.MSG_IOSTATUS_DEVICE_OFF),
                                      LatestStatus_ChangeTime = device.PanelRelayConfiguration.OutputLatestStatus.OutputStatusIsSet ? device.PanelRelayConfiguration.OutputLatestStatus.OutputUpdateTime.Value : (DateTime?)null,
                                      DeviceName = device.PanelRelayConfiguration.OutputLatestStatus.OutputStatusIsSet ? device.PanelRelayConfiguration.OutputLatestStatus.OutputName : device.Name,
                                      SKUType = device.PanelRelayConfiguration.OutputLatestStatus.OutputStatusIsSet ? (int)device.PanelRelayConfiguration.OutputLatestStatus.OutputDeviceModelId : (int)device.IOStatusHardware.DeviceModelId,
                                      Location = device.PanelRelayConfiguration.OutputLatestStatus.OutputStatusIsSet ? device.PanelRelayConfiguration.OutputLatestStatus.OutputLocation : device.Location,
                                      LocationDescription = device.PanelRelayConfiguration.OutputLatestStatus.OutputStatusIsSet ? device.PanelRelayConfiguration.OutputLatestStatus.OutputLocationDescription : device.LocationDescription,
                                      DeviceId = device.PanelRelayConfiguration.OutputLatestStatus.IOHardwareDeviceID
                                  },
                              }).ToList();

                // Runs one extra query per returned row to fill Device.Name. First() throws if no
                // IOStatusDevices row has the IOHardwareDeviceID taken from OutputLatestStatus.
                result.ForEach(item => item.Device.Name = database.IOStatusDevices.Where(p => p.IOHardwareDeviceID == item.Device.DeviceId).Select(p => p.Name).First());

                // If no device matches the filters, the ForEach above does nothing, so First()
                // cannot throw, and the response is an empty list.
                return await JsonList(result);
            }
        }
    }
}
