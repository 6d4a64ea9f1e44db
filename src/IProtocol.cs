/*
 * Declares what each protocol class here provides: a name, a request-frame builder taking address,
 * op and command, and conversions between raw bytes and values.
 */
namespace Protocol
{
	public interface IProtocol
	{
		string ProtocolName { get; }
		byte[] get_command_buffer(int addr,OpType opType, AH200_Command command, byte[] data);
		string ConvertASCII(byte[] buffer);
		float ConvertFlowValue(byte[] buffer);
		float ByteToUFRAC16(byte[] buffer);
		byte[] UFRAC16ToByte(float value);
		float ByteToFIXED16(byte[] buffer);
		byte[] FIXED16ToByte(float value);
		float ConvertFLOAT32(byte[] buffer);

		byte[] GetSettingFlow(decimal value, int unit);
	}
}
