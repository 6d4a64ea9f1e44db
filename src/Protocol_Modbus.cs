/*
 * Builds binary Modbus RTU requests and decodes float replies. get_command_buffer writes the slave
 * address, function code 0x03 for READ or 0x10 for WRITE, the table's four command bytes, and for
 * writes a byte count and the data, then the CRC from CRCCalc. Set points and flow readings travel
 * as four-byte floats in the reverse of BitConverter's byte order, which GetSettingFlow and
 * ConvertFlowValue each apply.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Protocol
{
	/// <summary>
	/// Modbus 版 通讯协议
	/// </summary>
	public class Protocol_Modbus : IProtocol
	{
		public string ProtocolName => "Modbus";
		/// <summary>
		/// Keys must equal AH200_Command member names; the baud-rate command has no entry here, so
		/// get_command_buffer returns null for it.
		/// </summary>
		IDictionary<string, ProtocolStruct> commandTable { get; set; } = new Dictionary<string, ProtocolStruct>();

		public Protocol_Modbus()
		{
			commandTable.Add("数字设定值指令", new ProtocolStruct("数字设定值指令", new byte[] { 0x00, 0x02, 0x00, 0x02 }));
			commandTable.Add("当前设定值读命令", new ProtocolStruct("当前设定值读命令", new byte[] { 0x00, 0x02, 0x00, 0x02 }));
			commandTable.Add("瞬时流量", new ProtocolStruct("瞬时流量", new byte[] { 0x00, 0x00, 0x00, 0x02 }));
			commandTable.Add("RS485Mac地址指令", new ProtocolStruct("RS485Mac地址指令", new byte[] { 0x00, 0x08, 0x00, 0x01 }));

		}
		public float ByteToFIXED16(byte[] buffer)
		{
			throw new NotSupportedException();
		}

		public float ByteToUFRAC16(byte[] buffer)
		{
			throw new NotSupportedException();
		}

		public string ConvertASCII(byte[] buffer)
		{
			throw new NotSupportedException();
		}

		public float ConvertFLOAT32(byte[] buffer)
		{
			throw new NotSupportedException();
		}

		public float ConvertFlowValue(byte[] buffer)
		{
			float f = 0;
			try
			{
				byte[] temp = new byte[4];
				for (int i = 0; i < 4; i++)
				{
					// Reverses the first four bytes before BitConverter reads them; a buffer under
					// four bytes throws inside the try, and 0 is returned.
					temp[i] = buffer[3 - i];
				}
				f = BitConverter.ToSingle(temp, 0);
			}
			catch (Exception)
			{

			}
			return f;
		}

		public byte[] FIXED16ToByte(float value)
		{
			throw new NotSupportedException();
		}

		public byte[] GetSettingFlow(decimal value, int unit)
		{
			// Example on a little-endian machine: 2.5 is 0x40200000, so the result is {0x40, 0x20,
			// 0x00, 0x00}.
			var temp = BitConverter.GetBytes((float)value);
			var buffer = new byte[temp.Length];
			for (int i = 0; i < 4; i++)
			{
				buffer[i] = temp[3 - i];
			}
			return buffer;
		}

		public byte[] get_command_buffer(int addr, OpType opType, AH200_Command command, byte[] data)
		{
			//检查是否有 存在的命令
			if (!commandTable.ContainsKey(command.ToString()))
				return null;

			// Scratch space; the finished frame is copied out at its real length.
			var buffer = new byte[1024];
			var length = 0;
			var pstruct = commandTable[command.ToString()];

			if (pstruct == null)
				return null;
			//从站号 Address
			buffer[length++] = (byte)addr;//从站号
										  //功能码 function
			if (opType == OpType.READ)
			{
				buffer[length++] = 0x03;
				for (int i = 0; i < pstruct.Command.Length; i++)
				{
					buffer[length++] = pstruct.Command[i];
				}
			}
			else if (opType == OpType.WRITE)
			{
				buffer[length++] = 0x10;
				//sp
				for (int i = 0; i < pstruct.Command.Length; i++)
				{
					buffer[length++] = pstruct.Command[i];
				}
				//data
				buffer[length++] = (byte)data.Length;
				for (int i = 0; i < data.Length; i++)
				{
					buffer[length++] = data[i];
				}
			}
			//CRC
			var crc = CRCCalc(buffer, length);
			buffer[length++] = crc[0];
			buffer[length++] = crc[1];

			var temp = new byte[length];
			Array.Copy(buffer, temp, length);
			return temp;

		}


		/// <summary>
		/// Modbus CRC-16: start at 0xFFFF, XOR each byte into the low bits, then shift right eight
		/// times, XORing in 0xA001 whenever the bit shifted out was 1.
		/// </summary>
		private byte[] CRCCalc(byte[] data, int length)
		{
			int Reg_CRC = 0xFFFF;
			for (int count = 0; count < length; count++)
			{
				Reg_CRC = Reg_CRC ^ data[count];
				for (int i = 0; i < 8; i++)
				{
					int lowBit = Reg_CRC & 1;

					Reg_CRC >>= 1;
					Reg_CRC &= 0x7fff;
					if (lowBit == 1)
					{
						Reg_CRC ^= 0xA001;
					}
					Reg_CRC &= 0xffff;
				}
			}
			var result = new byte[2];
			result[1] = (byte)((Reg_CRC >> 8) & 0xFF);
			result[0] = (byte)(Reg_CRC & 0xFF);

			return result;
		}


		public byte[] UFRAC16ToByte(float value)
		{
			throw new NotSupportedException();
		}
	}
}
