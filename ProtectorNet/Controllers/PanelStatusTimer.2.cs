/*
 * Drives periodic real-time status requests for one panel session. The timer is created idle.
 * Start makes it fire at once and then every interval minutes, and Stop idles it again. Each tick
 * checks that the session exists and is active, and stops the timer if not. Otherwise it picks a
 * set of change modes from the panel's type and sends one SendMeAllChangesCommand through the
 * session. Any exception during a tick also stops the timer, so ticking resumes only after another
 * Start.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers;

/// <summary>
/// Responsible for setting up a timer which fires off automatic real-time status
/// requests to the panel they are assigned to.
/// </summary>
public class PanelStatusTimer
{
	#region Properties

	private readonly Timer _timer;
	private readonly IGen1PanelSession _session;

	#endregion

	#region Constructor

	public PanelStatusTimer(IGen1PanelSession session)
	{
		_session = session;
		// The single-argument Timer constructor leaves both due time and period infinite, so no
		// tick runs until Start.
		_timer = new Timer(Timer_Elapsed);
	}

	#endregion

	#region Methods

	/// <summary>
	/// Starts the timer with the specified interval
	/// </summary>
	/// <param name="interval">The interval in Minutes.</param>
	public void Start(int interval = 30)
	{
		// Convert the number of minutes to milliseconds
		_timer.Change(0, interval * 60000);
	}

	public void Stop()
	{
		// Both values are Timeout.Infinite, so the timer is only paused, not disposed, and a later
		// Start resumes it.
		_timer.Change(-1, -1);
	}

	/// <summary>
	/// Timer callbacks return void, so this is async void; the try/catch keeps failures from the
	/// awaited send inside the tick.
	/// </summary>
	private async void Timer_Elapsed(object state)
	{
		try
		{
			// An inactive session, such as a PanelSession after MarkAsInactive, ends the periodic
			// requests.
			if((_session == null) || !_session.Active)
			{
				Stop();
				return;
			}

			// Build and send the appropriate packet
			await SendCommand();
		}
		catch(Exception)
		{
			// Stops on any failure rather than trying again on the next tick.
			Stop();
		}
	}

	private async Task SendCommand()
	{
		// If none of the type checks below matches, None is sent as the mode set.
		var modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.None;
		// Checks run in order and the first match wins; for example, an Aperio panel gets door, IO
		// and lockset modes even if a later check would also match.
		if(_session.Is().Aperio()) modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode
		                  | SendMeAllChangesCommand.RealtimeChangeModes.IO_Mode
		                  | SendMeAllChangesCommand.RealtimeChangeModes.Aperio_Lockset_Status_Mode;

		else if(_session.Is().ODM() || _session.Is().TDM()) modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.LibTime
		                    | SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode
		                    | SendMeAllChangesCommand.RealtimeChangeModes.IO_Mode
		                    | SendMeAllChangesCommand.RealtimeChangeModes.Reader_Mode
		                    | SendMeAllChangesCommand.RealtimeChangeModes.Aperio_Lockset_Status_Mode;

		else if(_session.Is().ELEV64()) modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Floor_Mode;

		else if(_session.Is().IO64()) modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.IO_Expansion_Mode
		                  | SendMeAllChangesCommand.RealtimeChangeModes.Reader_Mode
		                  | SendMeAllChangesCommand.RealtimeChangeModes.LibTime;

		else if(_session.Is().PRSDoor()) modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode
		                              | SendMeAllChangesCommand.RealtimeChangeModes.IO_Mode
		                              | SendMeAllChangesCommand.RealtimeChangeModes.IO_Expansion_Mode
		                              | SendMeAllChangesCommand.RealtimeChangeModes.Reader_Mode
		                              | SendMeAllChangesCommand.RealtimeChangeModes.Aperio_Lockset_Status_Mode
		                              | SendMeAllChangesCommand.RealtimeChangeModes.LibTime; // Lib Func Time adjust mode

		else if(_session.Is().PRSIO()) modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.IO_Mode
		                            | SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode
		                            | SendMeAllChangesCommand.RealtimeChangeModes.IO_Expansion_Mode
		                            | SendMeAllChangesCommand.RealtimeChangeModes.Reader_Mode
		                            | SendMeAllChangesCommand.RealtimeChangeModes.Aperio_Lockset_Status_Mode
		                            | SendMeAllChangesCommand.RealtimeChangeModes.LibTime; // Lib Func Time adjust mode
		else if(_session.Is().PRS() && _session.Is().Elevator()) modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.IO_Mode
		                                                                       | SendMeAllChangesCommand.RealtimeChangeModes.IO_Expansion_Mode
		                                                                       | SendMeAllChangesCommand.RealtimeChangeModes.Reader_Mode
		                                                                       | SendMeAllChangesCommand.RealtimeChangeModes.LibTime |
		                                                                         SendMeAllChangesCommand.RealtimeChangeModes.Floor_Mode;

		// Awaiting lets an exception from Send reach the catch in Timer_Elapsed.
		await _session.Send(new SendMeAllChangesCommand(_session.PanelId, modesToSend, 255));
	}

	#endregion
}
