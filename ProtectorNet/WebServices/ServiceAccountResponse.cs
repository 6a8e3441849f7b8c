/*
 * Response body carrying a status, a key string and an expiry time.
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
