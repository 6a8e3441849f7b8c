/*
 * Wraps access to the LocalMachine X509Store: each method opens the named store, works on it and
 * closes it in finally. Failures do not propagate; they are written to the console and turned into
 * false, null or whatever list was gathered so far. Certificates this program generated are
 * recognised by friendlyName appearing in their FriendlyName. Lookups match on the DNS name from
 * the Subject Alternative Name.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.SSLHelper
{
    public class CertificateStore : ICertificateStore
    {
        /// <summary>
        /// Must stay equal to CertificateGenerator.friendlyName, so generated certificates are
        /// listed as self-created and can be deleted.
        /// </summary>
        public const string friendlyName = "ProtectorNetWebUI";

        public bool AddCertToStore(X509Certificate2 certificate, StoreName storeName)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                // Round-trips through PFX so the key is imported again with MachineKeySet and
                // PersistKeySet and stays in the machine key store after this object goes away;
                // FriendlyName is copied across by hand.
                byte[] pfxBytes = certificate.Export(X509ContentType.Pfx);
                X509Certificate2 newCert = new X509Certificate2(pfxBytes, (string?)null,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                newCert.FriendlyName = certificate.FriendlyName;
                // Any failure, such as no write access to the machine store, is logged and returns
                // false.
                store.Open(OpenFlags.ReadWrite);
                store.Add(newCert);
                
                return true;
            } 
            catch (Exception e)
            {
                Console.WriteLine($"Failed to store certificate in {storeName}: {e.Message}");
                return false;
            }
            finally
            {
                store.Close();
            }
        }

        public List<CertificateInfo> QueryCertificateStore(StoreName storeName)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            var certList = new List<CertificateInfo>();
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var certificate in store.Certificates)
                {
                    if (!certificate.HasPrivateKey) continue;

                    // Certificates whose PrivateKey property throws on access are skipped instead
                    // of ending the whole listing.
                    try
                    {
                        // RSACryptoServiceProvider only available in Windows
                        var rsa = certificate.PrivateKey as System.Security.Cryptography.RSACryptoServiceProvider;
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    certList.Add(new CertificateInfo()
                    {
                        Subject = certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false),
                        Issuer = certificate.GetNameInfo(X509NameType.DnsName, true),
                        Expiry = certificate.NotAfter,
                        SelfCreated = certificate.FriendlyName.Contains(friendlyName),
                    });
                }
            }
            catch (Exception e)
            {
                // An error part-way through still returns the entries collected before it.
                Console.WriteLine("Failed to retrieve certificates: " + e.Message);
            }
            finally
            {
                store.Close();
            }

            return certList;
        }

        public X509Certificate2? FindCertificateBySubject(StoreName storeName, string subject)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var certificate in store.Certificates)
                {
                    // Case-insensitive match on the SAN DNS name; the first match in store order
                    // is returned.
                    if (certificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false).ToLower() == subject.ToLower()) return certificate;
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to store certificate in {storeName}: {e.Message}");
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        public X509Certificate2? FindCertificateByHash(StoreName storeName, string hash)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var certificate in store.Certificates)
                {
                    // GetCertHashString gives the SHA-1 thumbprint as uppercase hex, and this
                    // comparison is exact, so hash must be in that form.
                    if (certificate.GetCertHashString() == hash) return certificate;
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to store certificate in {storeName}: {e.Message}");
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        public bool DeleteAllGeneratedCertificates(StoreName storeName)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                bool removed = false;
                // store.Certificates is a snapshot collection, so removing entries while looping
                // over it is allowed.
                foreach (var certificate in store.Certificates)
                {
                    // Case-insensitive substring match, so any certificate whose FriendlyName
                    // contains the tag is removed, roots and leaves alike.
                    if (certificate.FriendlyName.ToUpper().Contains(friendlyName.ToUpper()))
                    {
                        store.Remove(certificate);
                        removed = true;
                    }
                }
                // True when at least one certificate was removed; false when none matched or an
                // error occurred.
                return removed;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to remove certificate in {storeName}: {e.Message}");
                return false;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
