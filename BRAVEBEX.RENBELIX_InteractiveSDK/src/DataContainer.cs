using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.ComponentModel;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
    /// <summary>
    /// Provides the basic infrastructure of the access code data container
    /// </summary>
    internal class AccessCodeContainerBase : AccessCodeNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // m_flgContainerType starts at 0, which is DataContainer.Unknown, and stays there
                // until a derived class assigns its own kind.
                return m_flgContainerType;
            }
            
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
    /// <summary>
    /// Provides the basic infrastructure of the system manager data container
    /// </summary>
    internal class SystemManagerContainerBase : SystemManagerNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // Returns DataContainer.Unknown (0) until a derived class sets m_flgContainerType.
                // The property is virtual, so it may also be overridden.
                return m_flgContainerType;
            }
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
    /// <summary>
    /// Provides the basic infrastructure of the programming data container
    /// </summary>
    internal class ProgrammingDataContainerBase : ProgrammingDataContainerNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // The field defaults to 0, so a programming container that never sets its kind
                // reports Unknown.
                return m_flgContainerType;
            }
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
    /// <summary>
    /// Provides the basic infrastructure of the key pressed data container
    /// </summary>
    internal class KeyPressedDataContainerBase : KeyPressedDataContainerNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // Reports Unknown (0) unless a derived class assigns m_flgContainerType, for
                // example KeyPressedInformation, which is 5.
                return m_flgContainerType;
            }
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
    /// <summary>
    /// Provides the basic infrastructure of the LCD update data container
    /// </summary>
    internal class LCDUpdateDataContainerBase : LCDUpdateDataContainerNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // A derived class that forgets to set m_flgContainerType reports Unknown here
                // instead of LCDUpdateInformation (6).
                return m_flgContainerType;
            }
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
    /// <summary>
    /// Provides the basic infrastructure of the LCD cursor data container
    /// </summary>
    internal class LCDCursorDataContainerBase : LCDCursorDataContainerNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // Default is 0, which is Unknown. LCDCursorInformation is 7 in declaration order.
                return m_flgContainerType;
            }
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
    /// <summary>
    /// Provides the basic infrastructure of the LED status data container
    /// </summary>
    internal class LEDStatusDataContainerBase : LEDStatusDataContainerNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // Stays Unknown (0) until set. LEDStatusInformation would be 8.
                return m_flgContainerType;
            }
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
    /// <summary>
    /// Provides the basic infrastructure of the buzzer data container
    /// </summary>
    internal class BuzzerDataContainerBase : BuzzerDataContainerNativeBase, IComponent
    {
        /// <summary>
        /// Kind of interactive data container
        /// </summary>
        public virtual DataContainer ContainerType
        {
            get
            {
                // Stays Unknown (0) until set. BuzzerInformation would be 9.
                return m_flgContainerType;
            }
        }
        /// <summary>
        /// Container type
        /// </summary>
        protected DataContainer m_flgContainerType = 0;
    }
}
