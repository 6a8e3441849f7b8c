using System.Linq;
using Newtonsoft.Json;
using ProtectorNet.Db;
using System.Linq.Expressions;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.WebServices.PartitionsService
{
    /// <summary>
    /// Request from client
    /// </summary>
    public class QueryPartitionsByUser: GenericPagedRequest<Partition>
    {
       
    }
}
