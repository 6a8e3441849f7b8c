namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using System.ComponentModel;
    /// <summary>
    /// Sampling modes 0 to 3. Values and Descriptions keep each mode's number.
    /// </summary>
    public enum ReaderSamplingMode
    {
        /// <summary>
	    /// Default sample height
	    /// </summary>
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// reading two line above middle  
        /// </summary>
        [Description("Mode 1")]
        Mode1 = 1,
        /// <summary>
        /// reading two line bellow middle
        /// </summary>
        [Description("Mode 2")]
        Mode2 = 2,
        /// <summary>
        /// not reading the middle line  
        /// </summary>
        [Description("Mode 3")]
        Mode3 = 3,
    }
}
