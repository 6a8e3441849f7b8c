namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using System.ComponentModel;
    /// <summary>
    /// Wi-Fi security types numbered 0 to 5 by position, so reordering changes the stored value.
    /// Each Description holds the display text, including the advice shown for weak options.
    /// </summary>
    public enum WifiSecurityType
    {
        /// <summary>
        /// <para lang="en">(Not Secure Sending Data) No Encryption</para>
        /// </summary>
        [Description("No Encyption (Not Reccomended)")]
        None = 0,
        /// <summary>
        /// <para lang="en">(Sending Data is Hackable) WEP-40 Encryption</para>
        /// </summary>
        [Description("WEP-40 (Not Reccomended)")]
        WEP40,
        /// <summary>
        /// <para lang="en">(Sending Data is Hackable) WEP-104 Encryption</para>
        /// </summary>
        [Description("WEP-104 (Not Reccomended)")]
        WEP104,
        /// <summary>
        /// <para lang="en">(Sending recomended for use) WPA-PSK Encryption n</para>
        /// </summary>
        [Description("WPA")]
        WPA,
        /// <summary>
        /// <para lang="en">(Sending Highly reccomended for use) WPA2-PSK Encryption</para>
        /// </summary>
        [Description("WPA2 Personal")]
        WPA2Personal, 
        /// <summary>
        /// <para lang="en">(Sending recomended for use) WPA-PSK, WPA2-PSK Encryption</para>
        /// </summary>
        [Description("WPA 1/2 Automatic")]
        WPAAuto, 
    }
}
