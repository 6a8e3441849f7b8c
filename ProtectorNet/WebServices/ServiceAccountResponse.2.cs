/*
 * Response holding a status, a key string and a DateTime expiry for service accounts.
 */
using System;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices
{
    public class ServiceAccountResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public string ResponseKey { get; set; }
        public DateTime Expiry { get; set; }
    }
}
