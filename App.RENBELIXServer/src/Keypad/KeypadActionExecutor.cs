/*
 * Runs queued keypad actions against the panel one after another, using a bounded channel as the
 * queue and a static AutoResetEvent as a turn gate. AddActionAsync feeds the channel and Start
 * launches the reader once. Stop completes the writer, so the reader loop ends after draining what
 * is still queued.
 */
using System.Threading.Channels;

namespace App.RENBELIXServer.Keypad
{
    public class KeypadActionExecutor
    {
        private readonly Channel<KeypadAction> _actionQueue;
        private bool _isRunning;
        /// <summary>
        /// The gate is static, so it is shared by every executor. It starts signaled, which lets
        /// the first action go without waiting.
        /// </summary>
        private static AutoResetEvent autoEvent= new AutoResetEvent(true);
        public KeypadActionExecutor()
        {
            // The capacity is 10, so WriteAsync waits while ten actions are queued.
            _actionQueue = Channel.CreateBounded<KeypadAction>(10);
        }
        // Method to add an action to the queue
        public async Task AddActionAsync(KeypadAction action)
        {
            await _actionQueue.Writer.WriteAsync(action);
        }

        // Method to start the consumer
        public void Start()
        {
            if (_isRunning) return;
            _isRunning = true;
            Consume();
        }

        // Method to stop the consumer
        public void Stop()
        {
            _actionQueue.Writer.Complete();
            _isRunning = false;
        }

        public void Consume()
        {
            Task task = Task.Run(async () =>
            {
                // WaitToReadAsync returns false once the writer is completed and the channel is
                // empty, which ends the loop.
                while (await _actionQueue.Reader.WaitToReadAsync())
                {
                    var action = await _actionQueue.Reader.ReadAsync();
                    // Each action gets its own task. That task waits up to 2000 ms for the gate,
                    // clears it whether the wait was signaled or timed out, and hands it to the
                    // action. The gate is set again by the action's SetEvent, or by the catch
                    // below when SetKeypad or Ex throws.
                    Task.Run(() => 
                    {
                        autoEvent.WaitOne(2000);
                        autoEvent.Reset();
                        action.SetResetEvent(autoEvent);
                        // Process the action here
                        try
                        {
                            action.SetKeypad();
                            action.Ex();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            autoEvent.Set();
                        }
                    });
                }
            });
            return;
        }
    }
}
