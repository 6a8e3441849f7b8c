/*
 * Periodically asks a panel for its realtime changes by queuing a SendMeAllChangesCommand whose
 * change modes depend on the panel model. Start fires immediately and then every interval minutes.
 * The timer stops itself once the session is inactive or a send throws. ForceRefresh sends the
 * same request at once without changing the schedule.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class PanelStatusTimer
    {
        private readonly Timer _timer;
        private readonly IGen1PanelSession? _session;

        public PanelStatusTimer(IGen1PanelSession session)
        {
            _session = session;
            // Created without a schedule, so nothing runs until Start.
            _timer = new Timer(Timer_Elapsed);
        }

        public void Start(int interval = 30)
        {
            // The interval is in minutes: the default of 30 gives 1,800,000 ms between requests.
            _timer.Change(0, interval * 60 * 1000);
        }

        public void Stop()
        {
            _timer.Change(-1, -1);
        }

        public async Task ForceRefresh()
        {
            await SendCommand();
        }

        /// <summary>
        /// This is async void because it is a timer callback; the catch keeps exceptions from
        /// escaping onto the thread pool and stops further attempts.
        /// </summary>
        private async void Timer_Elapsed(object state)
        {
            try
            {
                if (_session == null || !_session.Active)
                {
                    Stop();
                    return;
                }
                await SendCommand();

            }
            catch (Exception ex)
            {
                Stop();
            }
        }

        private async Task SendCommand()
        {
            // A panel that matches none of the models below is sent None.
            var modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.None;


            // The first matching model check wins, so the order of the branches decides the modes
            // for a session that matches more than one.
            if (_session.Is().Aperio())
                modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode;
            else if (_session.Is().ODM() || _session.Is().TDM())
                modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Door_Mode;
            //Handle Additional 64 Panel Variants
            else if (_session.Is().ELEV64())
                modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Floor_Mode;
            else if (_session.Is().IO64())
                modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Relay_All;
            else if (_session.Is().PRSDoor())
                modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Relay_All;
            else if (_session.Is().PRSIO())
                modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Relay_All;
            else if (_session.Is().PRS() && _session.Is().Elevator())
                modesToSend = SendMeAllChangesCommand.RealtimeChangeModes.Relay_All | SendMeAllChangesCommand.RealtimeChangeModes.Floor_Mode;

            // Sent with isPriority false, through the session's outgoing queue.
            await _session.Send(new SendMeAllChangesCommand(_session.PanelId, modesToSend, 255), isPriority: false);
        }


    }
}
