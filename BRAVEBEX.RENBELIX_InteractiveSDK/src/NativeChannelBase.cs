using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal partial class NativeChannelBase : IComponent
	{
		#region --- data members ---

		/// <summary>
		/// Native interface owned by this wrapper. Destroy and both Dispose branches release it
		/// only through ReleaseInterface.
		/// </summary>
		protected unsafe RENBELIX_IChannel* m_ptrInterface;

		#endregion

		#region --- operations ---

		private void Destroy()
		{
			ReleaseInterface();
		}

#pragma warning disable 1591

		/// <summary>
		/// Releases unmanaged and managed resources.
		/// </summary>
		/// <param name="bDisposing">A Boolean value indicating whether the method has been called directly or indirectly.</param>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
		{
			// Both branches do the same thing, so the interface is freed whether Dispose runs with
			// true or with false.
			if ( bDisposing )
			{
				ReleaseInterface();
			}
			else
			{
				ReleaseInterface();
			}
		}

		/// <summary>
		/// Releases managed and unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);

			// Take this object off the finalization queue and prevent the finalization code for this object from executing.
			System.GC.SuppressFinalize(this);
		}

#pragma warning restore 1591

		#endregion
	}
}
