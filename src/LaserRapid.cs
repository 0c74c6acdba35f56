/*
 * Drives a laser over a socket connection using short text commands and a ?ALL status report. Each
 * setter sends one command and returns the send-and-receive result. The status getters first call
 * UpdateStatus, which requests the report and parses its key=value lines into the cached
 * properties. A shared _IsCommError flag is set by the close and error events. While it is set,
 * commands return COMMUNICATION_ERR and status reads keep their last values until DisConnect
 * clears it. In simulation mode, connection, receive and status parsing return early without
 * touching the socket.
 */
using Aurora.Api.Devices;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TalnoTec
{
	class LaserRapid : SocketConn, ILaser
	{
		/// <summary>
		/// Set once in the constructor. When true, Open, DisConnect, GetConnected, GetData and
		/// UpdateStatus return early without using the socket.
		/// </summary>
		bool _IsSimul;
		public int Trigger { get; private set; }
		public bool State { get; private set; }
		public int Burst { get; private set; }
		public int RepRate { get; private set; }
		public double Power { get; private set; }
		public double MonitorPower { get; private set; }
		public double MonitorSeed { get; private set; }
		public string Fault { get; private set; }
		public string Serial { get; private set; }
		public string FirmVer { get; private set; }
		public string Model { get; private set; }
		public string Status { get; private set; }

		public string Warning { get; private set; }
		public double Flow { get; private set; }
		public double Temp { get; private set; }
		public double SeederTime { get; private set; }
		public double HeadTime { get; private set; }
		/// <summary>
		/// Latches true on a socket error or forced close and stays true until DisConnect resets
		/// it. Calling Open again without DisConnect leaves commands returning COMMUNICATION_ERR.
		/// </summary>
		internal bool _IsCommError = false;
		public LaserRapid(string deviceid, bool isSimul, SocketProtocol type) : base(deviceid, isSimul, type, null)
		{
			_IsSimul = isSimul;
			// Both handlers only set _IsCommError, which the command and status methods check
			// before each send.
			CloseEvent += OnForcedCloseEvent;
			ErrorEvent += OnExceptionEvent;
		}

		public int Open(LaserConfig Config)
		{
			if (_IsSimul) return 0;
			return Connect(Config.ConnConfig as SocketConnConfig);
		}

		public void DisConnect()
		{
			if (_IsSimul) return;
			if (IsConnected())
			{
				Close();
			}
			// Cleared after closing so the next session starts without the latched communication
			// error.
			_IsCommError = false;
		}

		public bool GetConnected()
		{
			if (_IsSimul) return false;

			return IsConnected();
		}

		public int SetData(int nTarget, int value)
		{
			if (_IsSimul) return 0;
			return value;
		}

		public string GetData(int nTarget)
		{
			if (_IsSimul) return null;
			if (_IsCommError)
			{
				return null;
			}
			byte[] recv;
			// Uses a timeout argument of 2000. The reply bytes are decoded with the system default
			// encoding, and any nonzero result gives null.
			if (Recieve(out recv, 2000) == 0)
			{
				return Encoding.Default.GetString(recv);
			}
			return null;
		}

		public int LaserOn()
		{
			return SetEmission(true);
		}

		public int LaserOff()
		{
			return SetEmission(false);
		}

		public int PilotLaserOn()
		{
			return 1;
		}

		public int PilotLaserOff()
		{
			return 1;
		}

		public bool GetInitCommunication()
		{
			return false;
		}

		/// <summary>
		/// The status getters read the ?ALL report first; fault and warning are codes, 0 = none.
		/// </summary>
		public bool GetEmissionStatus()
		{
			// If the refresh is skipped or fails, State keeps its last parsed value.
			UpdateStatus();
			return State;
		}

		public bool GetLaserReady()
		{
			UpdateStatus();
			// Ready means Fault parses to exactly 0. A null or non-numeric Fault makes both
			// GetLaserReady and GetLaserError return false.
			return Int32.TryParse(Fault, out int code) && code == 0;
		}

		public bool GetLaserError()
		{
			UpdateStatus();
			return Int32.TryParse(Fault, out int code) && code != 0;
		}

		public bool GetWariningStatus()
		{
			UpdateStatus();
			return Int32.TryParse(Warning, out int code) && code != 0;
		}

		public bool GetPilotLaserStatus()
		{
			return false;
		}

		public string GetControlMode()
		{
			return "";
		}

		public string GetPowerCenter()
		{
			UpdateStatus();
			return Power.ToString();
		}

		public string GetPowerRing()
		{
			return "";
		}

		public bool GetStartLaserSetBitStatus()
		{
			return false;
		}

		public bool GetLaserStartSetBitStatus()
		{
			return false;
		}

		public bool GetPilotLaserSetBitStatus()
		{
			return false;
		}

		public bool GetLaserResetSetBitStatus()
		{
			return false;
		}

		public bool GetControlModeSetStatus()
		{
			return false;
		}

		/// <summary>
		/// Nothing is done here; connection loss is tracked through the CloseEvent and ErrorEvent
		/// handlers attached in the constructor.
		/// </summary>
		protected override void OnClose(object sender, AsyncSocketConnectionEventArgs e)
		{
		}

		protected override void OnError(object sender, AsyncSocketErrorEventArgs e)
		{
		}

		public int SetAlarmReset()
		{
			if (_IsCommError)
			{
				return (int)eLaserErr.COMMUNICATION_ERR;
			}
			// The reply bytes are discarded; only the send-and-receive result code is returned, as
			// in the other setters.
			byte[] recv;
			return SendAndRecieve("FACK=1", out recv, 2000);
		}

		void OnExceptionEvent(object sender, Exception e)
		{
			_IsCommError = true;
		}

		void OnForcedCloseEvent(object sender, string e)
		{
			_IsCommError = true;
		}

		public string GetStatus()
		{
			if (_IsCommError)
			{
				return null;
			}
			byte[] recv;
			// Only a result of 0 counts as success. The whole reply is returned as one string for
			// UpdateStatus to split.
			if (SendAndRecieve("?ALL\r\n", out recv, 2000)==0)
			{
				return Encoding.Default.GetString(recv);
			}
			return null;
		}

		public int SetEmission(bool bEmission)
		{
			if (_IsCommError)
			{
				return (int)eLaserErr.COMMUNICATION_ERR;
			}
			byte[] recv;
			return SendAndRecieve(bEmission?"START":"STOP", out recv, 2000);
		}

		public int SetPower(double dPower)
		{
			if (_IsCommError)
			{
				return (int)eLaserErr.COMMUNICATION_ERR;
			}
			byte[] recv;
			// Invariant culture with one decimal, so 12.34 is sent as RL=12.3 even where the
			// current culture uses a comma.
			return SendAndRecieve(string.Format(CultureInfo.InvariantCulture, "RL={0:0.0}", dPower), out recv, 2000);
		}

		public int SetTrigger(int iTrigger)
		{
			if (_IsCommError)
			{
				return (int)eLaserErr.COMMUNICATION_ERR;
			}
			byte[] recv;
			// The integer is formatted with the current culture and sent without a range check.
			return SendAndRecieve(string.Format("PM={0}", iTrigger), out recv, 2000);
		}

		public int SetBurst(int iBurst)
		{
			if (_IsCommError)
			{
				return (int)eLaserErr.COMMUNICATION_ERR;
			}
			byte[] recv;
			return SendAndRecieve(string.Format("BURST={0}", iBurst), out recv, 2000);
		}

		public int SetRepRate(int iRepRate)
		{
			if (_IsCommError)
			{
				return (int)eLaserErr.COMMUNICATION_ERR;
			}
			byte[] recv;
			return SendAndRecieve(string.Format("RRAMPSET={0}", iRepRate), out recv, 2000);
		}

		public void UpdateStatus()
		{
			if (_IsSimul) return;
			if (_IsCommError)
			{
				return;
			}
			string status= GetStatus();
			if(status == null)
			{
				return;
			}
			int tmpInt;
			double tmpDbl;
			// Splitting on carriage return leaves the line feed at the start of each following
			// line, which is why the case labels begin with "\n". For example,
			// "...\r\nRL=12.5\r\n" gives the item "\nRL=12.5", so Power becomes 12.5.
			string[] items = status.Split('\r');
			for(int i=0;i<items.Count();i++)
			{
				string[] result= items[i].Split('=');
				// Lines without '=' are skipped. If a line has more than one '=', only the text
				// between the first and second is kept.
				if(result.Count()<2)
				{
					continue;
				}
				string field=result[0];
				string strvalue=result[1];
				// A value longer than 20 characters ends the whole parse, so fields later in the
				// report keep their previous values.
				if(strvalue.Length > 20)
				{
					return;
				}
				// Unknown keys are ignored, and a value that fails to parse leaves its property
				// unchanged. F and W are kept as raw strings for the getters to interpret.
				switch(field)
				{
				case "\nBURST":
					if(Int32.TryParse(strvalue, out tmpInt))
					{
						Burst= tmpInt;
					}
					break;
				case "\nF":
					Fault= strvalue;
					break;
				case "\nW":
					Warning= strvalue;
					break;
				case "\nWF":
					if(double.TryParse(strvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tmpDbl))
					{
						Flow= tmpDbl;
					}
					break;
				case "\nSH":
					if(double.TryParse(strvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tmpDbl))
					{
						SeederTime= tmpDbl;
					}
					break;
				case "\nHH":
					if(double.TryParse(strvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tmpDbl))
					{
						HeadTime= tmpDbl;
					}
					break;
				case "\nRL":
					if(double.TryParse(strvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tmpDbl))
					{
						Power= tmpDbl;
					}
					break;
				case "\nPD4P":
					if(double.TryParse(strvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tmpDbl))
					{
						MonitorSeed= tmpDbl;
					}
					break;
				case "\nPOUT":
					if(double.TryParse(strvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out tmpDbl))
					{
						MonitorPower = tmpDbl;
					}
					break;
				case "\nRRAMPSET":
					if(Int32.TryParse(strvalue, out tmpInt))
					{
						RepRate= tmpInt;
					}
					break;
				case "\nPM":
					if(Int32.TryParse(strvalue, out tmpInt))
					{
						Trigger= tmpInt;
					}
					break;
				case "\nSTATE":
					if(Int32.TryParse(strvalue, out tmpInt))
					{
						// Any number other than 1 clears State; for example, STATE=0 or STATE=2
						// gives false.
						State= tmpInt == 1;
					}
					break;
				}
			}
		}
	}
}
