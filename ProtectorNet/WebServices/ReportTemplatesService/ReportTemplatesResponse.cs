/*
 * Request and response shapes for report setting templates. A response wraps a sequence of
 * template settings together with a status. The add and update payloads each carry a name and a
 * settings map.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.ReportsService;

namespace ProtectorNet.WebServices.ReportTemplatesService;

public class GetReportTemplatesReponse
{
	/// <summary>
	/// Starts with an empty list, so Results is not null when the response is built without data.
	/// </summary>
	public GetReportTemplatesReponse()
	{
		Results = new List<ReportTemplateSettings>();
	}

	/// <summary>
	/// Stores the given sequence as it is, so a null argument leaves Results null.
	/// </summary>
	public GetReportTemplatesReponse(IEnumerable<ReportTemplateSettings> results)
	{
		Results = results;
	}
	public IEnumerable<ReportTemplateSettings> Results { get; }
	public ResponseStatus ResponseStatus { get; set; }
}

public class AddReportSettingsTemplate
{
	/// <summary>
	/// Name and ReportName are both required, and a missing value yields the localized
	/// AttributeRequired message from Lang.Validation.
	/// </summary>
	[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
	public string Name { get; set; }

	public Dictionary<string, object> Settings { get; set; }

	[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Lang.Validation))]
	public string ReportName { get; set; }
}

public class UpdateReportSettingsTemplate
{
	public string Name { get; set; }
	/// <summary>
	/// There is no setter, so callers add entries to the map created here instead of assigning a
	/// new one.
	/// </summary>
	public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();
}
