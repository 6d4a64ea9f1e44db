/*
 * Tests three flow-controller protocol dialects through the shared IProtocol interface. Each test
 * builds a read or write frame with get_command_buffer, or decodes a reply, and compares the
 * result with exact hex or ASCII. Write frames take their data from GetSettingFlow, so framing and
 * setpoint encoding are checked together.
 */
using System;
using System.Text;
using Protocol;
using Xunit;

namespace Protocol.Tests
{
	public class ProtocolTests
	{
		/// <summary>
		/// Attribute arguments cannot be instances, so each theory passes a Type and this creates
		/// it, which needs a public parameterless constructor.
		/// </summary>
		static IProtocol Create(Type dialect)
		{
			return (IProtocol)Activator.CreateInstance(dialect);
		}

		// MKS: "@@@001FX?;FF" as ASCII. Modbus: address, 0x03, start 0x0000, count 2, CRC low byte
		// first. QiXing: address, 0x02, 0x80, length 3, class/instance/attribute, pad, sum 0x1A8.
		[Theory]
		[InlineData(typeof(Protocol_MKS), "40404030303146583F3B4646")]
		[InlineData(typeof(Protocol_Modbus), "010300000002C40B")]
		[InlineData(typeof(Protocol_QiXing), "0102800368 01B900A8")]
		public void ReadFlowFrameFollowsTheDialectsLayout(Type dialect, string expected)
		{
			var frame = Create(dialect).get_command_buffer(1, OpType.READ, AH200_Command.瞬时流量, new byte[0]);

			// Spaces in the expected text only group the fields, and ToHexString emits uppercase
			// hex with no separators, so they are stripped before comparing.
			Assert.Equal(expected.Replace(" ", ""), Convert.ToHexString(frame));
		}

		/// <summary>
		/// The address is zero-padded to three digits (12 gives "012"). Two data bytes are read low
		/// byte first (10 27 gives 10000), one byte is padded to four digits ("0007"), and three
		/// bytes give no digits at all.
		/// </summary>
		[Theory]
		[InlineData(12, OpType.READ, AH200_Command.瞬时流量, new byte[0], "@@@012FX?;FF")]
		[InlineData(254, OpType.WRITE, AH200_Command.数字设定值指令, new byte[] { 0x10, 0x27 }, "@@@254SX!10000;FF")]
		[InlineData(1, OpType.WRITE, AH200_Command.数字设定值指令, new byte[] { 7 }, "@@@001SX!0007;FF")]
		[InlineData(1, OpType.WRITE, AH200_Command.数字设定值指令, new byte[] { 1, 2, 3 }, "@@@001SX!;FF")]
		public void MksFramePadsTheAddressAndWritesDataAsDecimal(int addr, OpType opType, AH200_Command command, byte[] data, string expected)
		{
			var frame = new Protocol_MKS().get_command_buffer(addr, opType, command, data);

			Assert.Equal(expected, Encoding.ASCII.GetString(frame));
		}

		// MKS: "@@@001SX!0050;FF". Modbus: 0x10, start 2, count 2, 4 bytes of 50f (0x42480000), CRC.
		// QiXing: 0x81, length 5, 69 01 A4, 32768 (0x8000) low byte first, pad, sum 0x217.
		[Theory]
		[InlineData(typeof(Protocol_MKS), "404040303031535821 30303530 3B4646")]
		[InlineData(typeof(Protocol_Modbus), "0110000200020442480000E618")]
		[InlineData(typeof(Protocol_QiXing), "0102810569 01A4 0080 00 17")]
		public void SettingFlowGoesIntoTheWriteFrame(Type dialect, string expected)
		{
			var protocol = Create(dialect);

			// For QiXing, 50 percent becomes 16384 + 0.5 × 32768 = 32768, which is the value that
			// appears in the frame.
			var frame = protocol.get_command_buffer(1, OpType.WRITE, AH200_Command.数字设定值指令, protocol.GetSettingFlow(50, 0));

			Assert.Equal(expected.Replace(" ", ""), Convert.ToHexString(frame));
		}

		[Theory]
		[InlineData(typeof(Protocol_MKS))]
		[InlineData(typeof(Protocol_Modbus))]
		[InlineData(typeof(Protocol_QiXing))]
		public void CommandMissingFromTheTableGivesNull(Type dialect)
		{
			// The same command gives null in all three dialects.
			Assert.Null(Create(dialect).get_command_buffer(1, OpType.READ, AH200_Command.控制模式指令, new byte[0]));
		}

		/// <summary>
		/// Replies that cannot be parsed give 0 rather than an exception: non-numeric MKS text, a
		/// Modbus reply shorter than four bytes, and QiXing FFFF.
		/// </summary>
		[Theory]
		[InlineData(typeof(Protocol_MKS), "31322E35", 12.5f)]
		[InlineData(typeof(Protocol_MKS), "616263", 0f)]
		[InlineData(typeof(Protocol_Modbus), "41480000", 12.5f)]
		[InlineData(typeof(Protocol_Modbus), "414800", 0f)]
		[InlineData(typeof(Protocol_QiXing), "0060", 25f)]
		[InlineData(typeof(Protocol_QiXing), "FFFF", 0f)]
		public void FlowValueIsDecodedFromTheReply(Type dialect, string reply, float expected)
		{
			Assert.Equal(expected, Create(dialect).ConvertFlowValue(Convert.FromHexString(reply)));
		}

		[Theory]
		[InlineData(typeof(Protocol_MKS))]
		[InlineData(typeof(Protocol_QiXing))]
		public void ConversionsSharedByMksAndQiXing(Type dialect)
		{
			var protocol = Create(dialect);

			// UFRAC16: 16384 is 0 percent, 32768 counts are 100 percent, low byte first.
			Assert.Equal(25f, protocol.ByteToUFRAC16(new byte[] { 0x00, 0x60 }));
			// Trace for 25: 16384 + 0.25 × 32768 = 24576 = 0x6000, which is written as 00 60.
			Assert.Equal(new byte[] { 0x00, 0x60 }, protocol.UFRAC16ToByte(25));
			Assert.Equal("FX", protocol.ConvertASCII(new byte[] { (byte)'F', (byte)'X' }));
			Assert.Equal("", protocol.ConvertASCII(new byte[0]));
			// Unlike the Modbus reply, these bytes are read least significant first.
			Assert.Equal(12.5f, protocol.ConvertFLOAT32(new byte[] { 0x00, 0x00, 0x48, 0x41 }));
			// FIXED16 decodes the same four bytes to the same value as FLOAT32.
			Assert.Equal(12.5f, protocol.ByteToFIXED16(new byte[] { 0x00, 0x00, 0x48, 0x41 }));
		}

		[Fact]
		public void ModbusOtherConversionsAreNotSupported()
		{
			var protocol = new Protocol_Modbus();

			// All six conversions outside framing and flow decoding throw for Modbus.
			Assert.Throws<NotSupportedException>(() => protocol.ConvertASCII(new byte[0]));
			Assert.Throws<NotSupportedException>(() => protocol.ByteToUFRAC16(new byte[2]));
			Assert.Throws<NotSupportedException>(() => protocol.UFRAC16ToByte(25));
			Assert.Throws<NotSupportedException>(() => protocol.ConvertFLOAT32(new byte[4]));
			Assert.Throws<NotSupportedException>(() => protocol.ByteToFIXED16(new byte[4]));
			Assert.Throws<NotSupportedException>(() => protocol.FIXED16ToByte(1));
		}
	}
}
