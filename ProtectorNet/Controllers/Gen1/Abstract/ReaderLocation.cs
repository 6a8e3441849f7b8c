namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Zero-based byte index of a reader port. The summaries give the one-based port number printed
    /// on the panel, so Reader_0 is Port 1. Reader_None is 8, just past the last port, not 0.
    /// </summary>
    public enum ReaderLocation : byte
    {
        /// <summary>
        /// <para lang="en">Port 1</para>
        /// </summary>
        Reader_0			 = 0x00,
        /// <summary>
        /// <para lang="en">Port 2</para>
        /// </summary> 
        Reader_1			 = 0x01,
        /// <summary>
        /// <para lang="en">Port 3</para>
        /// </summary>
        Reader_2			 = 0x02,
        /// <summary>
        /// <para lang="en">Port 4</para>
        /// </summary>
        Reader_3			 = 0x03,
        /// <summary>
        /// <para lang="en">Port 5</para>
        /// </summary>
        Reader_4			 = 0x04,
        /// <summary>
        /// <para lang="en">Port 6</para>
        /// </summary>
        Reader_5			 = 0x05,
        /// <summary>
        /// <para lang="en">Port 7</para>
        /// </summary>
        Reader_6			 = 0x06,
        /// <summary>
        /// <para lang="en">Port 8</para>
        /// </summary>
        Reader_7			 = 0x07,
        /// <summary>
        /// <para lang="en">None</para>
        /// </summary>
        Reader_None			 = 0x08,
    };
}
