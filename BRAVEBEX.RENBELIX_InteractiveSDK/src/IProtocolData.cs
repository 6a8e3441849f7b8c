// BRAVEBEX.RENBELIX_InteractiveSDK C# Wrapper Interface 
//
// Interface: IProtocolData
//
// Notes: This is the wrapper interface for protocol data classes.
//
namespace BRAVEBEX.RENBELIX_InteractiveSDK
{
	//
	// Enumerations
	// ============
	public enum ProtocolType
	{
		Unknown					=	0,
		ITV2					=	1,
        // Names of the newer SDK surface that the bridge calls.
        ITv2 = ITV2,
	}

	/// <summary>
	/// Values are grouped by tens: 1 and 2 for packets that exist, 10 to 12 for packets still in
	/// transit, and 20 and up for final outcomes.
	/// </summary>
	public enum PacketState
	{
		Unknown					=	0,
		Created					=	1,
		Received				=	2,
		Rejected				=	10,
		Waiting					=	11,
		Sending					=	12,
		Success					=	20,
		Timeout					=	21,
		Aborted					=	22,
		Failure					=	23,
	}
	//
	// Interfaces
	// ==========

	public interface IProtocolData : IComponent
	{
		ProtocolType			Protocol					{ get; }
		PacketState				DataState					{ get; }

		byte[]					RawData						{ get; set; }

		void					Clear();
	}
}
