/*
 * Exception type for failed SDK operations, carrying the numeric result, a trimmed description and
 * an optional request result object. The ValidateResult overloads convert a ResultCode to Int32
 * and fill a missing description or request result with String.Empty and null. All of them end in
 * the three-argument Int32 form, which throws only when the result is negative.
 */
using System;
using System.Security.Permissions;

using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK {
	#region --- class InteractiveSdkException ---

	/// <summary>
	/// The <c><B>InteractiveSdkException</B></c> exception is thrown when an SDK operation has failed.
	/// </summary>
	public class InteractiveSdkException : ApplicationException {

		#region --- construction / destruction ---

		public InteractiveSdkException(Int32 numResult, String strDescription, IRequestResult clsRequestResult) : 
			base(String.Format(Messages.ExceptionTextMessage, numResult))
		{
			this.m_numResult = numResult;
			// A null description becomes an empty string, so SdkDescription never returns null;
			// surrounding whitespace is removed.
			this.m_strDescription = (null != strDescription)? strDescription.Trim(): string.Empty;
			this.m_clsRequestResult = clsRequestResult;
		}

		#endregion

		#region --- data members ---

		private Int32 m_numResult;
		private String m_strDescription;
		private IRequestResult m_clsRequestResult;

		#endregion

		#region --- properties ---

		public Int32 SdkResult { get { return this.m_numResult; } }
		public String SdkDescription { get { return this.m_strDescription; } }
		public IRequestResult SdkRequestResult { get { return this.m_clsRequestResult; } }

		#endregion

		#region --- helper methods ---

		public static void ValidateResult(ResultCode numResult)
		{
			InteractiveSdkException.ValidateResult((Int32)numResult, String.Empty, null);
		}

		public static void ValidateResult(ResultCode numResult, String strDescription)
		{
			InteractiveSdkException.ValidateResult((Int32)numResult, strDescription, null);
		}

		public static void ValidateResult(ResultCode numResult, String strDescription, IRequestResult clsRequestResult)
		{
			InteractiveSdkException.ValidateResult((Int32)numResult, strDescription, clsRequestResult);
		}

		public static void ValidateResult(Int32 numResult)
		{
			InteractiveSdkException.ValidateResult(numResult, String.Empty, null);
		}

		public static void ValidateResult(Int32 numResult, String strDescription)
		{
			InteractiveSdkException.ValidateResult(numResult, strDescription, null);
		}

		public static void ValidateResult(Int32 numResult, String strDescription, IRequestResult clsRequestResult)
		{
			// Masking with Int32.MinValue tests the sign bit: 0 or any positive value passes,
			// while -2147483647 (0x80000001) throws with the message "Result Code: 0x80000001"
			// built from Messages.ExceptionTextMessage.
			if (0 != (numResult & Int32.MinValue))
			{
				throw new InteractiveSdkException(numResult, strDescription, clsRequestResult);
			}
		}

		#endregion
	}

	#endregion
}
