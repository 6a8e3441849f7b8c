using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Expressions;
using ProtectorNet.WebAPI.Common.Requests;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;
using ProtectorNet.WebAPI.Common.Response;
using ProtectorNet.WebAPI.Common.Validation;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	/// <summary>
	/// Request DTO that is used by the <see cref="ps.UpdatePanels"/> api method.
	/// </summary>
	public class UpdatePanels
	{
	}
}
