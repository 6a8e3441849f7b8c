using Newtonsoft.Json;
using ProtectorNet.Db;
using System.Linq.Expressions;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;

namespace ProtectorNet.WebServices.PartitionsService
{
    /// <summary>
    /// Request from client
    /// </summary>
    public class QueryPartitions : GenericPagedRequest<Partition>
    {


        /// <summary>
        /// Skip applyScope built by engine
        /// </summary>
        public bool SkipScope { get; set; } = false;
    }
}
