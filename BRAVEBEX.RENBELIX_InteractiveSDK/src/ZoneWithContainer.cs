/*
 * Adds a read-only ContainerType to NativeZoneBase; the protected field behind it can be set only
 * by this class or subclasses such as Zone.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal class ZoneWithContainer : NativeZoneBase, IComponent
	{
		#region --- object properties ---

		protected DataContainer m_flgContainerType;

		public virtual DataContainer ContainerType
		{
			get { return this.m_flgContainerType; }
		}

		#endregion
	}
}
