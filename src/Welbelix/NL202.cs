/*
 * Turns laser operations into ASCII command lines and exchanges them over a serial connection
 * inherited from SerialConn. Each setting or action maps to a command line of the form
 * "/?EXE/...", and each readable value maps to a line of the form "/?RDVAR/..."; every line ends
 * in CR LF. Both are encoded to bytes and written through the base Write, and replies come back
 * through the base Read. Results follow one convention: 0 for success and FAIL for an invalid
 * port, a failed write, or a value with no command.
 */
using System;
using System.Globalization;
using System.Text;
using System.Net.Sockets;

using Aurora.Api;
using Aurora.Api.Devices;
using System.CodeDom;

namespace TalnoTec.Welbelix
{
	public class NL202 : SerialConn
	{
		/// <summary>
		/// Highest port number accepted by RS232_OpenComport; ports 0 through 16 pass the check.
		/// </summary>
		protected const int MAX_PORT_NUMBER = 16;

		protected LaserConfig _config;

		public enum ReadParam : int
		{
			NL202_Get_State = 0,
			NL202_Get_FaultCode,
			NL202_Get_FaultMsg,
			NL202_Get_PumpLevel,
			NL202_Get_Wavelenth,
			NL202_Get_EnergyLevel,
			NL202_Get_TTec1,
			NL202_Get_BurstMode,
			NL202_Get_QSWAdjDelay,
			NL202_Get_BurstLenth,
			NL202_Get_SyncMode,
			NL202_Get_SH1Temp,
			NL202_Get_AttnTrans,
			NL202_Get_RepetitionRate,
			NL202_Get_ShotCnt,
			NL202_Get_MaxCnt,
		}

		public enum SendParam : int
		{
			NL202_Set_Run = 0,
			NL202_Set_Stop,
			NL202_Set_ResetFAULT,
			NL202_Set_OutLev,
			NL202_Set_PumpLevel,
			NL202_Set_Wavelength,
			NL202_Set_BurstMode,
			NL202_Set_Burstlenth,
			NL202_Set_TriggerBurst,
			NL202_Set_AdjDelay,
			NL202_Set_TTec1,
			NL202_Set_SyncMode,
			NL202_Set_SH1Temp,
			NL202_Set_AttnTrans,
			NL202_Set_RepetitionRate,
			NL202_Set_MaxCnt,
		}

		/// <summary>
		/// Size of the reply buffer that LaserDeviceNL202 allocates for each query.
		/// </summary>
		public const short BUF_MAX = 32;

		/// <summary>
		/// Error result returned by the open and send methods.
		/// </summary>
		protected const short FAIL = -1;

		protected string LOG_TAG = "NL202";
		protected readonly Logger LOG = new Logger("NL202");


        /// <summary>
        /// LaserDeviceNL202 passes only two arguments, so the serial base is built with isSimul
        /// false, and simulation is handled entirely by that wrapper.
        /// </summary>
        public NL202(string deviceId, LaserConfig config, bool isSimul = false)
			: base(deviceId, isSimul, null)
		{
            _config = config;
		}
        
		/// <summary>
		/// Opens the port only when the base reports no connection; an open port returns 0 without
		/// reopening, and port 17 returns FAIL before any open is attempted.
		/// </summary>
		public int RS232_OpenComport()
		{
			SerialConnConfig config = _config.ConnConfig as SerialConnConfig;

            if (!IsConnected())
			{
				if (config.PortNum < 0 || config.PortNum > MAX_PORT_NUMBER)
				{
					// invalid port number entered
					return FAIL;
				}

				return base.Open(config);
			}

			return 0;
		}

		/// <summary>
		/// The size argument is not used; base.Read receives only the buffer, and its count is
		/// returned unchanged.
		/// </summary>
		public int RS232_ReadBytes(ref Byte[] readBuff, int size)
		{
			return base.Read(readBuff);
		}

		/// <summary>
		/// Turns the base's boolean write result into 0 or FAIL.
		/// </summary>
		public int RS232_SendBuf(byte[] sendBuff, int length)
		{
			if (base.Write(sendBuff, length))
			{
				return 0;
			}
			else
			{
				return FAIL;
			}
		}

		public int RS232_SendByte(byte sendByte)
		{
			byte[] sendBuff = new byte[1];
			sendBuff[0] = sendByte;

			return RS232_SendBuf(sendBuff, 1);
		}

		/// <summary>
		/// An index or value with no command text, such as output level 3 or NL202_Set_MaxCnt,
		/// returns FAIL without writing anything.
		/// </summary>
		public int RS232_SendString(SendParam index, double dValue = 0)
		{
			string szSendString = GetSendCommand(index, dValue);
            
            if (szSendString.Length > 0)
			{
				byte[] szBytes = Encoding.UTF8.GetBytes(szSendString);
				return RS232_SendBuf(szBytes, szBytes.Length);
			}
			else
				return FAIL;
        }

		public int RS232_SendString(ReadParam index)
		{
			string szSendString = GetReadCommand(index);

			if (szSendString.Length > 0)
			{
				byte[] szBytes = Encoding.UTF8.GetBytes(szSendString);
				return RS232_SendBuf(szBytes, szBytes.Length);
			}
			else
				return FAIL;
		}

		public void RS232_CloseComport()
		{
			base.Close();
		}

		/// <summary>
		/// Numeric arguments are truncated toward zero before formatting, so 1.7 becomes 1 and
		/// picks the second choice; the attenuator is the only value sent with decimals.
		/// </summary>
		public string GetSendCommand(SendParam index, double dValue)
		{
			switch (index)
			{
				case SendParam.NL202_Set_Run:
					return "/?EXE/Run\r\n";
				case SendParam.NL202_Set_Stop:
					return "/?EXE/Stop\r\n";
				case SendParam.NL202_Set_ResetFAULT:
					return "/?EXE/ResetFAULT\r\n";
				// Choice commands map codes 0, 1 and 2 to words; an unmapped code breaks out of
				// the switch and falls through to the empty result.
				case SendParam.NL202_Set_OutLev:
					if ((int)dValue == 0) return "/?EXE/SetOutLev/OFF\r\n";
					if ((int)dValue == 1) return "/?EXE/SetOutLev/Adjustment\r\n";
					if ((int)dValue == 2) return "/?EXE/SetOutLev/Maximum\r\n";
					break;
				case SendParam.NL202_Set_PumpLevel:
					return "/?EXE/SetPumpLevel/" + ((int)dValue).ToString() + "\r\n";
				case SendParam.NL202_Set_Wavelength:
					if ((int)dValue == 0) return "/?EXE/SetWavelength/1064nm\r\n";
					if ((int)dValue == 1) return "/?EXE/SetWavelength/532nm\r\n";
                    break;
				case SendParam.NL202_Set_BurstMode:
					if ((int)dValue == 0) return "/?EXE/SetBurstMode/OFF\r\n";
					if ((int)dValue == 1) return "/?EXE/SetBurstMode/ON\r\n";
					break;
				case SendParam.NL202_Set_Burstlenth:
					// The stored length is zero-based, so 0 is sent as 1 and 19 as 20.
					return "/?EXE/SetBurstLength/" + ((int)dValue + 1).ToString() + "\r\n";
				case SendParam.NL202_Set_TriggerBurst:
					return "/?EXE/TriggerBurst/Trigger\r\n";
				case SendParam.NL202_Set_AdjDelay:
					return "/?EXE/SetAdjDelay/" + ((int)dValue).ToString() + "\r\n";
				case SendParam.NL202_Set_TTec1:
					return "/?EXE/SetTTec1/" + ((int)dValue).ToString() + "\r\n";
				case SendParam.NL202_Set_SyncMode:
					if ((int)dValue == 0) return "/?EXE/SetSyncMode/Internal\r\n";
					if ((int)dValue == 1) return "/?EXE/SetSyncMode/External\r\n";
					break;
				case SendParam.NL202_Set_SH1Temp:
					return "/?EXE/SetSH1Temp/" + ((int)dValue).ToString() + "\r\n";
				case SendParam.NL202_Set_AttnTrans:
					// Sent with a decimal point, whatever the current culture.
					return "/?EXE/SetAttnTrans/" + dValue.ToString("F2", CultureInfo.InvariantCulture) + "\r\n";
				case SendParam.NL202_Set_RepetitionRate:
					return "/?EXE/SetRepetitionRate/" + ((int)dValue).ToString() + "\r\n";
            }
			// Reached for unmapped choice codes and for any index without a case; the empty string
			// makes RS232_SendString return FAIL.
			return "";
		}

		/// <summary>
		/// Each readable parameter has exactly one query line; NL202_Get_MaxCnt and unknown indices
		/// yield an empty string, so the query returns FAIL.
		/// </summary>
		public string GetReadCommand(ReadParam index)
		{
            switch (index)
            {
                case ReadParam.NL202_Get_State:
					return "/?RDVAR/State\r\n";
				case ReadParam.NL202_Get_FaultCode:
					return "/?RDVAR/FaultCode\r\n";
				case ReadParam.NL202_Get_FaultMsg:
					return "/?RDVAR/FaultMsg\r\n";
				case ReadParam.NL202_Get_PumpLevel:
					return "/?RDVAR/PumpLevel\r\n";
				case ReadParam.NL202_Get_Wavelenth:
					return "/?RDVAR/Wavelength\r\n";
				case ReadParam.NL202_Get_EnergyLevel:
					return "/?RDVAR/EnergyLevel\r\n";
				case ReadParam.NL202_Get_TTec1:
					return "/?RDVAR/Temperature_TTec1\r\n";
				case ReadParam.NL202_Get_BurstMode:
					return "/?RDVAR/BurstMode\r\n";
				case ReadParam.NL202_Get_QSWAdjDelay:
					return "/?RDVAR/QSWAdjDelay\r\n";
				case ReadParam.NL202_Get_BurstLenth:
					return "/?RDVAR/BurstLength\r\n";
				case ReadParam.NL202_Get_SyncMode:
					return "/?RDVAR/SyncMode\r\n";
				case ReadParam.NL202_Get_SH1Temp:
					return "/?RDVAR/SH1Temp\r\n";
				case ReadParam.NL202_Get_AttnTrans:
					return "/?RDVAR/AttenTrans\r\n";
				case ReadParam.NL202_Get_RepetitionRate:
					return "/?RDVAR/RepetitionRate\r\n";
				case ReadParam.NL202_Get_ShotCnt:
					return "/?RDVAR/TotalOpticalShots\r\n";
				default:
					return "";

			}
		}
	}
}
