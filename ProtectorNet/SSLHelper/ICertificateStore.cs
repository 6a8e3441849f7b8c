/*
 * Contract for the machine store operations used by the generator and managers: adding
 * certificates, listing them, finding one by subject or hash, and deleting generated ones.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.SSLHelper
{
    public interface ICertificateStore
    {
        bool AddCertToStore(X509Certificate2 certificate, StoreName storeName);

        List<CertificateInfo> QueryCertificateStore(StoreName storeName);

        X509Certificate2? FindCertificateBySubject(StoreName storeName, string subject);

        X509Certificate2? FindCertificateByHash(StoreName storeName, string hash);

        bool DeleteAllGeneratedCertificates(StoreName storeName);
    }
}
