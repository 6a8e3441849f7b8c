/*
 * Security object layered on NativeSecurityBase. It offers a general notification event and a data
 * update event, each fired through a protected raise_ method, plus a Tag property guarded by a
 * private lock.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.Security
{
	internal class SecurityBase : NativeSecurityBase, ISecurityBase
	{
		public virtual event SecurityGeneralNotificationEventHandler GeneralNotificationEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_GeneralNotificationEvent(ISecurityBase value0, SecurityEventCategory value1, SecurityEventType value2, IDataContainer value3)
		{
			// The local copy of the delegate stops a handler that is removed on another thread
			// after the null test from causing a null call; with no subscribers the raise does
			// nothing.
			SecurityGeneralNotificationEventHandler handler = this.GeneralNotificationEvent;
			if (handler != null) handler(value0, value1, value2, value3);
		}

		public virtual event SecurityDataUpdateNotificationEventHandler DataUpdateNotificationEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_DataUpdateNotificationEvent(ISecurityBase value0, IDataContainer value1, SecurityDataSelector[] value2)
		{
			// Every subscriber receives the same SecurityDataSelector array instance, so a handler
			// that changes its elements changes what later handlers see.
			SecurityDataUpdateNotificationEventHandler handler = this.DataUpdateNotificationEvent;
			if (handler != null) handler(value0, value1, value2);
		}



		#region --- object properties ---

#pragma warning disable 693

		private object m_objPropLock;
		private Object m_clsTag;

		/// <summary>
		/// A user defined variable that can be used to store custom information about the object. (Read/Write)
		/// </summary>
		public virtual Object Tag
		{
			get
			{
				lock (this.m_objPropLock)
				{
					return this.m_clsTag;
				}
			}
			set
			{
				lock (this.m_objPropLock)
				{
					this.m_clsTag = value;
				}
			}
		}

#pragma warning restore 693

		#endregion
	}
}
