/*
 * Builds binary request frames ending in a one-byte additive checksum and converts 16-bit
 * fractional values for another device protocol. get_command_buffer writes the header, command and
 * data bytes, and calc_sum then appends the checksum. Set points and flow readings share one
 * scale, low byte first: raw 16384 is 0 and each 327.68 counts is one percent. GetSettingFlow and
 * UFRAC16ToByte encode; ConvertFlowValue and ByteToUFRAC16 decode.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Protocol
{
	/// <summary>
	/// 七星 版 通讯协议
	/// </summary>
	public class Protocol_QiXing : IProtocol
	{
		const byte STX = 0x02;
		const byte END = 0x00;

		public string ProtocolName => "七星";

		/// <summary>
		/// Keys must equal AH200_Command member names, as lookups use command.ToString().
		/// </summary>
		IDictionary<string, ProtocolStruct> commandTable { get; set; } = new Dictionary<string, ProtocolStruct>();

		public Protocol_QiXing()
		{
			commandTable.Add("数字设定值指令", new ProtocolStruct("数字设定值指令", new byte[] { 0x69, 0x01, 0xA4 }));
			commandTable.Add("当前设定值读命令", new ProtocolStruct("当前设定值读命令", new byte[] { 0x69, 0x01, 0xA5 }));
			commandTable.Add("瞬时流量", new ProtocolStruct("瞬时流量", new byte[] { 0x68, 0x01, 0xB9 }));
			commandTable.Add("RS485Mac地址指令", new ProtocolStruct("RS485Mac地址指令", new byte[] { 0x03, 0x01, 0x01 }));
			commandTable.Add("波特率指令", new ProtocolStruct("波特率指令", new byte[] { 0x03, 0x01, 0x02 }));


		}
		public byte[] get_command_buffer(int addr, OpType opType, AH200_Command command, byte[] data)
		{
			//检查是否有 存在的命令
			if (!commandTable.ContainsKey(command.ToString()))
				return null;

			var buffer = new byte[1024];
			var length = 0;
			var protocolStruct = commandTable[command.ToString()];

			if (protocolStruct == null)
				return null;

			// The frame is address, STX (0x02), op code (0x80 or 0x81), payload length, command
			// bytes, data, END (0x00), then the checksum.
			buffer[length++] = (byte)addr;
			buffer[length++] = STX;
			buffer[length++] = (byte)opType;
			// Counts command and data bytes only, e.g. 3 + 2 = 5; header, END and checksum are not
			// counted.
			var cmd_data_length = (byte)(protocolStruct.Command.Length + data.Length);
			buffer[length++] = cmd_data_length;
			for (int i = 0; i < protocolStruct.Command.Length; i++)
			{
				buffer[length++] = protocolStruct.Command[i];
			}
			for (int i = 0; i < data.Length; i++)
			{
				buffer[length++] = data[i];
			}
			buffer[length++] = END;
			// Example: address 1, WRITE, command {0x69, 0x01, 0xA4}, data {0x00, 0x80}: bytes 01
			// 02 81 05 69 01 A4 00 80 00 sum to 535 = 0x217, so 0x17 is appended.
			length = calc_sum(ref buffer, length);


			var temp = new byte[length];
			Array.Copy(buffer, temp, length);
			return temp;

		}
		/// <summary>
		/// Writes the checksum at position length and returns length + 1, the full frame length.
		/// </summary>
		private int calc_sum(ref byte[] buffer, int length)
		{
			ushort sum = 0;
			for (int i = 0; i < length; i++)
			{
				// Sums every byte before the checksum; only the low byte is kept, so wrapping of
				// the ushort does not change it.
				sum += buffer[i];
			}
			buffer[length++] = (byte)(sum & 0xFF);
			return length;

		}
		public string ConvertASCII(byte[] buffer)
		{
			if (buffer != null && buffer.Length > 0)
			{
				return Encoding.ASCII.GetString(buffer);
			}
			else
				return string.Empty;
		}

		public float ConvertFlowValue(byte[] buffer)
		{
			var f = 0f;
			if (buffer.Length > 1)
			{
				ushort u = (ushort)((buffer[1] << 8) | buffer[0]);

				// 0xFFFF is taken as no reading and gives 0 instead of about 150.
				if (u == 0xFFFF)
				{
					return 0;
				}
				f = (u - 16384) / 32768.0f;
			}
			return f * 100;
		}
		/// <summary>
		/// 无符号，二进制，根位对齐，载波16位小数，LSB前导
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public float ByteToUFRAC16(byte[] buffer)
		{
			var f = 0f;
			if (buffer.Length > 1)
			{
                ushort u = (ushort)((buffer[1] << 8) | buffer[0]);
				f = (u - 16384)/32768.0f;
			}
			// Same scaling as ConvertFlowValue but without the 0xFFFF check.
			return f*100;
		}
		public byte[] UFRAC16ToByte(float value)
		{
			ushort intvalue = 0;
			byte[] buffer = new byte[2];
			try
			{
				// Example: 25 gives 8192 + 16384 = 24576 = 0x6000, sent low byte first as {0x00,
				// 0x60}.
				intvalue = (ushort)( (value * 327.68f) +16384.0f);
				buffer[1] = (byte)((intvalue >> 8) & 0xFF);
				buffer[0] = (byte)(intvalue & 0xFF);
				return buffer;
			}
			catch
			{
				return buffer;
			}
		}

		public float ConvertFLOAT32(byte[] buffer)
		{
			try
			{
				return BitConverter.ToSingle(buffer,0);
			}
			catch
			{
				return 0f;
			}
		}

		public float ByteToFIXED16(byte[] buffer)
		{
			try
			{
				return BitConverter.ToSingle(buffer, 0);
			}
			catch
			{
				return 0f;
			}
		}

		public byte[] FIXED16ToByte(float value)
		{
			byte[] buffer = new byte[1];
			try
			{
				
				return buffer;
			}
			catch
			{
				return buffer;
			}
		}

		public byte[] GetSettingFlow(decimal value, int unit)
		{
			ushort intvalue = 0;
			byte[] buffer = new byte[2];
			// 50 gives 16384 + 16384 = 32768, then sent low byte first. Values past 100 can go
			// above ushort range.
			intvalue = (ushort)( value*327.68M +16384);
			//LSB最高位 序号低位
			buffer[1] = (byte)((intvalue >> 8) & 0xFF);
			buffer[0] = (byte)(intvalue & 0xFF);
			return buffer;
		}
	}

}
