/*
 * Allows at most one panel firmware update at a time across the whole process, because the update
 * context and its lock are static. TryUpdatePanel claims the slot for a panel's MAC address,
 * starts a three-minute timer and sends the update command. The slot is freed when that same MAC
 * logs in again or when the timer fires; both paths go through CancelContext. MAC comparisons
 * ignore case under the current culture.
 */
using System;
using System.Threading;

using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class LocalPanelFirwmareUpdateManager : IPanelFirmwareUpdateManager
    {
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Null means no update is in progress.
        /// </summary>
        private static PanelUpdateContext panelContext;

        public void PanelLoggedIn(IGen1PanelSession panel)
        {
            lock (_lockObject)
            {
                if (panelContext != null)
                {
                    if (string.Equals(panelContext.MacAddress, panel.MacAddress, StringComparison.CurrentCultureIgnoreCase))
                    {
                        CancelContext();
                    }
                }
            }
        }

        public string GetCurrentlyUpdatingMac()
        {
            lock (_lockObject)
            {
                if (panelContext == null)
                {
                    return null;
                }

                return panelContext.MacAddress;
            }
        }

        public bool TryUpdatePanel(IGen1PanelSession panel)
        {
            lock (_lockObject)
            {
                // The same MAC may claim the slot again; its context is replaced with a fresh one
                // and the timer starts over.
                if (panelContext != null && !string.Equals(panelContext.MacAddress, panel.MacAddress, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }

                CancelContext();
                panelContext = new PanelUpdateContext(panel.MacAddress);
                panelContext.OnTimeout += OnPanelUpdateTimedOut;
                panelContext.Start();
            }

            // Sent outside the lock, with the second argument true, once the slot is already held.
            panel.Send(new UpdateFirmwareCommand(panel.PanelId), true);
           return true;
        }

        private void OnPanelUpdateTimedOut(object sender, EventArgs e)
        {
            CancelContext();
        }

        private void CancelContext()
        {
            lock (_lockObject)
            {
                if (panelContext != null)
                {
                    panelContext.Cancel();
                    panelContext.OnTimeout -= OnPanelUpdateTimedOut;
                    panelContext = null;
                }
            }
        }

        private class PanelUpdateContext
        {
            /// <summary>
            /// 3 × 60 × 1000 = 180,000 ms, used as both the due time and the period.
            /// </summary>
            private const int TimeBeforeTimeout = 3 * 60 * 1000;

            private static readonly object _lockObject = new object();
            private readonly Timer timeoutTimer;
            private bool timerRunning;

            internal PanelUpdateContext(string macAddress)
            {
                if (string.IsNullOrEmpty(macAddress))
                {
                    // Rejects a null or empty MAC before any timer is created.
                    throw new ArgumentNullException("MacAddress Cannot be Null");
                }

                MacAddress = macAddress;
                // Created stopped, with both times Infinite; Start arms it.
                timeoutTimer = new Timer((obj) => { OnTimeout?.Invoke(this, new EventArgs()); }, this, Timeout.Infinite, Timeout.Infinite);
            }

            public string MacAddress { get; }

            internal event EventHandler<EventArgs> OnTimeout;

            public void Start()
            {
                lock (_lockObject)
                {
                    if (!timerRunning)
                    {
                        // Fires every 180,000 ms until Cancel, and each firing raises OnTimeout.
                        timeoutTimer.Change(TimeBeforeTimeout, TimeBeforeTimeout);
                        timerRunning = true;
                    }
                }
            }

            public void Cancel()
            {
                lock (_lockObject)
                {
                    if (timerRunning)
                    {
                        // Change timer to fire once never
                        timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }

                    timeoutTimer.Dispose();
                }
            }
        }
    }
}
