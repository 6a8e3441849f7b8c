/*
 * Defines the string keys and values used to build queries. These are the base keys for category
 * and selector, the ITV2 category, selectors for account, device and channel information, and ITV2
 * parameter names grouped into channel and device sets. The private constructor keeps the class
 * from being instantiated elsewhere, so the strings are reached only as static members.
 */
namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	public class Parameters
	{
		#region --- construction / destruction ---

		private Parameters()
		{
		}

		#endregion

		#region --- query base strings ---

		public static string Query_Category = "Category";
		public static string Query_Selector = "Selector";

		#endregion

		#region --- query categories ---

		public static string Query_Category_ITV2 = "ITV2";

		#endregion

		#region --- query selectors for AccessCredential ---

		public static string Query_Selector_Account_Info = "AccountInfo";

		#endregion

		#region --- query selectors for DeviceInfo ---

		public static string Query_Selector_Device_Info = "DeviceInfo";

		#endregion

		#region --- query selectors for Channel ---

		public static string Query_Selector_Channel_Function = "ChannelFunction";

		#endregion

		#region --- channel query selector parameters ---

		/// <summary>
		/// Every parameter name in this group and in the device group starts with "ITV2_", matching
		/// Query_Category_ITV2, while the base keys, the category and the selectors carry no
		/// prefix.
		/// </summary>
		public static string ITV2_Param_Connection = "ITV2_Connection";
		public static string ITV2_Param_Identifier = "ITV2_Identifier";
		public static string ITV2_Param_Integration_ID = "ITV2_IntegrationID";
		public static string ITV2_Param_AccessCode = "ITV2_AccessCode";
		public static string ITV2_Param_KeyChangeTime = "ITV2_KeyChangeTime";
		public static string ITV2_Param_StrictProtocol = "ITV2_StrictProtocol";
		public static string ITV2_Param_Channel_Function = "ITV2_ChannelFunction";
		/// <summary>
		/// The four ITV2_Param_Function_ values name channel functions: no function, polling only,
		/// notifications only, and polling with notifications.
		/// </summary>
		public static string ITV2_Param_Function_No_Function = "ITV2_No_Function";
		public static string ITV2_Param_Function_Polling_Only = "ITV2_Polling_Only";
		public static string ITV2_Param_Function_Notifications = "ITV2_Notifications";
		public static string ITV2_Param_Function_Poll_And_Notify = "ITV2_Poll_Notify";

		#endregion

		#region --- device query selector parameters ---

		public static string ITV2_Param_Device_Type = "ITV2_DeviceType";
		public static string ITV2_Param_Device_ID = "ITV2_DeviceID";
		public static string ITV2_Param_Software_Version = "ITV2_SoftwareVersion";
		public static string ITV2_Param_Protocol_Version = "ITV2_ProtocolVersion";
		public static string ITV2_Param_TX_Buffer_Size = "ITV2_TxBufferSize";
		public static string ITV2_Param_RX_Buffer_Size = "ITV2_RxBufferSize";
		public static string ITV2_Param_Future_Use = "ITV2_FutureUse";
		public static string ITV2_Param_Encryption_Type = "ITV2_EncryptionType";

		#endregion
	}
}
