// BRAVEBEX.RENBELIX_InteractiveSDK C# Wrapper Interface 
//
// Notes: This is the master C# interface that describes the ITv2 support.
//

namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	//
	//	Common
	//
	public enum ResultCode
	{
		//	Success codes
		//	=============
		Ok							=		((int)0),
		/// <summary>
		/// Success codes stay non-negative, from 0 to 3, so a caller can treat any value below zero
		/// as an error.
		/// </summary>
		Ok_True						=		((int)1),
		Ok_False					=		((int)2),
		Ok_Null						=		((int)3),
	
		//	Successfully processed, but an error
		//	====================================
		Err_Failure					=		unchecked((int)0x80000000), 
		/// <summary>
		/// Each error adds a small offset to 0x80000000, whose top bit makes the int negative.
		/// Err_Failure is int.MinValue, -2147483648, and Err_Timeout is -2147483647. unchecked is
		/// needed because 0x80000000 on its own is a uint too large for int.
		/// </summary>
		Err_Timeout					=		unchecked((int)(0x80000000 + 1)),
		Err_Not_Implemented			=		unchecked((int)(0x80000000 + 2)),
		Err_Memory_Alloc			=		unchecked((int)(0x80000000 + 3)),
		Err_Small_Buffer			=		unchecked((int)(0x80000000 + 4)),
		Err_Bad_Arguments			=		unchecked((int)(0x80000000 + 5)),
		Err_Not_Available			=		unchecked((int)(0x80000000 + 6)),
		Err_Unknown_Value			=		unchecked((int)(0x80000000 + 7)),
		Err_Invalid_Value			=		unchecked((int)(0x80000000 + 8)),
		Err_Index_Out_Of_Range		=		unchecked((int)(0x80000000 + 9)),
		Err_Missing_Data			=		unchecked((int)(0x80000000 + 10)),
		Err_Missing_License			=		unchecked((int)(0x80000000 + 11)),
		Err_Missing_Session			=		unchecked((int)(0x80000000 + 12)),
	
		/// <summary>
		/// Target errors start 0x10000 (65536) above the generic base, so Err_Target_Failure is
		/// -2147418112 and Err_Target_Timeout is -2147418111.
		/// </summary>
		Err_Target_Failure			=		unchecked((int)0x80010000), 
		Err_Target_Timeout			=		unchecked((int)(0x80010000 + 1)),
	}
}
