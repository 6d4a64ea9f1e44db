/*
 * Builds ASCII text request frames for one device protocol and converts its replies.
 * get_command_buffer finds the command's two-letter code by enum name, then writes "@@@", a
 * three-digit address, the code, "?" for READ or "!" for WRITE, the data as a decimal number, ";"
 * and "FF". The fractional helpers map a 16-bit little-endian raw value to a percentage, with
 * 16384 as 0% and 32768 counts per 100%.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Protocol
{
	/// <summary>
	/// MKS 版 通讯协议
	/// </summary>
	public class Protocol_MKS : IProtocol
	{
		const byte STX = 0x02;
		const byte END = 0x00;
		/// <summary>
		/// Keys must equal AH200_Command member names, since lookups use command.ToString(); both
		/// set-point entries share "SX", and only the op character tells them apart.
		/// </summary>
		IDictionary<string, ProtocolStruct> commandTable { get; set; }

		public string ProtocolName => "MKS";
		public Protocol_MKS()
		{
			commandTable = new Dictionary<string, ProtocolStruct>();

			commandTable.Add("数字设定值指令",new ProtocolStruct("数字设定值指令",new byte[] {(byte)'S', (byte)'X'}) );
			commandTable.Add("当前设定值读命令",new ProtocolStruct("当前设定值读命令",new byte[] { (byte)'S', (byte)'X' }));
			commandTable.Add("瞬时流量",new ProtocolStruct("瞬时流量",new byte[] { (byte)'F', (byte)'X' }));
			commandTable.Add("波特率指令",new ProtocolStruct("波特率指令",new byte[] { (byte)'C', (byte)'C' }));
			commandTable.Add("RS485Mac地址指令",new ProtocolStruct("RS485Mac地址指令",new byte[] { (byte)'C', (byte)'A' }));


		}
		public byte[] get_command_buffer(int addr, OpType opType, AH200_Command command, byte[] data)
		{
			//检查是否有 存在的命令
			if (!commandTable.ContainsKey(command.ToString()))
				return null;
			StringBuilder buf = new StringBuilder();
			string str_op = string.Empty;
			//OP
			if (opType == OpType.READ)
				str_op = "?";
			else if (opType == OpType.WRITE)
                str_op = "!";
			//CMD
			buf.Append("@@@");
			// The address is a fixed field of three digits, so address 5 goes out as "005".
			buf.Append(addr.ToString().PadLeft(3, '0'));

			var pstruct = commandTable[command.ToString()];
			buf.Append(Encoding.ASCII.GetString(pstruct.Command));
			buf.Append(str_op);/* DATA */
			// data must not be null; data that is neither one nor two bytes makes IntByte2String
			// return null, which Append adds as nothing, so the frame then has no data digits.
			buf.Append(IntByte2String(data));
			buf.Append(";");//;
			buf.Append("FF");//END
			
			return Encoding.ASCII.GetBytes(buf.ToString());
		}
		private string IntByte2String(byte[] arrByte)
		{
			string Result = null;
			Int32 ivalue = 0;
			if (arrByte.Length == 2)
			{
				ivalue = (arrByte[1] << 8) | arrByte[0];
				Result=ivalue.ToString();
			}
			else if (arrByte.Length == 1)
			{
				ivalue = arrByte[0];
				Result = ivalue.ToString();
			}
			if (Result != null)
			{
				// The data is a field of at least four digits, so 7 goes out as "0007" and 12 as
				// "0012"; PadLeft leaves longer numbers as they are.
				Result = Result.PadLeft(4, '0');
			}
			return Result;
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
			try
			{
				var str_v = Encoding.ASCII.GetString(buffer);
				// float.Parse follows the current culture's number format; unparsable text, NaN
				// and infinity all give 0.
				var fv = float.Parse(str_v);
				if (float.IsNaN(fv) || float.IsInfinity(fv))
					return 0;
				return fv;
			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex.StackTrace);
				return 0;
			}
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
                // Buffers shorter than two bytes give 0. Example: {0x00, 0x80} is 32768, and
                // (32768 - 16384) / 32768 = 0.5 is returned as 50.
                ushort u = (ushort)( (buffer[1] << 8)|buffer[0]);
				f = (u-16384)/32768.0f;
			}
			return f * 100;
		}
		public byte[] UFRAC16ToByte(float value)
		{
			ushort intvalue = 0;
			byte[] buffer = new byte[2];
			try
			{
				// The scale is 32768/100 = 327.68 per percent, the inverse of ByteToUFRAC16, so 25
				// encodes as 24576.
				intvalue = (ushort)( (value * 327.68f)+16384.0f);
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
				// Reads four bytes in the machine's byte order; a null or too-short buffer throws
				// inside the try and gives 0.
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
				// Reads a four-byte float exactly as ConvertFLOAT32 does.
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
			// Truncates the decimal toward zero with no scaling, so 1234.7 becomes 1234 = 0x04D2,
			// sent as {0xD2, 0x04} and printed by get_command_buffer as "1234"; values that
			// truncate outside 0 to 65535 throw OverflowException.
			intvalue = (ushort)(value);
			//LSB最高位 序号低位
			buffer[1] = (byte)((intvalue >> 8) & 0xFF);
			buffer[0] = (byte)(intvalue & 0xFF);
			return buffer;
		}
	}
}
