/*
 * Hands out command sessions for panels found through the panel state manager, either by MAC
 * address or by panel id. A panel that is not found, or that belongs to a partition other than the
 * action context's, is refused: the caller gets PanelNotFoundException, or null when
 * throwException is false. Found panels are wrapped in PanelCommunicationSession, which forwards
 * reads to the panel session and sends commands until it is disposed.
 */
#region

using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Threading.Tasks;
#endregion

namespace ProtectorNet.Linking.PanelCommunicator
{
	///<inheritdoc cref="IPanelCommunicator"/>
	public class PanelCommunicator : IPanelCommunicator
	{
		private readonly IPanelStateManager _panelStateManager;

		public PanelCommunicator(IPanelStateManager panelStateManager)
		{
			_panelStateManager = panelStateManager;
		}

		public async Task<IPanelCommunicatorSession> GetSession(Guid tenantId, IActionContext context, string macAddress, bool throwException = true)
		{
			var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, macAddress);
			// The partition check stops an action from reaching a panel in another partition of
			// the same tenant.
			if (panel == null || panel.PartitionId != context.PartitionId)
			{
				if (throwException)
					throw new PanelNotFoundException(macAddress);
				return null;
			}

			return new PanelCommunicationSession(panel);
		}
		public async Task<IPanelCommunicatorSession> GetSession(Guid tenantId, IActionContext context, uint panelId, bool throwException = true)
		{
			var panel = await _panelStateManager.FindPanel<IPanelSession>(tenantId, panelId);
			if (panel == null || panel.PartitionId != context.PartitionId) {
				if (throwException)
					throw new PanelNotFoundException(panelId.ToString());
				return null;
			}

			return new PanelCommunicationSession(panel);
		}

		public class PanelCommunicationSession : IPanelCommunicatorSession
		{
			private bool disposed;
			internal PanelCommunicationSession(IPanelSession session)
			{
				UnderlyingSession = session;
			}

			public uint PanelId => UnderlyingSession.PanelId;
			public string MacAddress => UnderlyingSession.MacAddress;

			public bool IsNewFormat => UnderlyingSession.IsNewFormat;

			public IPanelSession UnderlyingSession { get; private set; }
			public string PanelModel => UnderlyingSession.PanelModel;
			public FirmwareDeviceType FirmwareDeviceType => UnderlyingSession.FirmwareDeviceType;

			/// <summary>
			/// Dispose only sets the flag and drops the reference; the panel session itself is not
			/// disposed. The forwarding properties dereference null after this, so callers must
			/// stop using them.
			/// </summary>
			public void Dispose()
			{
				disposed = true;
				UnderlyingSession = null;
			}

			public void SendCommand(params ProtectorNet.Controllers.Gen1.Abstract.ICommand[] commands)
			{
				if(disposed)
					return;

				UnderlyingSession.ChainedSend(commands);
			}
		}
	}
}
