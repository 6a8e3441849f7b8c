/*
 * Holds commands for one ordered run. Each added command is keyed by its insertion position in a
 * SortedList, so enumeration follows add order, and the group subscribes to each command's
 * success, failure and completion events. Commands can be added only before MarkExecutionStarted,
 * and MarkExecutionCompleted requires that start first. The lock guards the list and the two
 * flags.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class CommandGroup : ICommandGroup<IGen1Command>, IDisposable
    {
        private readonly object commandsLockObj = new object();

        public string GroupIdentifier { get; private set; }
        public uint PanelId { get; private set; }
        public SortedList<int, IGen1Command> Commands { get; }
        /// <summary>
        /// Set once by the constructor; true by default.
        /// </summary>
        public bool RequireSuccessToContinue { get; }

        public bool ExecutionStarted { get; private set; }
        public bool ExecutionCompleted { get; private set; }

        public event EventHandler<CommandSuccessfulEventArgs>? CommandSuccessful;
        public event EventHandler<CommandCompleteEventArgs>? CommandComplete;
        public event EventHandler<CommandFailedEventArgs2>? CommandFailed;
        public event EventHandler<CommmandGroupCompletedEventArgs>? Completed;


        /// <summary>
        /// The given commands are added in order and receive keys 0, 1, 2 and so on.
        /// </summary>
        public CommandGroup(bool requiresSuccess = true, params IGen1Command[] commands)
        {
            Commands = new SortedList<int, IGen1Command>();
            RequireSuccessToContinue = requiresSuccess;
            foreach (var c in commands)
                AddCommand(c);
        }

        /// <summary>
        /// The command must not be null, because its events are subscribed to before it is stored.
        /// </summary>
        public void AddCommand(IGen1Command command)
        {
            // A completed group has also started, so once execution begins, either check rejects
            // the add.
            if (ExecutionCompleted)
                throw new InvalidOperationException("Commands Cannot be added until after execution has completed");

            if (ExecutionStarted)
                throw new InvalidOperationException("Commands Cannot be added after execution has started");

            lock (commandsLockObj)
            {
                // While no entries are removed, Count is always the next unused key. For example,
                // with three commands held, the new one gets key 3.
                var order = Commands.Count;
                command.CommandComplete += Command_CommandComplete;
                command.CommandFailed += Command_CommandFailed;
                command.CommandSuccessful += Command_CommandSuccessful;
                Commands.Add(order, command!);
            }
        }

        private void Command_CommandSuccessful(object sender, CommandSuccessfulEventArgs e)
        {
        }

        private void Command_CommandFailed(object sender, CommandFailedEventArgs2 e)
        {
        }

        private void Command_CommandComplete(object sender, CommandCompleteEventArgs e)
        {
        }

        /// <summary>
        /// A second call throws, so execution can begin only once.
        /// </summary>
        public void MarkExecutionStarted()
        {
            lock (commandsLockObj)
            {
                if (ExecutionStarted)
                    throw new InvalidOperationException("Execution Already Started");

                ExecutionStarted = true;
            }
        }

        /// <summary>
        /// Throws unless execution has started. Repeated calls after the start leave the flag set.
        /// </summary>
        public void MarkExecutionCompleted()
        {
            lock (commandsLockObj)
            {
                if (!ExecutionStarted)
                    throw new InvalidOperationException("Execution Completed Before Started");

                ExecutionCompleted = true;
            }
        }

        public void Dispose()
        {
            this.RemoveHandlerFromEvent(this.CommandComplete);
            this.RemoveHandlerFromEvent(this.CommandFailed);
            this.RemoveHandlerFromEvent(this.CommandSuccessful);
            this.RemoveHandlerFromEvent(this.Completed);
            this.CommandComplete = null;
            this.CommandFailed = null;
            this.CommandSuccessful = null;
            this.Completed = null;
        }

        private void RemoveHandlerFromEvent<T>(EventHandler<T> eventObj) where T : System.EventArgs
        {
            if (eventObj != null)
            {
                foreach (var d in eventObj.GetInvocationList())
                {
                    eventObj -= (EventHandler<T>)d;
                }
            }
        }
    }
}
