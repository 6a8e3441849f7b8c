using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.MultiTenant.Database;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ProtectorNet.WebAPI;

public class SigningKeyStore : ISigningKeyStore
{
    readonly ITenantDatabaseLocator _tenantDatabaseLocator;

    readonly ConcurrentDictionary<(Guid TenantId, int CustomerId), SymmetricSecurityKey> _cache = new ConcurrentDictionary<(Guid TenantId, int CustomerId), SymmetricSecurityKey>();

    readonly SemaphoreSlim _createLock = new SemaphoreSlim(1, 1);

    public SigningKeyStore(ITenantDatabaseLocator tenantDatabaseLocator)
    {
        _tenantDatabaseLocator = tenantDatabaseLocator;
    }

    public async Task<SymmetricSecurityKey> GetSigningKey(Guid tenantId, int customerId)
    {
        if (_cache.TryGetValue((tenantId, customerId), out var key)) return key;

        // Cache miss: load the customer's key from its tenant database, creating and saving one on
        // first use. A missing customer makes FirstAsync throw.
        var db = await _tenantDatabaseLocator.LocateDatabase(tenantId);

        var customer = await db.Customers.Where(e => e.Id == customerId).FirstAsync();

        // The key is stored once and reused, so every token signed for this customer keeps
        // validating after a restart.
        if (customer.MCKey == null)
        {
            await _createLock.WaitAsync();
            try
            {
                await db.Entry(customer).ReloadAsync();
                if (customer.MCKey == null)
                {
                    customer.MCKey = GenerateSecretKey();
                    await db.SaveChangesAsync();
                }
            }
            finally
            {
                _createLock.Release();
            }
        }

        key = new SymmetricSecurityKey(customer.MCKey);
        // Two concurrent misses may each read the row; TryAdd keeps whichever key arrives first
        // and never overwrites it.
        _cache.TryAdd((tenantId, customerId), key);

        return key;
    }

    /// <summary>
    /// keySize is in bits, so the default 256 yields a 32-byte key.
    /// </summary>
    public byte[] GenerateSecretKey(int keySize = 256)
    {
        using var cryptoProvider = new AesCryptoServiceProvider();
        cryptoProvider.KeySize = keySize;
        cryptoProvider.GenerateKey();
        return cryptoProvider.Key;
    }
}
