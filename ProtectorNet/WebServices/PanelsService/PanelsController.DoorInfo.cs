/*
 * Answers a GET for one controller's door wiring by loading the panel with its readers, doors and
 * relay items under the caller's permission filter, building three lists of port indices, and
 * returning them with the panel model. An optional doorId names a door whose own reader ports
 * count as open again. Aperio models offer at most one free door port and no reader ports. Other
 * models derive the relay and reader lists from the stored configuration. An unknown panel or door
 * yields 404 with the requested id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        [HttpGet("/api/Panels/{panelId}/DoorInfo")]
        [HttpGet("/api/Panels/{panelId}/DoorInfo/{doorId}")]
        [HttpGet("/api/Panels/{panelId}/ByPrivilege/{permission}/DoorInfo")]
        [HttpGet("/api/Panels/{panelId}/ByPrivilege/{permission}/DoorInfo/{doorId}")]
        [SwaggerNotDocumented]
        public async Task<ActionResult<GetDoorConnectionInfoResponse>> GetDoorInfo([FromRoute] Permissions? permission, [FromRoute] int? doorId, [FromRoute] int panelId)
        {
            // The context is disposed when the method returns, after every query has run.
            using var db = await GetDb();
            // Aperio panel model identifiers
            var AperioDevices = new string[] { "POE-Aperio-2D", "POE-Aperio-4D", "POE-Aperio-8D" };
            //Get The Hardware Panel
            var session = await GetAdminSession();
            // Only a DoorPanel or SchlageGateway that is not soft-deleted, under a site that is
            // not soft-deleted, can match, and the optional route permission goes to the filter
            // alongside AccessControl. The Include calls matter because every later step reads
            // these collections in memory.
            HardwarePanel hardwarePanel = await db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterActorByPermission(session, Permissions.View_Doors, permission)
                .Where(t => t is DoorPanel || t is SchlageGateway)
                .FilterSoftDeleted()
                .Where(a => a.Id == panelId)
                .Include(a => a.Readers)
                .Include(a => a.Doors)
                .Include(a => a.RelayConfigurationItems)
                .FirstOrDefaultAsync();
            if (hardwarePanel == null)
                return NotFound(panelId);

            var panelModel = await _panelModelManager.FindPanelModel(hardwarePanel.PanelModel);
            var reader1Ports = new List<int>();
            var reader2Ports = new List<int>();
            var doorPorts = new List<int>();
            // The door is looked up only among this panel's Db.Door doors, so a door belonging to
            // another panel also gives 404.
            var excludeDoor = doorId == null ? null : hardwarePanel.Doors.Where(t => t is Db.Door).Where(a => a.Id == doorId).FirstOrDefault();
            if (doorId != null && excludeDoor == null)
                return NotFound(doorId);
            // Matching uses exact, case-sensitive string equality against the three identifiers.
            if (AperioDevices.Contains(panelModel.Identifier))
            {
                var usedDoorPorts = hardwarePanel.Doors.Cast<Db.Door>().Where(d => d.DeletedOn == null).Select(d => d.IndexOnPanel).ToArray();
                var readerPorts = hardwarePanel.Readers.Cast<Reader>().Where(r => r.DeletedOn == null).Select(r => r.IndexOnPanel).ToArray();
                List<int> allAvailbalePorts = new List<int>();
                // Candidates run from 0 to NumOfDoorsSupported-1, so a model with zero supported
                // doors leaves the list empty.
                for (var i = 0; i < panelModel.NumOfDoorsSupported; i++)
                {
                    allAvailbalePorts.Add(i);
                }
                // Take(1) keeps only the lowest free door index. For example, live doors at 0 and
                // 1 on a 4-door model give [2], and with every port taken the list is empty.
                doorPorts = allAvailbalePorts.Where(port => !usedDoorPorts.Contains(port)).Take(1).ToList();
                // In case of all inlines devices, I've decided to let the user select the excess/allowed door ports only
                reader1Ports = new List<int>();
                reader2Ports = new List<int>();
            }
            else
            {

                var usedDoorPorts = hardwarePanel.Doors.Cast<Db.Door>().Where(d => d.DeletedOn == null).Select(d => d.IndexOnPanel).ToArray();
                var readerPorts = hardwarePanel.Readers.Cast<Reader>().Where(r => r.DeletedOn == null).Select(r => r.IndexOnPanel).ToArray();
                if (hardwarePanel.Is<HardwarePanel>().PRS<HardwarePanel>())
                {
                    var strikeCode = (int)IORelayUsage.Door_Strike;
                    // Keeps the door indexes of relays used as the door strike (relay usage 1,
                    // IORelayUsage.Door_Strike) whose index
                    // belongs to a live door, sorted ascending, without removing duplicates.
                    doorPorts = hardwarePanel.RelayConfigurationItems.Where(a => a.RelayUsageVal == strikeCode && usedDoorPorts.Contains(a.DoorIndex)).Select(a => a.DoorIndex).OrderBy(e => e).ToList();
                }
                else
                {
                    var strikeCode = (int)IORelayUsage.Door_Strike;
                    // Uses the same rule as the other branch.
                    doorPorts = hardwarePanel.RelayConfigurationItems.Where(a => a.RelayUsageVal == strikeCode && usedDoorPorts.Contains(a.DoorIndex)).Select(a => a.DoorIndex).OrderBy(e => e).ToList();
                }
                // On this path the port count is two per IO8 expander; otherwise it comes from the
                // model.
                int panelReadersCount = hardwarePanel.Is<HardwarePanel>().PRS<HardwarePanel>()
                    ? hardwarePanel.NumberOfIO8Expanders * 2
                    : panelModel.NumOfReadersSupported;
                int lastIndex = panelReadersCount - 1;
                // Walking down and reversing afterwards yields ascending lists. Example: four
                // ports, live readers at 1 and 3, excluded inside reader at 3: reader 1 ports [0,2,3],
                // reader 2 ports [0,2].
                for (int i = lastIndex; i >= 0; i--)
                {
                    // A port with no live reader goes into both lists.
                    if (!readerPorts.Contains(i))
                    {
                        reader1Ports.Add(i);
                        reader2Ports.Add(i);
                        continue;
                    }

                    // The inside reader port of the excluded door stays available
                    if (excludeDoor?.InsideReader != null && !excludeDoor.InsideReader.Deleted && i == excludeDoor.InsideReader.IndexOnPanel)
                    {
                        reader1Ports.Add(i);
                        continue;
                    }

                    // The outside reader port of the excluded door stays available
                    if (excludeDoor?.OutsideReader != null && !excludeDoor.OutsideReader.Deleted && i == excludeDoor.OutsideReader.IndexOnPanel)
                    {
                        // The excluded door's outside reader port is offered only in the reader 2
                        // list.
                        reader2Ports.Add(i);
                        continue;
                    }
                }
                reader1Ports.Reverse();
                reader2Ports.Reverse();
            }

            return Ok(new GetDoorConnectionInfoResponse(panelModel, doorPorts, reader1Ports, reader2Ports));
        }
    }
}
