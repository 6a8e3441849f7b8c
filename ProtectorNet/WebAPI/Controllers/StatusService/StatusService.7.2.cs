/*
 * Serves one page of input status rows for a panel view, narrowed by optional site, partition and
 * panel ids. It takes the rows from GetIOStatusesInLatestUpdateRange and drops any whose Id also
 * appears among the output configurations. It then sorts them by IP address and cuts the page.
 * Each row on the page becomes a view model holding its newest status and an estimate from the
 * status manager.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.Notifications.Messenger;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.Extensions;
using ProtectorNet.WebAPI.Documentation;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public partial class StatusService : SydeRo
{
	[HttpGet, ApiRequestResult(typeof(PagedData<List<InputStatusViewModel>>))]
	[Route("GetInputStatusPage")]
	public async Task<IActionResult> GetInputStatusPage(
		int? siteId,
		int? partitionId,
		int? panelId,
		[FromQuery] InputStatusPagedRequest request,
		CancellationToken ct
	)
	{
		//Validations regarding to site, partition, panel is not needed.
		//All filtering will be done by (site id, partition id, panel id) in PanelInputConfiguration

		var cs = await GetCustomSessionAsync();
		// The session fetched above supplies the UserId that is passed to every estimated-status
		// call below.
		var dbcontext = await GetMainDatabaseContextAsync();

		// The left join with the null test keeps only inputs that have no output configuration
		// with the same Id. Each WithFilter is applied only when its id is given.
		var statuses = ((from status in GetIOStatusesInLatestUpdateRange<PanelInputConfiguration>(dbcontext)
						 join pic in dbcontext.Context.PanelOutputConfigurations on status.Id equals pic.Id into withoutStatusQ
						 from withoutStatus in withoutStatusQ.DefaultIfEmpty()
						 where withoutStatus == null
						 select status) as IQueryable<PanelInputConfiguration>).WithIncludeProperties(p => p.Panel)
									.WithIncludeProperties(p => p.Panel.Partition)
									.WithIncludeProperties(p => p.Panel.Partition.Site)
									.WithFilter(siteId, p => p.Panel.Partition.SiteId)
									.WithFilter(partitionId, p => p.Panel.PartitionId)
									.WithFilter(panelId, p => p.PanelId);

		// A NaturalStringComparer ordering runs before paging so that pages follow IP order.
		// Status is the newest entry by UpdateDate, or null when there is none. A BoardId or
		// BoardName sends the row to the input-device estimate, which needs IpPort. Otherwise the
		// row goes to the zone estimate, which needs PortId. A null in the port that is needed
		// makes the int cast throw.
		var viewModels = statuses.OrderBy(p => p.IpAddress, new NaturalStringComparer()).LoadPageItems(request).Select(p => new InputStatus_LatestUpdate()
		{
			ConfigType = p.ConfigType,
			Id = p.Id,
			IpAddress = p.IpAddress,
			IpPort = p.IpPort,
			Name = p.Name,
			NameId = p.NameId,
			PanelId = p.PanelId,
			PortId = p.PortId,
			PanelLastConfigurationUpdate = p.Panel.LastConfigurationUpdate,
			PanelLastStatusesUpdate = p.Panel.LastStatusesUpdate,
				
			Status = p.Statuses.OrderByDescending(p => p.UpdateDate).FirstOrDefault(),
			EstimatedStatus = ((p.BoardId != null) || (p.BoardName != null)) 
				? SC().ApplicationActors.StatusManager.GetEstimatedInputDeviceStatus((int)p.IpPort!, p.NameId!, p.BoardId, p.BoardName, cs.UserId)
				: SC().ApplicationActors.StatusManager.GetEstimatedZoneStatus((int)p.PortId!, p.NameId!, cs.UserId)
		}).AsViewModel<InputStatus_LatestUpdate, InputStatus_LatestUpdateViewModel>();
		// Wraps the page items with the request's paging details.
		return PagedData(request, viewModels);
	}
}
