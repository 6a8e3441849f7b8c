/*
 * Managed channel object layered on NativeChannelBase. It exposes six events that carry
 * notifications, errors, state values, raw packet bytes and parsed protocol data, and each event
 * has a protected raise_ method that fires it. It also holds a lock-guarded Tag and fields for a
 * data store wrapper and per-cipher-type block cipher wrappers. Every handler receives the
 * channel, a string and a ChannelEvent, followed by a payload specific to that event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	internal class Channel : NativeChannelBase, IChannel
	{
		public virtual event ChannelEventNotificationEventHandler EventNotificationEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_EventNotificationEvent(IChannel value0, string value1, ChannelEvent value2)
		{
			// Copying the delegate to a local before the null test means a handler removed on
			// another thread between the test and the call cannot turn the invocation into a null
			// dereference; with no subscribers nothing happens.
			ChannelEventNotificationEventHandler handler = this.EventNotificationEvent;
			if (handler != null) handler(value0, value1, value2);
		}

		public virtual event ChannelErrorNotificationEventHandler ErrorNotificationEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_ErrorNotificationEvent(IChannel value0, string value1, ChannelEvent value2, ChannelError value3)
		{
			ChannelErrorNotificationEventHandler handler = this.ErrorNotificationEvent;
			if (handler != null) handler(value0, value1, value2, value3);
		}

		public virtual event ChannelStateNotificationEventHandler StateNotificationEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_StateNotificationEvent(IChannel value0, string value1, ChannelEvent value2, uint value3)
		{
			ChannelStateNotificationEventHandler handler = this.StateNotificationEvent;
			if (handler != null) handler(value0, value1, value2, value3);
		}

		/// <summary>
		/// PacketReceivedEvent, SendDataPacketEvent and InspectPayloadEvent share one delegate
		/// type, so one method can be attached to all three byte-array events.
		/// </summary>
		public virtual event ChannelRawDataByteArrayEventHandler PacketReceivedEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_PacketReceivedEvent(IChannel value0, string value1, ChannelEvent value2, byte[] value3)
		{
			ChannelRawDataByteArrayEventHandler handler = this.PacketReceivedEvent;
			if (handler != null) handler(value0, value1, value2, value3);
		}

		public virtual event ChannelRawDataByteArrayEventHandler SendDataPacketEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_SendDataPacketEvent(IChannel value0, string value1, ChannelEvent value2, byte[] value3)
		{
			ChannelRawDataByteArrayEventHandler handler = this.SendDataPacketEvent;
			if (handler != null) handler(value0, value1, value2, value3);
		}

		public virtual event ChannelRawDataByteArrayEventHandler InspectPayloadEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_InspectPayloadEvent(IChannel value0, string value1, ChannelEvent value2, byte[] value3)
		{
			ChannelRawDataByteArrayEventHandler handler = this.InspectPayloadEvent;
			if (handler != null) handler(value0, value1, value2, value3);
		}

		public virtual event ChannelProprietaryDataEventHandler DataProcessingEvent;

		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_DataProcessingEvent(IChannel value0, string value1, ChannelEvent value2, IProtocolData value3)
		{
			ChannelProprietaryDataEventHandler handler = this.DataProcessingEvent;
			if (handler != null) handler(value0, value1, value2, value3);
		}



		#region --- object properties ---

#pragma warning disable 693

		/// <summary>
		/// m_objPropLock serialises every read and write of m_clsTag made through Tag.
		/// </summary>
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

		#region --- data store & ciphers ---

		private ProxyDataStoreWrapper m_clsDataStore;
		/// <summary>
		/// Keyed by CipherType, so the map holds at most one ProxyBlockCipherWrapper per cipher
		/// type; Add with a type already present throws, while assigning through the indexer
		/// replaces the existing wrapper.
		/// </summary>
		private Dictionary<CipherType, ProxyBlockCipherWrapper> m_lstCiphers;

		#endregion
	}
}
