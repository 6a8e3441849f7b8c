// Stands in for the native half of the vendor SDK's licence manager (094 NativeLicenseManagerBase.cs and
// LicenseManager.cs hold the managed half): it keeps the key it is given.
using System.ComponentModel;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	/// <summary>The native licence manager; the stand-in keeps its state on the managed side.</summary>
	internal struct RENBELIX_ILicenseManager { }

	internal partial class NativeLicenseManagerBase
	{
		private byte[] m_arrLicenseKey;

		protected unsafe NativeLicenseManagerBase(RENBELIX_ILicenseManager* ptrInterface)
		{
			m_ptrInterface = ptrInterface;
		}

		public byte[] LicenseKey { set => m_arrLicenseKey = value; }
		public ISite Site { get; set; }
		public event EventHandler Disposed;

		private unsafe void ReleaseInterface()
		{
			m_ptrInterface = null;
			Disposed?.Invoke(this, EventArgs.Empty);
		}
	}
}
