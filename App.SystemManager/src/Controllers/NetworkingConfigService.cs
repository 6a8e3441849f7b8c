/*
 * Lets a SystemAdmin read the hostname and network interfaces, and change either the hostname or
 * one interface chosen by MAC address, all through INetworkConfig. The request bodies are plain
 * DTOs. NetworkConfigValidator holds the FluentValidation rules for UpdateNetworkConfig: it checks
 * the address fields and requires a static address and mask when DHCP is off.
 */
namespace App.SystemManager.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Threading.Tasks;
  using App.SystemManager.Helpers;
  using FluentValidation;
  using Microsoft.AspNetCore.Authorization;
  using Microsoft.AspNetCore.Mvc;
  using Microsoft.AspNetCore.Mvc.ModelBinding;
  using ProtectorNet.Database;
  using ProtectorNet.Native.Abstract;

  [Authorize]
  public class NetworkingConfigService : SystemManagerBaseController
  {
    private readonly INetworkConfig _networkConfig;

    public NetworkingConfigService(INetworkConfig networkConfig)
    {
      _networkConfig = networkConfig;
    }

    [HttpGet("/api/NetworkConfig")]
    [Authorize(Roles = "SystemAdmin")]
    public async Task<NetworkingConfigResponse> QueryNetworkConfig()
    {
      // Both lookups are awaited in turn before the response is built.
      return new NetworkingConfigResponse(await _networkConfig.GetHostname(), await _networkConfig.GetInterfaces());
    }
    
    [HttpPut("/api/NetworkConfig/{MacAddress}")]
    [Authorize(Roles = "SystemAdmin")]
    public async Task<IActionResult> UpdateNetworkAdapter([FromRoute] string macAddress, UpdateNetworkConfig request)
    {
      // The request is mapped onto a new adapter object. DnsServers always holds two entries,
      // primary then secondary, even when either is null.
      await _networkConfig.UpdateInterface(macAddress, new NetworkingAdapter()
      {
        IPAddress = request.IPAddress,
        SubnetMask = request.SubnetMask,
        Gateway = request.Gateway,
        DnsServers = new[] { request.PrimaryDnsServer, request.SecondaryDnsServer },
        IsDHCP = request.IsDHCP
      });
      // The response echoes the MAC address taken from the route.
      return Ok(new { Target = macAddress });
    }

    [HttpPut("/api/NetworkConfig/Hostname")]
    [Authorize(Roles = "SystemAdmin")]
    public async Task<IActionResult> UpdateHostname(UpdateHostnameRequest request)
    {
      await _networkConfig.UpdateHostname(request.Hostname);
      return Ok();
    }
    
  }

  public class UpdateHostnameRequest
  {
    public string Hostname { get; set; }
  }

  public class NetworkingConfigResponse
  {
    public string HostName { get; set; }
    public List<NetworkingAdapter> Adapters { get; set; }

    public NetworkingConfigResponse(string hostName, List<NetworkingAdapter> adapters)
    {
      HostName = hostName;
      Adapters = adapters;
    }

    public NetworkingConfigResponse() { }
    
  }

  public class UpdateNetworkConfig
  {
    public string IPAddress { get; set; }
    public string Gateway { get; set; }
    public string SubnetMask { get; set; }
    public string PrimaryDnsServer { get; set; }
    public string SecondaryDnsServer { get; set; }
    public bool IsDHCP { get; set; }
  }

  public class NetworkConfigValidator : AbstractValidator<UpdateNetworkConfig>
  {
    public NetworkConfigValidator()
    {
      // These first two rules run whatever IsDHCP is set to, so a supplied address or mask is
      // checked even under DHCP.
      RuleFor(a => a.IPAddress).SetValidator(new IPAddressValidator<UpdateNetworkConfig, string>());
      RuleFor(a => a.SubnetMask).SetValidator(new IPAddressValidator<UpdateNetworkConfig, string>());

      // With DHCP off, the address and mask become mandatory. The gateway and both DNS servers
      // stay optional but are still passed through IPAddressValidator.
      Unless(a => a.IsDHCP, () =>
      {
        RuleFor(a => a.IPAddress).NotEmpty().SetValidator(new IPAddressValidator<UpdateNetworkConfig, string>());
        RuleFor(a => a.SubnetMask).NotEmpty().SetValidator(new IPAddressValidator<UpdateNetworkConfig, string>());
        RuleFor(a => a.Gateway).SetValidator(new IPAddressValidator<UpdateNetworkConfig, string>());
        RuleFor(a => a.PrimaryDnsServer).SetValidator(new IPAddressValidator<UpdateNetworkConfig, string>());
        RuleFor(a => a.SecondaryDnsServer).SetValidator(new IPAddressValidator<UpdateNetworkConfig, string>());
      });
    }
  }
}
