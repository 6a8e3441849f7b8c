/*
 * Keeps one process-wide stack of cleanup handlers and runs them when the application domain
 * unloads or the process exits. The static constructor creates the lock and the single instance,
 * whose private constructor hooks both events. AddHandler pushes handlers under the lock, and the
 * unload callback walks the stack under the same lock, so registering and running handlers never
 * interleave.
 */
using System;
using System.Collections;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace b
{
    /// <summary>
    /// Utility class used to subscribe to the application domain's AppDomain.DomainUnload and AppDomain.ProcessExit events
    /// and to run the registered cleanup handlers when either is raised
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        internal static ModuleUninitializer _ModuleUninitializer;
        private static Object @lock;

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance, so it exists before any AddHandler call can
            // use it.
            @lock = new Object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            lock (ModuleUninitializer.@lock)
            {
                // Prepares the handler ahead of time so it can run during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
        }

        /*
         * Don't want anyone else to be able to make one of these.
         */
        [SecuritySafeCritical]
        private
        ModuleUninitializer()
        {
            EventHandler OnModuleUnload = new EventHandler(SingletonDomainUnload);

            AppDomain.CurrentDomain.DomainUnload += OnModuleUnload;
            AppDomain.CurrentDomain.ProcessExit += OnModuleUnload;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private
        void
        SingletonDomainUnload(
            Object source,
            EventArgs arguments
        )
        {
            lock (ModuleUninitializer.@lock)
            {
                IEnumerator objects = GetEnumerator();
                try
                {
                    // Stack enumeration yields the newest handler first, so cleanup runs in
                    // reverse order of registration: handlers added A then B run B then A.
                    while (objects.MoveNext())
                    {
                        EventHandler handler = (EventHandler)objects.Current;
                        handler(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable = objects as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }
    }
}
