/*
 * Holds one command-table entry: its text key and the raw command bytes a protocol writes into
 * frames; the protocol classes here build it with the first constructor.
 */
namespace Protocol
{
	public class ProtocolStruct
	{
		public OpType OpType;
		public int Address;
		public AH200_Command CommandEnum;

		public string Contex = string.Empty;
		public byte[] Command = new byte[] { };
		public byte[] Data = new byte[] { };

		public ProtocolStruct(string contex, byte[] command)
		{
			Contex = contex;
			Command = command;
		}
		public ProtocolStruct(AH200_Command command, OpType opType)
		{
			CommandEnum = command;
			this.OpType = opType;
		}
	}
}
