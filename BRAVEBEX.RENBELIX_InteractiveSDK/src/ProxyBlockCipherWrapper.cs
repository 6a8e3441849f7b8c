/*
 * Disposable holder for a native ProxyBlockCipher pointer. Construction nulls the pointer and
 * creates a lock object, and Dispose, with either flag value, calls ReleaseProxy before taking the
 * object off the finalization queue.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal partial class ProxyBlockCipherWrapper : System.IDisposable
	{
		#region --- data members ---

		private object m_objProxyLock;
		private unsafe ProxyBlockCipher* m_ptrProxyClass = (ProxyBlockCipher*)0;

		#endregion

		#region --- properties ---

		/// <summary>
		/// An auto-property with its own hidden backing field, so setting ProxyClass does not
		/// change m_ptrProxyClass, and reading it does not return that field.
		/// </summary>
		public unsafe ProxyBlockCipher* ProxyClass
		{
			get;
			set;
		}

		#endregion

		#region --- operations(generated) ---

#pragma warning disable 1591

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
		{
			if ( bDisposing )
			{
				ReleaseProxy();
			}
			else
			{
				ReleaseProxy();
			}
		}


		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

#pragma warning restore 1591

		#endregion

		#region --- construction / destruction ---

		public unsafe ProxyBlockCipherWrapper()
		{
			this.m_ptrProxyClass = (ProxyBlockCipher*)0;
			this.m_objProxyLock = new object();
		}

		private void Destroy()
		{
			ReleaseProxy();
		}

		#endregion
	}
}
