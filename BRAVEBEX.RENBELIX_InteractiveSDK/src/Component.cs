using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Holds the native access code interface
    /// </summary>
    internal partial class AccessCodeNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IAccessCode* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // A_0 is true when reached from Dispose(). Both branches call ReleaseInterface, so the
            // native access code interface is released whatever the flag. The flag is marshaled as
            // a one-byte boolean.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            // The release runs first, so GC.SuppressFinalize is not reached if releasing throws.
            Dispose(true);
            // Finalization is suppressed only after the native interface has been released, so no
            // finalizer pass needs to touch the pointer again.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native system manager interface
    /// </summary>
    internal partial class SystemManagerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_ISystemManager* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Either value of A_0 ends in ReleaseInterface, so the system manager interface is
            // released on both the explicit and the non-explicit path.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Comes after Dispose(true) so that a throwing release leaves finalization in place.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native programming data container interface
    /// </summary>
    internal partial class ProgrammingDataContainerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IProgrammingDataContainer* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both branches release the programming data container interface, so the meaning of
            // A_0 does not change what gets freed.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Suppressing finalization only after the release keeps the order Dispose(true) first,
            // then GC.SuppressFinalize.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native key pressed data container interface
    /// </summary>
    internal partial class KeyPressedDataContainerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IKeyPressedDataContainer* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The key pressed container interface is released whether A_0 is true or false.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Runs after the native interface has been released by Dispose(true), so it is skipped
            // if that release throws.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native LCD update data container interface
    /// </summary>
    internal partial class LCDUpdateDataContainerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_ILCDUpdateDataContainer* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Whichever way this is entered, ReleaseInterface runs once for the LCD update
            // container.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Keep this after Dispose(true): if the two are swapped, a failed release would leave
            // no finalization behind it.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native LCD cursor data container interface
    /// </summary>
    internal partial class LCDCursorDataContainerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_ILCDCursorDataContainer* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The LCD cursor container interface is released on both branches, so A_0 only records
            // which path was taken.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Called only once Dispose(true) has returned.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native LED status data container interface
    /// </summary>
    internal partial class LEDStatusDataContainerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_ILEDStatusDataContainer* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both the true and false paths release the LED status container interface.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Follows the release so that finalization is suppressed only for an object whose
            // interface has been freed.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native buzzer data container interface
    /// </summary>
    internal partial class BuzzerDataContainerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IBuzzerDataContainer* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // A_0 does not select different work here; the buzzer container interface is released
            // either way.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Comes after Dispose(true), the same order every native base in this file keeps.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native access code attributes interface
    /// </summary>
    internal partial class AccessCodeAttributesNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IAccessCodeAttributes* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The access code attributes interface is released for both values of A_0.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Suppresses finalization only after the attributes interface has been released.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native access code manager interface
    /// </summary>
    internal partial class AccessCodeManagerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IAccessCodeManager* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both branches release the access code manager interface, so A_0 changes nothing
            // about what is freed.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Order matters: releasing first means a throwing release leaves finalization
            // untouched.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native partition state data interface
    /// </summary>
    internal partial class PartitionStateDataNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IPartitionStateData* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The partition state data interface is released on either path.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Reached only after Dispose(true) completes.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native zone manager interface
    /// </summary>
    internal partial class ZoneManagerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IZoneManager* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // ReleaseInterface runs for the zone manager whatever A_0 holds.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Follows the release, as in the other native bases.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native partition manager interface
    /// </summary>
    internal partial class PartitionManagerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IPartitionManager* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The partition manager interface is released on both branches.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Suppressed only once Dispose(true) has released the native interface.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native specific functions interface
    /// </summary>
    internal partial class SpecificFunctionsNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_ISpecificFunctions* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Whichever branch is taken, the specific functions interface is released.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Keeps the release-then-suppress order shared by all native bases here.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native virtual zone manager interface
    /// </summary>
    internal partial class VirtualZoneManagerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IVirtualZoneManager* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The virtual zone manager interface is released for both values of A_0.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Runs only after the native interface has been released.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native virtual keypad manager interface
    /// </summary>
    internal partial class VirtualKeypadManagerNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IVirtualKeypadManager* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both paths end in ReleaseInterface for the virtual keypad manager.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Comes after Dispose(true), so it is skipped if the release throws.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native virtual keypad interface
    /// </summary>
    internal partial class VirtualKeypadNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IVirtualKeypad* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The virtual keypad interface is released regardless of A_0.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Suppresses finalization after the release, matching the other native bases.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native virtual zone status interface
    /// </summary>
    internal partial class VirtualZoneStatusNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IVirtualZoneStatus* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both branches release the virtual zone status interface.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Reached only once Dispose(true) has returned normally.
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Holds the native zone attributes interface
    /// </summary>
    internal partial class ZoneAttributesNativeBase : IComponent
    {
        /// <summary>
        /// Pointer to native interface
        /// </summary>
        protected unsafe RENBELIX_IZoneAttributes* m_ptrInterface;
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        private void  Cleanup()
        {
            ReleaseInterface();
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void  Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The zone attributes interface is released on either path, so the flag selects no
            // different cleanup.
            if (A_0)
            {
                ReleaseInterface();
            }
            else
            {
                ReleaseInterface();
            }
        }
        /// <summary>
        /// This method disposes the allocated resources
        /// </summary>
        public void  Dispose()
        {
            Dispose(true);
            // Follows the release so that finalization is suppressed only after the native
            // interface is freed.
            GC.SuppressFinalize(this);
        }
    }
}
