/*
 * Runs keypad actions one at a time from a bounded queue. AddActionAsync enqueues, and Consume
 * reads in the background, starting each action on its own task. A static AutoResetEvent, signaled
 * at first, lets only one action hold the keypad until the action's session event or an error
 * signals it again.
 */
using System.Threading.Channels;

namespace App.RENBELIXServer.Keypad
{
    public class KeypadActionExecutor
    {
        private readonly Channel<KeypadAction> _actionQueue;
        private bool _isRunning;
        private static AutoResetEvent autoEvent = new AutoResetEvent(true);
        public KeypadActionExecutor()
        {
            // Capacity is 10, so WriteAsync waits while ten actions are already queued.
            _actionQueue = Channel.CreateBounded<KeypadAction>(10);
        }

        public async Task AddActionAsync(KeypadAction action)
        {
            await _actionQueue.Writer.WriteAsync(action);
        }

        public void Start()
        {
            if(_isRunning) { }
            else { Consume();}
        }

        public void Stop()
        {
            // Completing the writer lets WaitToReadAsync return false once the queued items are
            // drained, which ends the read loop.
            _actionQueue.Writer.Complete();
            _isRunning = false;
        }

        public void Consume()
        {
            Task.Run(
                async () =>
                { 
                    while (await _actionQueue.Reader.WaitToReadAsync())
                    {
                        var action = await _actionQueue.Reader.ReadAsync();
                        Task.Run(() => 
                        { 
                            // Blocks until the previous action has released the handle. Because
                            // the field is static, every executor instance shares this one gate.
                            autoEvent.WaitOne();
                            autoEvent.Reset(); 
                            action.SetResetEvent(autoEvent);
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
        }
    }

    
}
