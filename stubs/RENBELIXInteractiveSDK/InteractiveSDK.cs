// Stands in for the native half of the vendor's Interactive SDK (094 InteractiveSDK.cs holds the managed half):
// the SDK entry point that hands out the stand-in's channels, ciphers, security bases and credentials (StandIn/).
using System.ComponentModel;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	/// <summary>The native SDK object; the stand-in keeps its state on the managed side.</summary>
	internal struct RENBELIX_IInteractive { }

	public partial class InteractiveSDK
	{
		private readonly LicenseManager m_clsLicenseManager;

		public unsafe InteractiveSDK()
		{
			m_clsLicenseManager = new LicenseManager(null);
		}

		public string ProductInfo => "Interactive SDK stand-in";
		public string VersionInfo => "1.0";
		public ILicenseManager LicenseManager => m_clsLicenseManager;
		public ISite Site { get; set; }
		public event EventHandler Disposed;

		public IBlockCipher CreateBlockCipher(CipherType flgCipher) => new StandIn.BlockCipher();
		public IChannel CreateChannel(ProtocolType flgProtocol) => new StandIn.Channel(flgProtocol);
		public ISecurityBase CreateSecurityBase(ProtocolType flgProtocol) => new StandIn.SecurityBase(flgProtocol);
		public IAccessCredentials CreateAccessCredentials(AccessCredentialsType flgCredentials) => new StandIn.AccessCredentials(flgCredentials);

		private unsafe void ReleaseInterface()
		{
			m_ptrInteractive = null;
			Disposed?.Invoke(this, EventArgs.Empty);
		}
	}
}
