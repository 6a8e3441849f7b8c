/*
 * Exposes HTTP endpoints for viewing and replacing the SSL certificate in use. The endpoints query
 * the active certificate and the platform store, download the CA file, and install a new
 * certificate by generating a self-signed one, picking one from the store, or uploading a PFX or
 * PEM. Each install path hands the certificate to the certificate manager and then calls
 * RestartServices. RestartServices restarts the web server and schedules a delayed restart of the
 * system manager service. The controller keeps no state beyond the services injected through its
 * constructor.
 */
namespace App.SystemManager.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using App.SystemManager.Helpers;
  using Microsoft.AspNetCore.Authorization;
  using Microsoft.AspNetCore.Mvc;
  using ProtectorNet.SSLHelper;
  using System.Security.Cryptography.X509Certificates;
  using System.IO;
  using Microsoft.AspNetCore.Http;
  using ProtectorNet.Native.Abstract;
  using ProtectorNet.Native.Abstract.Services;
  using ProtectorNet.Config.Abstract;

  [Authorize]
  public class CertificateService : SystemManagerBaseController
  {
    private readonly ICertificateGenerator _certificateGenerator;
    private readonly ICertificateStore _certificateStore;
    private readonly ICertificateManager _certificateManager;
    private readonly IServiceManager _serviceManager;
    private readonly IPathLocator _pathLocator;

    public CertificateService(ICertificateGenerator certificateGenerator, ICertificateStore certificateStore,
      ICertificateManager certificateManager, IServiceManager serviceManager, IPathLocator pathLocator)
    {
      _certificateGenerator = certificateGenerator;
      _certificateStore = certificateStore;
      _certificateManager = certificateManager;
      _serviceManager = serviceManager;
      _pathLocator = pathLocator;
    }

    [HttpGet("/api/Certificate")]
    public async Task<IActionResult> QueryCertificateDetails()
    {
      var activeCert = await _certificateManager.GetActiveCertificate();
      // Store is filled only when the platform has a certificate store, otherwise with an empty
      // list, so clients get a list either way. HasCA reports only whether the CA file exists on
      // disk, not whether it can be read.
      return Ok(new CertificateDetails()
      {
        Active = activeCert,
        HasStore = _certificateManager.HasStore,
        Store = _certificateManager.HasStore ? _certificateStore.QueryCertificateStore(StoreName.My) : new List<CertificateInfo>(),
        StoreName = StoreName.My,
        HasCA = System.IO.File.Exists(_pathLocator.CACertificatePath)
      });
    }

    [HttpGet("/api/Certificate/CACert")]
    public async Task<IActionResult> DownloadCA()
    {
      // Returns 404 until a CA file has been written. The file bytes are sent unchanged with a
      // PKCS#12 content type under the fixed name ca.pfx.
      if (!System.IO.File.Exists(_pathLocator.CACertificatePath))
        return NotFound();

      byte[] contents = await System.IO.File.ReadAllBytesAsync(_pathLocator.CACertificatePath);
      return new FileContentResult(contents, "application/x-pkcs12")
      {
        FileDownloadName = "ca.pfx"
      };
    }

    [HttpPut("/api/Certificate/SelfSigned")]
    public async Task<IActionResult> GenerateSelfSignedCertificate([FromBody] GenerateSelfSignedCertificate request)
    {
      // An empty or missing subject is rejected before any key material is generated.
      if (string.IsNullOrEmpty(request.Subject))
        throw new ArgumentNullException("Subject");

      X509Certificate2 caCert;
      // The new certificate is valid for 365 days from generation. caCert is filled by the
      // generator and passed on alongside the certificate.
      var cert = _certificateGenerator.GenerateCertificate(request.Subject, TimeSpan.FromDays(365), request.StoreRootAuthority, out caCert);
      // This path passes false and the generated CA certificate; the store path passes true and
      // null.
      await _certificateManager.UpdateCertificate(cert, false, caCert);
      await RestartServices();
      return Ok(new { Subject = request.Subject });
    }

    [HttpPut("/api/Certificate/Store")]
    public async Task<IActionResult> UpdateCertificateFromStore([FromBody] UpdateCertificateFromStore request)
    {
      // Picking from a store only works where the certificate manager reports one. Otherwise the
      // request fails with an exception instead of a 404.
      if (!_certificateManager.HasStore)
        throw new InvalidOperationException("No certificate store available on plaform");

      var cert = _certificateStore.FindCertificateBySubject(request.Store, request.Subject);
      // When no certificate in the requested store matches the subject, the result is 404, and the
      // active certificate and services are left untouched.
      if (cert == null)
        return NotFound();

      await _certificateManager.UpdateCertificate(cert, true, null);
      await RestartServices();
      return Ok(new { Subject = request.Subject });
    }

    [HttpPut("/api/Certificate/PFX")]
    public async Task<IActionResult> UploadCertificateFromPFX([FromForm] IFormFile certFile, [FromForm] string password = null)
    {
      if (certFile == null)
        throw new InvalidOperationException("Certificate file required");

      byte[] rawCert;
      // The upload is buffered fully in memory so the manager receives the raw PFX bytes. The
      // password defaults to null when the form omits it.
      using (var stream = new MemoryStream())
      {
        await certFile.CopyToAsync(stream);
        rawCert = stream.ToArray();
      }

      await _certificateManager.UpdateCertificateFromPFX(rawCert, password);

      await RestartServices();
      return Ok(new { Success = true });
    }

    [HttpPut("/api/Certificate/PEM")]
    public async Task<IActionResult> UploadCertificateFromPEM([FromForm] IFormFile certFile, [FromForm] IFormFile keyFile)
    {
      // Both parts are required because the PEM certificate and its private key arrive as separate
      // form files, each copied into its own buffer.
      if (certFile == null)
        throw new InvalidOperationException("Certificate file required");
      if (keyFile == null)
        throw new InvalidOperationException("Key file required");

      byte[] rawCert;
      using (var stream = new MemoryStream())
      {
        await certFile.CopyToAsync(stream);
        rawCert = stream.ToArray();
      }

      byte[] rawKey;
      using (var stream = new MemoryStream())
      {
        await keyFile.CopyToAsync(stream);
        rawKey = stream.ToArray();
      }

      await _certificateManager.UploadCertificateFromPEM(rawCert, rawKey);

      await RestartServices();
      return Ok(new { Success = true });
    }

    private async Task RestartServices()
    {
      // The web server is restarted only if it is running, so a stopped server stays stopped after
      // a certificate change.
      var webServer = _serviceManager.GetService(ServiceCategory.WebServer);
      if (await webServer.GetStatus() == ServiceStatus.Running)
        await webServer.Restart();

      var sysManager = _serviceManager.GetService(ServiceCategory.SystemManager);
      if (await sysManager.GetStatus() == ServiceStatus.Running)
      {
        /*
         * Since we are restarting these services, they will be waitign on a net output for the client to receive
         * Hence, we restart services within a task that automatically resturns
         */
        var _ = Task.Factory.StartNew(async () =>
        {
          // The one-second wait lets this request's response go out before the restart. The outer
          // task is discarded rather than awaited, so RestartServices returns at once.
          await Task.Delay(1000);
          await sysManager.Restart();
        });
      }
    }
  }

  /// <summary>
  /// Response body of QueryCertificateDetails; StoreName is always My as set there.
  /// </summary>
  public class CertificateDetails
  {
    public ProtectorNet.SSLHelper.CertificateInfo Active { get; set; }
    public bool HasStore { get; set; }
    public StoreName StoreName { get; set; }
    public List<ProtectorNet.SSLHelper.CertificateInfo> Store { get; set; }
    public bool HasCA { get; set; }
  }

  /// <summary>
  /// Request body for picking a certificate; Subject is looked up by FindCertificateBySubject
  /// within Store.
  /// </summary>
  public class UpdateCertificateFromStore
  {
    public StoreName Store { get; set; }
    public string Subject { get; set; }

  }

  /// <summary>
  /// Request body for generating a self-signed certificate; Subject must be non-empty.
  /// </summary>
  public class GenerateSelfSignedCertificate
  {
    public bool StoreRootAuthority { get; set; }
    public string Subject { get; set; }
    
  }
}
