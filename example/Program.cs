using System;
using System.Text;
using Protocol;

// One sample flow reply a dialect: MKS sends number text, Modbus a float most significant byte
// first, QiXing UFRAC16 percent low byte first.
var dialects = new (IProtocol protocol, byte[] reply)[]
{
	(new Protocol_MKS(), Encoding.ASCII.GetBytes("12.5")),
	(new Protocol_Modbus(), new byte[] { 0x41, 0x48, 0x00, 0x00 }),
	(new Protocol_QiXing(), new byte[] { 0x00, 0x60 }),
};
foreach (var (protocol, reply) in dialects)
{
	var read = protocol.get_command_buffer(1, OpType.READ, AH200_Command.瞬时流量, new byte[0]);
	var write = protocol.get_command_buffer(1, OpType.WRITE, AH200_Command.数字设定值指令, protocol.GetSettingFlow(50, 0));
	Console.WriteLine(protocol.ProtocolName);
	Console.WriteLine("  read flow, address 1: " + Show(protocol, read));
	Console.WriteLine("  set 50, address 1:    " + Show(protocol, write));
	Console.WriteLine("  flow of reply " + Convert.ToHexString(reply) + ": " + protocol.ConvertFlowValue(reply));
}

static string Show(IProtocol protocol, byte[] frame)
{
	var hex = BitConverter.ToString(frame).Replace('-', ' ');
	return protocol is Protocol_MKS ? hex + "  (" + Encoding.ASCII.GetString(frame) + ")" : hex;
}
