/*
 * Processes one credential card for a user in a tenant and returns a string API result.
 */
using ProtectorNet.Db;
using ProtectorNet.Kaba;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Kaba;

    public interface IKabaHandler
    {
        Task<KabaAPIResponse<string>> HandleKabaCredential(Card credential, Guid tenantId, User user);
    }
