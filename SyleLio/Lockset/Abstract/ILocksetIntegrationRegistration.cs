/*
 * Descriptor contract through which an integration provider states its key and descriptor and adds
 * its services to a service collection. It sits alongside the runtime module contract.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Lockset.Abstract;

/// <summary>
/// Bir entegrasyon sağlayıcısının (integration provider) DI ile yapısal olarak kendini bildirmesi (self-describe) için 
/// <c>ILocksetIntegrationModule</c> modülü üzerindeki <b>paralel, ek (additive) bir arayüz</b>.
///
/// <para>
/// <b>Neden bir arayüz?</b> Geçiş (migrate) aşamasında, sağlayıcının genel <c>RegisterServices</c> metodunda hala bıraktığı çalışma zamanı (runtime) / 
/// bütünleştirme (integration) hizmeti kaydından (örneğin taşıma/transfer yardımcıları) ayrı, açık ve nesne yönelimli (OOP) bir şekilde kendisini nasıl tanımlayacağını belirtir. 
/// Çekirdek (Core) bu arayüzü işleyen verici yansımalı (reflection-driven dispatchers) herhangi bir kayıt ile birleştirmez; 
/// sağlayıcı iki işlemi de aynı anda gerçekleştirebilir. Hem <c>ILocksetIntegrationModule</c> gibi çalışma zamanı hizmetlerini 
/// hem de <c>ILocksetIntegrationRegistration</c> gibi bu deskriptör hizmetini sağlayabilir.
/// </para>
///
/// <para>
/// <b>Erişim.</b> Yalnızca arayüzü uygular; ikinci bir DI kaydı başlatma olmadan kullanılabilirdir. Çekirdek (host) bu deskriptörleri <see cref="IEnumerable{ILocksetIntegrationRegistration}"/> olarak alır.
/// </para>
/// </summary>
public interface ILocksetIntegrationRegistration
{
    /// <summary>
    /// Lets a host match the descriptor to an integration without building any services.
    /// </summary>
    IntegrationKey                Key        { get; }
    LocksetIntegrationDescriptor  Descriptor { get; }
    /// <summary>
    /// Receives the service collection itself, so it runs while the container is being set up.
    /// </summary>
    void                          AddServices(IServiceCollection services);
}
