/*
 * Registers the generator, the machine store wrapper and the file-based manager as transient
 * services, so each resolution gets a new instance; ICertificateManager resolves to
 * FileCertificateManager.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.SSLHelper
{
    public static class DIExtensions
    {
        public static IServiceCollection AddCertHelpers(this IServiceCollection services)
        {
            services.AddTransient<ICertificateGenerator, CertificateGenerator>();
            services.AddTransient<ICertificateStore, CertificateStore>();

            services.AddTransient<ICertificateManager, FileCertificateManager>();

            return services;
        }
    }
}
