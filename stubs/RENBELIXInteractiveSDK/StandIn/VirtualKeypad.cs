// Stands in for the vendor SDK's virtual keypad and the keypad's notification containers (094 Security/VirtualKeypad.cs
// and their native half): a keypad the panel hosts for the bridge, bound to a partition; its key presses go to the
// panel, and the panel's display lines and programming sessions come back as general notifications.
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal class VirtualKeypad : ComponentBase, IVirtualKeypad
	{
		private readonly Channel m_clsChannel;

		public VirtualKeypad(Channel clsChannel, uint numSystemIndex, VirtualKeypadType flgType)
		{
			m_clsChannel = clsChannel;
			SystemIndex = numSystemIndex;
			Type = flgType;
		}

		public uint SystemIndex { get; }
		public uint Partition { get; private set; }
		public VirtualKeypadMode Mode { get; private set; } = VirtualKeypadMode.Disabled;
		public VirtualKeypadType Type { get; }
		public uint Width => 16;
		public uint Height => 2;

		/// <summary>The panel binds the keypad to the partition; the keypad keeps it only when the panel took it.</summary>
		public IRequestResult Configure(uint numPartition, VirtualKeypadMode flgMode)
		{
			IRequestResult clsResult = m_clsChannel.Request("KEYPAD", numPartition, SystemIndex, (int)flgMode);
			if (clsResult.ReadWriteResultCode == RequestResultCode.Common_Success)
				(Partition, Mode) = (numPartition, flgMode);
			return clsResult;
		}

		public IRequestResult KeyPress(VirtualKeypadKey flgKey) => m_clsChannel.Request("KEY", Partition, SystemIndex, (int)flgKey);
	}

	/// <summary>A line of a keypad's display: LCD|partition|keypad|line|text.</summary>
	internal class LCDUpdate : ComponentBase, ILCDUpdateDataContainer
	{
		public LCDUpdate(string[] tblFields)
		{
			Partition = uint.Parse(tblFields[1]);
			SystemIndex = uint.Parse(tblFields[2]);
			VerticalPosition = uint.Parse(tblFields[3]);
			TextString = tblFields[4];
		}

		public DataContainer ContainerType => DataContainer.LCDUpdateInformation;
		public uint SystemIndex { get; }
		public uint Partition { get; }
		public TextAttribute[] Attributes => Enumerable.Repeat(TextAttribute.Normal, TextString.Length).ToArray();
		public uint HorizontalPosition => 0;
		public uint VerticalPosition { get; }
		public string TextString { get; }
	}

	/// <summary>A programming session at the panel's keypad: PROG|mode|state, the SDK enums' numbers.</summary>
	internal class ProgrammingInformation : ComponentBase, IProgrammingDataContainer
	{
		public ProgrammingInformation(string[] tblFields)
		{
			Mode = (ProgrammingMode)int.Parse(tblFields[1]);
			State = (ProgrammingState)int.Parse(tblFields[2]);
		}

		public DataContainer ContainerType => DataContainer.ProgrammingInformation;
		public ProgrammingMode Mode { get; }
		public ProgrammingState State { get; }
		public ProgrammingSource Source => ProgrammingSource.Local_Site;
	}
}
