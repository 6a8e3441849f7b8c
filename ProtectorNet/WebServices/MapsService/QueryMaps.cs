/*
 * Request shape for paging through maps, adding an optional partition id to the inherited paging
 * fields.
 */
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.MapsService
{
    public class QueryMaps : GenericPagedRequest<Map>
    {
        /// <summary>
        /// Left null when the client sends no partition.
        /// </summary>
        public int? PartitionId { get; set; }
    }
}
