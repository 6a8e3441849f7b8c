/*
 * Paged query for Db.SecurityLevel records that adds nothing to GenericPagedRequest.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.SecurityLevelsService
{
	public class QueryCrisisLevels
		: ProtectorNet.WebAPI.Common.DTOs.GenericPagedRequest<ProtectorNet.Db.SecurityLevel>
	{
	}

}
