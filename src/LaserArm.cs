/*
 * Drives a laser controller over UDP with short text commands and keeps the latest readings in two
 * node tables. Open binds the UdpClient, arms an asynchronous receive and starts two threads that
 * run while IsConnect is set. ThreadCoherent sends one command at a time, a queued write before
 * the round-robin read poll, and CoherentReceive parses each reply into the ReadNode entry named
 * by nTargetCommand. ThreadCoherent_Seq walks the on, off and pilot-beam sequences started by
 * LaserOn, LaserOff, PilotLaserOn and PilotLaserOff, queuing writes through SetData and judging
 * progress from polled readings. These threads share the status fields and node arrays without a
 * common lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.IO.Ports;
using System.Text;
using System.Windows;

using Aurora.Api.Devices;
using Aurora.Api;

namespace TalnoTec
{
	/// <summary>
	/// Implements the laser interface for this controller; interface members it has no reading for
	/// return fixed values.
	/// </summary>
	class LaserArm : SocketConn, ILaser
	{

		/// <summary>
		/// Steps of the control sequence held in nSequence; SEQ_NONE means idle and is the only
		/// state in which LaserOn, LaserOff, PilotLaserOn and PilotLaserOff accept a new request.
		/// </summary>
		public enum eSeqStep
		{
			SEQ_NONE = 0,
			SEQ_LASER_ON_START = 1,
			SEQ_LASER_ON_REMOTE_ON = 2,   // REMOTE On
			SEQ_LASER_ON_REMOTE_ON_CHK = 3,   // REMOTE On Check
			SEQ_LASER_ON_MAINS = 4,   // MAINS On
			SEQ_LASER_ON_MAINS_CHK = 5,   // MAINS On Check
			SEQ_LASER_ON_READY_BEFORE_DELAY = 6,   // READY On(Before 3s Delay)
			SEQ_LASER_ON_READY = 7,   // READY On
			SEQ_LASER_ON_READY_CHK = 8,   // READY On Check
			SEQ_LASER_OFF_START = 9,   // Laser Off
			SEQ_LASER_OFF_EMISSION_OFF_CHK = 10,  // Laser Emission Off Check
			SEQ_LASER_PILOT_LASER_ON_START = 11,  // P-LASER ON
			SEQ_LASER_PILOT_LASER_ON_EMISSION_OFF_CHK = 12,  // P-LASER ON Emission Off Check
			SEQ_LASER_PILOT_LASER_ON_LOCAL_MODE_ON_CHK = 13,  // Local Mode On
			SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK = 14,  // P-LASER On
			SEQ_LASER_PILOT_LASER_OFF_START = 15,  // P-LASER OFF
			SEQ_LASER_PILOT_LASER_OFF_CHK = 16,  // P-LASER OFF
			SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_ON_CHK = 17,  // REQUEST LASER ON
			SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_DELAY = 18,  // REQUEST LASER ON
			SEQ_LASER_PILOT_LASER_OFF_REQUEST_LASER_OFF_CHK = 19,  // REQUEST LASER OFF
		};

		/// <summary>
		/// Outcome reported by GetLaserStatus: the sequence thread sets the ON or OFF step value
		/// while it runs, READY or OFF on success, and ERROR on a timeout or a set error reading;
		/// pilot-beam sequences end in STATUS_NONE.
		/// </summary>
		public enum eLaserStatus
		{
			STATUS_NONE = 0,
			STATUS_LASER_ON_STEP = 1,
			STATUS_LASER_READY = 2,
			STATUS_LASER_OFF_STEP = 3,
			STATUS_LASER_OFF = 4,
			STATUS_LASER_ERROR = 5,
		};

		/// <summary>
		/// State of the single request and reply exchange that ThreadCoherent drives: a new command
		/// is sent only in COMM_STATUS_NONE, and a reply (other than to the reset write) or a
		/// timeout returns the link there.
		/// </summary>
		public enum eCommStatus
		{
			COMM_STATUS_NONE = 0,
			COMM_STATUS_WAIT_RECEIVE_DATA = 1,
			COMM_STATUS_WAIT_RESET_START = 2,
			COMM_STATUS_WAIT_RESET_FINISH = 3,
			COMM_STATUS_TIME_OUT = 4,
		};

		/// <summary>
		/// Set by Initialize; Send reads the destination address and port from its socket settings
		/// on every call, so Initialize must run before the first Send.
		/// </summary>
		private LaserConfig _Config;
		private bool _IsSimul;
		public bool IsConnect = false;
		public int nLaserType = 0;

		protected readonly object readNodeLock = new object();
		protected readonly object writeNodeLock = new object();


		//Data Interval 50msec
		//ReadInterval  500msec(max)
		public int TestData;
		/// <summary>
		/// Read table indexed by the numbers used as nTargetCommand for reads; each reply fills
		/// nRet for on/off values, or strRet (plus dRet for power) for text and numbers. The first
		/// entry with nExist 0 ends the polled range.
		/// </summary>
		public sNodeInfo[] ReadNode = new sNodeInfo[100];
		/// <summary>
		/// Write table; entry i carries nKey 100 + i, the number used as nTargetCommand and
		/// nWriteCmd for that write, and nSettingValue holds the value SetData last queued.
		/// </summary>
		public sNodeInfo[] WriteNode = new sNodeInfo[100];
		// Laser Control Sequence Status
		public eSeqStep nSequence;
		/// <summary>
		/// Written by ThreadCoherent_Seq, and cleared from callers by ResetFault and
		/// ResetLaserStatus.
		/// </summary>
		public eLaserStatus nLaserStatus;
		/// <summary>
		/// Which node the outstanding command belongs to: 0 to 18 for reads, 100 to 104 for writes.
		/// Send sets it and CoherentReceive picks its parsing branch from it, so only one command
		/// may be in flight at a time.
		/// </summary>
		public int nTargetCommand;
		public int nSettingValue;
		public int nReturnType;
		/// <summary>
		/// Link state shared by Send, CoherentReceive, ThreadCoherent and DisConnect.
		/// </summary>
		public eCommStatus nCommStatus;
		public string strSendMsg = "";
		/// <summary>
		/// Complete reply handed to the parser; emptied once the reply is handled, so a non-empty
		/// value in the receive catch means parsing failed.
		/// </summary>
		public string strReceiveMsgTotal = "";
		/// <summary>
		/// Fragments of the current reply; Send empties it and each datagram appends to it until a
		/// CRLF arrives.
		/// </summary>
		public string strReceiveMsg = "";

		public string CRLF = "\r\n";
		/// <summary>
		/// Timeouts in a row; a handled reply or the start of a reset wait sets it back to 0.
		/// </summary>
		public int RetryCnt = 0;

		/// <summary>
		/// Bound by Initialize; DisConnect closes it and sets it to null, so the next Open creates
		/// a new one.
		/// </summary>
		System.Net.Sockets.UdpClient udp = null;
		IAsyncResult ar_ = null;

		Thread m_threadCoherent = null;
		Thread m_threadCoherentSeq = null;


		public LaserArm(string deviceid, bool isSimul, SocketProtocol type)
			: base(deviceid, isSimul, type)
		{
			_IsSimul = isSimul;

			nLaserStatus = eLaserStatus.STATUS_NONE;
			nSequence = eSeqStep.SEQ_NONE;

			nCommStatus = eCommStatus.COMM_STATUS_NONE;
			nTargetCommand = 0;



			// Gives every slot of both tables nExist 0, so only the entries filled in below are
			// polled or writable.
			for (int i = 0; i < 100; i++)
			{
				ReadNode[i].nExist = 0;
				ReadNode[i].IsCallBack = 0;
				ReadNode[i].nDigit = 1;
				ReadNode[i].priority = 1;
				WriteNode[i].nExist = 0;
				WriteNode[i].IsCallBack = 0;
				WriteNode[i].nDigit = 1;
				WriteNode[i].priority = 1;
			}

			// Read commands start with '?' and carry their own CRLF terminator; strKey repeats the
			// entry's index as text.
			ReadNode[0].strNodeName = "?init" + CRLF;
			ReadNode[0].strDisplayNodeName = "INIT COMMUNICATION";
			ReadNode[0].nNodeType = 7;  //bool
			ReadNode[0].nExist = 1;
			ReadNode[0].strKey = "0";

			ReadNode[1].strNodeName = "?ems" + CRLF;
			ReadNode[1].strDisplayNodeName = "EMISSION ON STATE";
			ReadNode[1].nNodeType = 7;  //bool
			ReadNode[1].nExist = 1;
			ReadNode[1].strKey = "1";

			ReadNode[2].strNodeName = "?mains" + CRLF;
			ReadNode[2].strDisplayNodeName = "CARD MAIN SUPPLY STATE";
			ReadNode[2].nNodeType = 7;  //bool
			ReadNode[2].nExist = 1;
			ReadNode[2].strKey = "2";

			ReadNode[3].strNodeName = "?alert" + CRLF;
			ReadNode[3].strDisplayNodeName = "WARNING STATE";
			ReadNode[3].nNodeType = 7;  //bool
			ReadNode[3].nExist = 1;
			ReadNode[3].strKey = "3";

			ReadNode[4].strNodeName = "?error" + CRLF;
			ReadNode[4].strDisplayNodeName = "ERROR STATE";
			ReadNode[4].nNodeType = 7;  //bool
			ReadNode[4].nExist = 1;
			ReadNode[4].strKey = "4";

			ReadNode[5].strNodeName = "?abo" + CRLF;
			ReadNode[5].strDisplayNodeName = "PILOT LASER STATE";
			ReadNode[5].nNodeType = 7;  //bool
			ReadNode[5].nExist = 1;
			ReadNode[5].strKey = "5";

			ReadNode[6].strNodeName = "?spm" + CRLF;
			ReadNode[6].strDisplayNodeName = "CONTROL MODE";
			ReadNode[6].nNodeType = 2;
			ReadNode[6].nExist = 1;
			ReadNode[6].strKey = "6";

			ReadNode[7].strNodeName = "?wf" + CRLF;
			ReadNode[7].strDisplayNodeName = "WATER FLOW MAIN L/M";
			ReadNode[7].nNodeType = 2;
			ReadNode[7].nExist = 1;
			ReadNode[7].strKey = "7";

			// An empty command is never sent: the poll skips this entry and its value is filled by
			// the same reply that answers the main flow query, three readings per reply.
			ReadNode[8].strNodeName = "";											//Use the node command of the ReadNode[7].
			ReadNode[8].strDisplayNodeName = "WATER FLOW MODULE 1 L/M";
			ReadNode[8].nNodeType = 2;
			ReadNode[8].nExist = 1;
			ReadNode[8].strKey = "8";

			ReadNode[9].strNodeName = "";											//Use the node command of the ReadNode[7].
			ReadNode[9].strDisplayNodeName = "WATER FLOW MODULE 2 L/M";
			ReadNode[9].nNodeType = 2;
			ReadNode[9].nExist = 1;
			ReadNode[9].strKey = "9";

			ReadNode[10].strNodeName = "?wt" + CRLF;
			ReadNode[10].strDisplayNodeName = "WATER TEMP MAIN ℃";
			ReadNode[10].nNodeType = 2;
			ReadNode[10].nExist = 1;
			ReadNode[10].strKey = "10";

			ReadNode[11].strNodeName = "";									   //Use the node command of the ReadNode[10].
			ReadNode[11].strDisplayNodeName = "WATER TEMP MODULE 1";
			ReadNode[11].nNodeType = 2;
			ReadNode[11].nExist = 1;
			ReadNode[11].strKey = "11";

			ReadNode[12].strNodeName = "";									   //Use the node command of the ReadNode[10].
			ReadNode[12].strDisplayNodeName = "WATER TEMP MODULE 2";
			ReadNode[12].nNodeType = 2;
			ReadNode[12].nExist = 1;
			ReadNode[12].strKey = "12";

			ReadNode[13].strNodeName = "?eh" + CRLF;
			ReadNode[13].strDisplayNodeName = "HUMIDITY MAIN";
			ReadNode[13].nNodeType = 2;
			ReadNode[13].nExist = 1;
			ReadNode[13].strKey = "13";

			ReadNode[14].strNodeName = "";										 //Use the node command of the ReadNode[13].
			ReadNode[14].strDisplayNodeName = "HUMIDITY MODULE 1";
			ReadNode[14].nNodeType = 2;
			ReadNode[14].nExist = 1;
			ReadNode[14].strKey = "14";

			ReadNode[15].strNodeName = "";										 //Use the node command of the ReadNode[13].
			ReadNode[15].strDisplayNodeName = "HUMIDITY MODULE 2";
			ReadNode[15].nNodeType = 2;
			ReadNode[15].nExist = 1;
			ReadNode[15].strKey = "15";

			ReadNode[16].strNodeName = "?cerr" + CRLF;
			ReadNode[16].strDisplayNodeName = "ERROR MESSAGE";
			ReadNode[16].nNodeType = 2;
			ReadNode[16].nExist = 1;
			ReadNode[16].strKey = "16";


			//2024.08.08 added for Laser Power
			ReadNode[17].strNodeName = "?hw" + CRLF;
			ReadNode[17].strDisplayNodeName = "LASER POWER CENTER";
			ReadNode[17].nNodeType = 2;
			ReadNode[17].nExist = 1;
			ReadNode[17].strKey = "17";

			ReadNode[18].strNodeName = "";											 //Use the node command of the ReadNode[17].
			ReadNode[18].strDisplayNodeName = "LASER POWER RING";
			ReadNode[18].nNodeType = 2;
			ReadNode[18].nExist = 1;
			ReadNode[18].strKey = "18";



			//Write
			WriteNode[0].strNodeName = "!start" + CRLF;
			// Write nKey values start at 100 so CoherentReceive can tell write replies from read
			// replies by nTargetCommand alone.
			WriteNode[0].strDisplayNodeName = "START LASER";
			WriteNode[0].nNodeType = 7;  //bool
			WriteNode[0].nExist = 1;
			WriteNode[0].strKey = "100";
			WriteNode[0].nKey = 100;

			// A command ending in a space gets its value and the CRLF appended by GetWriteCommand;
			// commands already ending in CRLF are sent as they are.
			WriteNode[1].strNodeName = "!spo ";
			WriteNode[1].strDisplayNodeName = "EMISSION ENABLE";
			WriteNode[1].nNodeType = 7;  //bool
			WriteNode[1].nExist = 1;
			WriteNode[1].strKey = "101";
			WriteNode[1].nKey = 101;

			WriteNode[2].strNodeName = "!abo ";
			WriteNode[2].strDisplayNodeName = "PILOT LASER ON";
			WriteNode[2].nNodeType = 7;  //bool
			WriteNode[2].nExist = 1;
			WriteNode[2].strKey = "102";
			WriteNode[2].nKey = 102;

			WriteNode[3].strNodeName = "!reset" + CRLF;
			WriteNode[3].strDisplayNodeName = "RESET";
			WriteNode[3].nNodeType = 7;  //bool
			WriteNode[3].nExist = 1;
			WriteNode[3].strKey = "103";
			WriteNode[3].nKey = 103;

			WriteNode[4].strNodeName = "!spm ";
			WriteNode[4].strDisplayNodeName = "CONTROL MODE";
			WriteNode[4].nNodeType = 7;  //bool
			WriteNode[4].nExist = 1;
			WriteNode[4].strKey = "104";
			WriteNode[4].nKey = 104;


		}

		/// <summary>
		/// Arms one asynchronous receive; CoherentReceive calls this again at its end, so receives
		/// follow one another while the client is open. Exceptions from BeginReceive, such as after
		/// DisConnect has closed or cleared the client, are swallowed and end the receive chain.
		/// </summary>
		private void StartListening()
		{
			try
			{
				ar_ = udp.BeginReceive(CoherentReceive, new object());
			}
			catch
			{
			}
		}
		/// <summary>
		/// Completion callback for each datagram: drops everything up to the first ';', appends the
		/// rest to strReceiveMsg, and once a CRLF has arrived parses the whole reply for the node
		/// in nTargetCommand and frees the link. It runs on a thread-pool thread, alongside
		/// ThreadCoherent.
		/// </summary>
		private void CoherentReceive(IAsyncResult ar)
		{
			System.Net.IPEndPoint ip = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
			try
			{
				byte[] bytes = udp.EndReceive(ar, ref ip);
				string message = System.Text.Encoding.Default.GetString(bytes);
				string strRecv = "";

				string strEndChar = ";";
				string strEndChar2 = "\r\n";

				// When the datagram has no ';', IndexOf gives -1 and Substring(0) keeps the whole
				// text.
				int nPos = message.IndexOf(strEndChar, 0);
				strRecv = message.Substring(nPos + 1);

				bool bRecvCharCheck = strRecv.Contains(strEndChar2);

				// A reply split over several datagrams is joined here; parsing waits until one of
				// them contains CRLF.
				strReceiveMsg += strRecv;

				if (bRecvCharCheck == true)
				{
					strReceiveMsgTotal = strReceiveMsg;

					switch (nTargetCommand)
					{
						//Read
						case 0:
						case 1:
						case 2:
						// On/off readings count as 1 if the reply contains the digit 1 anywhere,
						// else 0.
						ReadNode[nTargetCommand].nRet = strReceiveMsgTotal.Contains("1") ? 1 : 0;
						break;
						case 3:
						case 4:
						case 5:
						ReadNode[nTargetCommand].nRet = strReceiveMsgTotal.Contains("1") ? 1 : 0;
						break;
						case 6:
						// Mode 1 maps to LOCAL and 2 to REMOTE; a reply holding both digits reads
						// as LOCAL because '1' is tested first.
						ReadNode[nTargetCommand].strRet = strReceiveMsgTotal.Contains("1") ? "LOCAL" :
							strReceiveMsgTotal.Contains("2") ? "REMOTE" : "INVALID MODE";
						break;
						case 7:
						case 8:
						case 9:

						//WATER FLOW MAIN L/M
						nPos = strReceiveMsgTotal.IndexOf("[0]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double lminMain = Convert.ToDouble(strRecv);

						ReadNode[nTargetCommand].strRet = string.Format("{0:F1} l/m", lminMain * 0.1);

						//WATER FLOW MODULE 1 L/M
						nPos = strReceiveMsgTotal.IndexOf("[1]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double lminMOD1 = Convert.ToDouble(strRecv);

						// Only entry 7 is ever polled for this group, so nTargetCommand is 7 here
						// and the three results land in entries 7, 8 and 9; the temperature and
						// humidity groups work the same way from entries 10 and 13.
						ReadNode[(nTargetCommand + 1)].strRet = string.Format("{0:F1} l/m", lminMOD1 * 0.1);

						//WATER FLOW MODULE 2 L/M
						nPos = strReceiveMsgTotal.IndexOf("[2]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double lminMOD2 = Convert.ToDouble(strRecv);

						ReadNode[(nTargetCommand + 2)].strRet = string.Format("{0:F1} l/m", lminMOD2 * 0.1);

						break;
						case 10:
						case 11:
						case 12:

						//WATER TEMP MAIN ℃
						nPos = strReceiveMsgTotal.IndexOf("[0]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double tempMain = Convert.ToDouble(strRecv);
						ReadNode[nTargetCommand].strRet = string.Format("{0:F1}", tempMain * 0.1);

						//WATER TEMP MODULE 1
						nPos = strReceiveMsgTotal.IndexOf("[1]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double tempMod1 = Convert.ToDouble(strRecv);
						ReadNode[nTargetCommand + 1].strRet = string.Format("{0:F1} ℃", tempMod1 * 0.1);

						//WATER TEMP MODULE 2
						nPos = strReceiveMsgTotal.IndexOf("[2]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double tempMod2 = Convert.ToDouble(strRecv);
						ReadNode[nTargetCommand + 2].strRet = string.Format("{0:F1} ℃", tempMod2 * 0.1);

						break;

						case 13:
						case 14:
						case 15:

						//HUMIDITY MAIN
						nPos = strReceiveMsgTotal.IndexOf("[0]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double tempHUMMain = Convert.ToDouble(strRecv);
						ReadNode[nTargetCommand].strRet = string.Format("{0:F1} %", tempHUMMain * 0.1);

						//HUMIDITY MODULE 1
						nPos = strReceiveMsgTotal.IndexOf("[1]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double tempHUMMod1 = Convert.ToDouble(strRecv);
						ReadNode[nTargetCommand + 1].strRet = string.Format("{0:F1} %", tempHUMMod1 * 0.1);

						//HUMIDITY MODULE 2
						nPos = strReceiveMsgTotal.IndexOf("[2]", 0);
						strRecv = strReceiveMsgTotal.Substring(nPos + 4);
						nPos = strRecv.IndexOf(" ", 0);
						strRecv = strRecv.Substring(0, nPos);
						double tempHUMMod2 = Convert.ToDouble(strRecv);
						ReadNode[nTargetCommand + 2].strRet = string.Format("{0:F1} %", tempHUMMod2 * 0.1);

						break;

						case 16:
						ReadNode[nTargetCommand].strRet = strReceiveMsgTotal;

						break;

						//2024.08.08 added for Laser Power
						case 17:
						case 18:
						// Only entry 17 is polled, so results go to 17 and 18. The reply is split
						// on single spaces and the third- and second-to-last tokens are used, the
						// last being skipped. For tokens x, 5, 1200, 800 and a last CRLF token:
						// center shows 1.200 V with dRet 180 (1200 × 0.15), ring shows 0.800 V
						// with dRet 200 (800 × 0.25). With three tokens or fewer only a log entry
						// is written.
						string[] arrString = strReceiveMsgTotal.Split(' ');
						if (arrString.Length > 3)
						{
							strRecv = arrString[arrString.Length - 3];
							double DataPower0 = Convert.ToDouble(strRecv);

							ReadNode[nTargetCommand].strRet = string.Format("{0:F3} V", DataPower0 * 0.001);
							ReadNode[nTargetCommand].dRet = DataPower0 * 0.15;

							strRecv = arrString[arrString.Length - 2];
							double DataPower1 = Convert.ToDouble(strRecv);

							ReadNode[nTargetCommand + 1].strRet = string.Format("{0:F3} V", DataPower1 * 0.001);
							ReadNode[nTargetCommand + 1].dRet = DataPower1 * 0.25;

						}
						else
						{
							Logger.E("LASER_POWER Invalid Data received  " + strReceiveMsgTotal, "", "CoherentReceive");
						}
						break;

						//Write
						case 100:
						// A write reply only empties the one-slot write queue, which lets SetData
						// accept the next write; the reply text is not checked.
						nWriteCmd = 0;
						break;

						case 101:
						nWriteCmd = 0;
						break;

						case 102:
						nWriteCmd = 0;
						break;

						case 103:
						nWriteCmd = 0;
						break;

						case 104:
						nWriteCmd = 0;
						break;
					}

					strReceiveMsgTotal = "";

					// A reset reply moves the link to the reset wait instead of idle, where
					// ThreadCoherent holds off all traffic; any other reply frees the link and
					// clears RetryCnt.
					if (nTargetCommand == 103)
						nCommStatus = eCommStatus.COMM_STATUS_WAIT_RESET_START;
					else
					{
						nCommStatus = eCommStatus.COMM_STATUS_NONE;
						RetryCnt = 0;
					}

				}
			}
			catch (Exception ex)
			{
				// Only a reply that could not be parsed leaves strReceiveMsgTotal set: it ends the
				// wait like any other reply, so polling goes on.
				if (strReceiveMsgTotal != "")
				{
					Logger.E("Coherent Laser", string.Format("[Laser] Invalid reply {0};{1}", strReceiveMsgTotal, ex.Message), "CoherentReceive");
					strReceiveMsgTotal = "";
					nCommStatus = eCommStatus.COMM_STATUS_NONE;
				}
			}
			// Re-arms the receive even after a parse failure, so one bad reply does not stop
			// reception.
			StartListening();
		}

		/// <summary>
		/// Sends one command and marks the link busy; the reply is matched only through
		/// nTargetCommand, not by its content. Always returns 1.
		/// </summary>
		public int Send(string message, int nTargetCmd)
		{
			strSendMsg = message;

			// Fragments left from an earlier, unfinished reply are dropped so they are not parsed
			// as part of this one.
			strReceiveMsg = "";
			nTargetCommand = nTargetCmd;
			var config = _Config.ConnConfig as SocketConnConfig;
			System.Net.IPEndPoint ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(config.Address.IpAddress), config.Address.PortNumber);

			byte[] bytes = Encoding.Default.GetBytes(message);
			// The busy state is set before the datagram goes out, so a fast reply's switch back to
			// COMM_STATUS_NONE cannot be overwritten afterwards.
			nCommStatus = eCommStatus.COMM_STATUS_WAIT_RECEIVE_DATA;
			udp.Send(bytes, bytes.Length, ep);
			return 1;
		}

		/// <summary>
		/// Stores the configuration and creates the client; returns 0. Open calls it only when no
		/// client exists.
		/// </summary>
		public int Initialize(LaserConfig Config)
		{
			_Config = Config;

			var config = Config.ConnConfig as SocketConnConfig;
			// The local socket is bound to the same port number the controller is addressed on, so
			// replies sent back to that port reach this client.
			udp = new System.Net.Sockets.UdpClient(config.Address.PortNumber);

			return 0;
		}

		/// <summary>
		/// Starts communication: the receive is armed before the threads begin sending, and
		/// IsConnect is set before they start because both loops exit as soon as it is false.
		/// Returns 0.
		/// </summary>
		public int Open(LaserConfig Config)
		{
			if (udp == null)
				Initialize(Config);

			StartListening();
			Thread.Sleep(100);


			IsConnect = true;
			m_threadCoherent = new Thread(new ThreadStart(ThreadCoherent));
			m_threadCoherent.Start();

			m_threadCoherentSeq = new Thread(new ThreadStart(ThreadCoherent_Seq));
			m_threadCoherentSeq.Start();


			return 0;
		}

		public void DisConnect()
		{
			TimeSpan ts;
			DateTime prevTime = DateTime.Now;

			bool bWait = true;
			int nWaitTime = 7;

			try
			{
				// Queues emission off and waits up to 7 s for the link to go idle before stopping
				// the threads. If a write is already pending, SetData refuses (3) until it is
				// acknowledged, and emission off is queued then, within the same 7 s.
				while (SetData(csWriteCOH.LASER_START, 0) == 3 && DateTime.Now.Subtract(prevTime).TotalMilliseconds <= nWaitTime * 1000)
					Thread.Sleep(10);


				// Ends when the link is idle or 7 s after the start of DisConnect, counting the
				// time spent queuing above.
				while (bWait)
				{
					ts = DateTime.Now.Subtract(prevTime);
					if ((ts.TotalMilliseconds > nWaitTime * 1000) || (nCommStatus == eCommStatus.COMM_STATUS_NONE))
					{
						bWait = false;
					}
					Thread.Sleep(10);
				}


				if (m_threadCoherent != null)
				{
					m_threadCoherent.Join(500);
					// Both loops run while IsConnect is set: clearing it after a short join ends them.
					IsConnect = false;
					m_threadCoherent.Join();
				}

				if (m_threadCoherentSeq != null)
				{
					m_threadCoherentSeq.Join();
				}

				// Setting the field to null lets a later Open create a new client through
				// Initialize.
				udp.Close();
				udp = null;
			}
			catch
			{
			}
			IsConnect = false;
		}

		/// <summary>
		/// Communication loop, one pass every 50 ms: when the link is idle it sends a pending write
		/// or else the next read command; while waiting it checks the 5 s reply timeout and the 60
		/// s reset wait. A timeout returns the link to idle without clearing nWriteCmd, so an
		/// unanswered write is sent again, while an unanswered read is skipped because the poll
		/// index was already advanced.
		/// </summary>
		public void ThreadCoherent()
		{
			int nCoherentStatus = 0;
			int nTimeOut = 5;

			int nWriteNo = 0;

			TimeSpan ts;
			//
			DateTime prevTime = DateTime.Now;

			while (IsConnect)
			{
				try
				{
					switch (nCommStatus)
					{
						case eCommStatus.COMM_STATUS_NONE:
						// Writes take precedence: IsExistWriteNode returns the pending key (100 to
						// 104), and nWriteCmd stays set until the reply arrives.
						nWriteNo = IsExistWriteNode();
						if (nWriteNo != 0)
						{
							if (Send(GetWriteCommand(nWriteNo - 100), nWriteNo) == 1)
							{
								//Timeout Check Start
								prevTime = DateTime.Now;
							}
						}
						else
						{
							// nCoherentStatus walks the read table from 0; entries 0 to 18 exist,
							// so the poll wraps at 19 and a full cycle sends 12 commands.
							if (ReadNode[nCoherentStatus].nExist == 1)
							{
								if (ReadNode[nCoherentStatus].strNodeName != "")
								{
									if (Send(ReadNode[nCoherentStatus].strNodeName, nCoherentStatus) == 1)
									{
										nCoherentStatus++;
										//Timeout Check Start
										prevTime = DateTime.Now;
									}
								}
								else
								{
									// Entries with no command cost a 50 ms pass but no message.
									nCoherentStatus++;
								}
							}
							else
							{
								nCoherentStatus = 0;
							}

						}

						break;
						case eCommStatus.COMM_STATUS_WAIT_RECEIVE_DATA:
						// 5 s without a complete reply; the receive handler leaves the status
						// unchanged while a reply is incomplete.
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							Logger.E(MethodBase.GetCurrentMethod().Name, "eCommStatus.COMM_STATUS_WAIT_RECEIVE_DATA TimeOut", "ThreadCoherent");

							nCommStatus = eCommStatus.COMM_STATUS_TIME_OUT;
						}
						break;

						// Entered from CoherentReceive after the reset write is answered; restarts
						// the clock for the reset wait.
						case eCommStatus.COMM_STATUS_WAIT_RESET_START:
						prevTime = DateTime.Now;
						RetryCnt = 0;
						//2020.12.19 Coherent lasesr reset issue
						nCommStatus = eCommStatus.COMM_STATUS_WAIT_RESET_FINISH;
						break;
						case eCommStatus.COMM_STATUS_WAIT_RESET_FINISH:
						// Within this loop only the 60 s limit leaves the reset wait, so polling
						// and writes stop for that minute and then resume through the timeout
						// path.
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > 60 * 1000)
						{
							Logger.E(MethodBase.GetCurrentMethod().Name, "eCommStatus.COMM_STATUS_WAIT_RESET_FINISH TimeOut", "ThreadCoherent");

							nCommStatus = eCommStatus.COMM_STATUS_TIME_OUT;
						}
						break;
						case eCommStatus.COMM_STATUS_TIME_OUT:
						// The error is logged from the seventh timeout in a row on (counts 0 to 5
						// pass silently), and polling carries on either way.
						if (RetryCnt++ > 5)
						{
							Logger.E(MethodBase.GetCurrentMethod().Name,
								"ERR_LASER_READ_ERROR", "ThreadCoherent");
						}

						nCommStatus = eCommStatus.COMM_STATUS_NONE;
						break;
					}

					Thread.Sleep(50);
				}
				catch
				{
				};


			}
		}

		//2022.08.19 added for Laser safety control
		public void ThreadCoherent_Seq()
		{
			// Sequence loop, one pass every 100 ms while IsConnect is set: each step either queues
			// a write through SetData or waits for the matching polled reading, with prevTime
			// marking when the current step began. The steps never touch the socket; they rely on
			// ThreadCoherent to send the writes and refresh ReadNode.
			int nTimeOut = 5;

			int nRetryCnt = 0;

			TimeSpan ts;

			DateTime prevTime = DateTime.Now;

			while (IsConnect)
			{
				Thread.Sleep(100);

				try
				{
					switch (nSequence)
					{
						case eSeqStep.SEQ_NONE:

						break;


						// Queues pilot beam off without checking SetData's result, then refuses to
						// go on while the error reading is set.
						case eSeqStep.SEQ_LASER_ON_START:
						nLaserStatus = eLaserStatus.STATUS_LASER_ON_STEP;

						//PILOT LASER OFF
						SetData(csWriteCOH.PILOT_LASER, 0);

						//Start Time
						prevTime = DateTime.Now;

						//Check error status
						if (ReadNode[csReadCOH.ERROR_STATUS].nRet == 0)
						{
							nSequence = eSeqStep.SEQ_LASER_ON_REMOTE_ON;
						}
						else
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;
							nSequence = eSeqStep.SEQ_NONE;
						}
						break;

						// Skips the control-mode write when the reading already says REMOTE; the 5
						// s window here counts from the start step.
						case eSeqStep.SEQ_LASER_ON_REMOTE_ON:
						//Remote On
						if (ReadNode[csReadCOH.CONTROL_MODE].strRet == "REMOTE")
						{
							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_ON_REMOTE_ON_CHK;

						}
						else
						{
							// SetData refuses with 3 while the write of a step before is not yet
							// acknowledged: the step is tried again on the next pass, until the timeout.
							if (SetData(csWriteCOH.CONTROL_MODE, 1) == 3 && DateTime.Now.Subtract(prevTime).TotalMilliseconds <= nTimeOut * 1000)
								break;

							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_ON_REMOTE_ON_CHK;
						}
						break;

						// Each check step tests the 5 s window first and the reading second; a
						// matching reading seen on the same pass still moves nSequence on, because
						// it is assigned last.
						case eSeqStep.SEQ_LASER_ON_REMOTE_ON_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;

						}
						if (ReadNode[csReadCOH.CONTROL_MODE].strRet == "REMOTE")
						{
							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_ON_MAINS;
						}
						break;

						// With the main supply already on, the sequence goes straight to READY and
						// skips the 3 s delay; otherwise the start write is queued.
						case eSeqStep.SEQ_LASER_ON_MAINS:
						//MAINS ON
						if (ReadNode[csReadCOH.MAINS_STATUS].nRet == 1)
						{
							//Start Time
							prevTime = DateTime.Now;

							nRetryCnt = 0;
							nSequence = eSeqStep.SEQ_LASER_ON_READY;
						}
						else
						{
							if (SetData(csWriteCOH.SYSTEM_START, 1) == 3 && DateTime.Now.Subtract(prevTime).TotalMilliseconds <= nTimeOut * 1000)
								break;

							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_ON_MAINS_CHK;
						}
						break;

						case eSeqStep.SEQ_LASER_ON_MAINS_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;
						}
						if (ReadNode[csReadCOH.MAINS_STATUS].nRet == 1)

						{
							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_ON_READY_BEFORE_DELAY;
						}
						break;

						// Waits 3 s after the supply reading turns on before the emission write is
						// queued.
						case eSeqStep.SEQ_LASER_ON_READY_BEFORE_DELAY:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > 3 * 1000)
						{
							//Start Time
							prevTime = DateTime.Now;

							nRetryCnt = 0;
							nSequence = eSeqStep.SEQ_LASER_ON_READY;
						}
						break;

						// Queues emission on; if a pending write keeps SetData at 3 past the 5 s
						// window, the step moves on without having queued it and the check step's
						// timing decides.
						case eSeqStep.SEQ_LASER_ON_READY:
						//READY ON
						if (SetData(csWriteCOH.LASER_START, 1) == 3 && DateTime.Now.Subtract(prevTime).TotalMilliseconds <= nTimeOut * 1000)
							break;

						//Start Time
						prevTime = DateTime.Now;

						nSequence = eSeqStep.SEQ_LASER_ON_READY_CHK;
						break;

						case eSeqStep.SEQ_LASER_ON_READY_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						// Emission gets 25 s (nTimeOut × 5) per attempt; nRetryCnt 0 and 1 send it
						// again, so after three attempts, about 75 s, the status becomes ERROR.
						if (ts.TotalMilliseconds > nTimeOut * 5 * 1000)
						{
							if (nRetryCnt++ < 2)
							{
								//Start Time
								prevTime = DateTime.Now;

								nSequence = eSeqStep.SEQ_LASER_ON_READY;
							}
							else
							{
								nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

								nSequence = eSeqStep.SEQ_NONE;
							}
						}
						if (ReadNode[csReadCOH.EMS_STATUS].nRet == 1)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_READY;

							nSequence = eSeqStep.SEQ_NONE;
						}
						break;



						// With the error reading set, no emission-off write is sent and the status
						// becomes ERROR at once.
						case eSeqStep.SEQ_LASER_OFF_START:
						nLaserStatus = eLaserStatus.STATUS_LASER_OFF_STEP;

						//Check error status
						if (ReadNode[csReadCOH.ERROR_STATUS].nRet == 0)
						{
							//EMISSION OFF
							SetData(csWriteCOH.LASER_START, 0);

							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_OFF_EMISSION_OFF_CHK;
						}
						else
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;
						}
						break;

						case eSeqStep.SEQ_LASER_OFF_EMISSION_OFF_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;
						}
						if (ReadNode[csReadCOH.EMS_STATUS].nRet == 0)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_OFF;

							nSequence = eSeqStep.SEQ_NONE;
						}
						break;

						// Queues emission off, with SetData's result not checked, before switching
						// to local control for the pilot beam.
						case eSeqStep.SEQ_LASER_PILOT_LASER_ON_START:
						//EMISSION OFF
						SetData(csWriteCOH.LASER_START, 0);

						//Start Time
						prevTime = DateTime.Now;

						nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_EMISSION_OFF_CHK;
						break;

						case eSeqStep.SEQ_LASER_PILOT_LASER_ON_EMISSION_OFF_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;
						}
						// The beam is turned off and the control mode is switched to LOCAL
						// (SetData(4,0) sends "!spm 1") before the pilot beam is turned on.
						// The step moves on only once SetData takes the write (not 3, a write pending).
						//LOCAL MODE ON
						if (ReadNode[csReadCOH.EMS_STATUS].nRet == 0 && SetData(csWriteCOH.CONTROL_MODE, 0) != 3)
						{
							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_LOCAL_MODE_ON_CHK;
						}
						break;

						// Waits for the reading to say LOCAL, then queues pilot beam on; both must
						// hold on the same pass.
						case eSeqStep.SEQ_LASER_PILOT_LASER_ON_LOCAL_MODE_ON_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;
						}
						//PILOT LASER ON
						if (ReadNode[csReadCOH.CONTROL_MODE].strRet == "LOCAL" && SetData(csWriteCOH.PILOT_LASER, 1) != 3)
						{
							//Start Time
							prevTime = DateTime.Now;

							nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK;
						}
						break;

						// A successful pilot-beam change ends with STATUS_NONE rather than a
						// status of its own.
						case eSeqStep.SEQ_LASER_PILOT_LASER_ON_PILOT_LASER_ON_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;
						}
						if (ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 1)
						{
							nLaserStatus = eLaserStatus.STATUS_NONE;

							nSequence = eSeqStep.SEQ_NONE;
						}
						break;

						// Pilot off sends only the pilot write and waits up to 5 s for the pilot
						// reading to drop to 0.
						case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_START:
						//PILOT LASER OFF
						SetData(csWriteCOH.PILOT_LASER, 0);

						//Start Time
						prevTime = DateTime.Now;

						nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_CHK;
						break;

						case eSeqStep.SEQ_LASER_PILOT_LASER_OFF_CHK:
						//Time Check
						ts = DateTime.Now.Subtract(prevTime);
						if (ts.TotalMilliseconds > nTimeOut * 1000)
						{
							nLaserStatus = eLaserStatus.STATUS_LASER_ERROR;

							nSequence = eSeqStep.SEQ_NONE;
						}
						if (ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 0)
						{
							nLaserStatus = eLaserStatus.STATUS_NONE;

							nSequence = eSeqStep.SEQ_NONE;
						}
						break;




						// Steps with no case here, such as the REQUEST steps, end the sequence at
						// once.
						default:

						nSequence = eSeqStep.SEQ_NONE;
						break;
					}
				}
				catch
				{

				}
			}
		}

		public bool GetConnected()
		{
			return IsConnect;
		}

		/// <summary>
		/// One-slot write queue holding the pending write's key (100 + index), or 0 when empty;
		/// SetData fills it and CoherentReceive clears it on the write's reply.
		/// </summary>
		public int nWriteCmd = 0;
		/// <summary>
		/// Returns the pending key when its node exists, else 0; ThreadCoherent treats nonzero as a
		/// write to send.
		/// </summary>
		public int IsExistWriteNode()
		{
			if (nWriteCmd != 0)
			{
				if (WriteNode[nWriteCmd - 100].nExist == 1)
				{
					return nWriteCmd;
				}
			}

			return 0;
		}

		/// <summary>
		/// Builds the text for write index nNodeNo (key minus 100). Indexes 1 and 2 append 1 when
		/// the stored setting is 1 and 0 otherwise; an index outside 0 to 4 yields an empty string.
		/// </summary>
		public string GetWriteCommand(int nNodeNo)
		{
			string strCommand = "";

			switch (nNodeNo)
			{

				case 0:
				strCommand = WriteNode[csWriteCOH.SYSTEM_START].strNodeName;
				break;

				case 1:
				strCommand = WriteNode[csWriteCOH.LASER_START].strNodeName +
					(WriteNode[csWriteCOH.LASER_START].nSettingValue == 1 ? "1" : "0") + CRLF;
				break;

				case 2:
				strCommand = WriteNode[csWriteCOH.PILOT_LASER].strNodeName +
					(WriteNode[csWriteCOH.PILOT_LASER].nSettingValue == 1 ? "1" : "0") + CRLF;
				break;

				case 3:
				strCommand = WriteNode[csWriteCOH.LASER_RESET].strNodeName;
				break;

				// Setting 1 sends 2 and any other setting sends 1, matching the receive side,
				// where 2 reads as REMOTE and 1 as LOCAL.
				case 4:
				strCommand = WriteNode[csWriteCOH.CONTROL_MODE].strNodeName +
					(WriteNode[csWriteCOH.CONTROL_MODE].nSettingValue == 1 ? "2" : "1") + CRLF;
				break;
			}


			return strCommand;
		}

		/// <summary>
		/// Returns 1 when the on sequence was started and 0 when another sequence is still running;
		/// the result arrives later through GetLaserStatus.
		/// </summary>
		public int LaserOn()
		{
			if (nSequence != eSeqStep.SEQ_NONE)
				return 0;

			nSequence = eSeqStep.SEQ_LASER_ON_START;

			return 1;
		}

		public int LaserOff()
		{
			if (nSequence != eSeqStep.SEQ_NONE)
				return 0;

			nSequence = eSeqStep.SEQ_LASER_OFF_START;

			return 1;
		}

		public int PilotLaserOn()
		{
			if (nSequence != eSeqStep.SEQ_NONE)
				return 0;

			nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_ON_START;

			return 1;
		}

		public int PilotLaserOff()
		{
			if (nSequence != eSeqStep.SEQ_NONE)
				return 0;

			nSequence = eSeqStep.SEQ_LASER_PILOT_LASER_OFF_START;

			return 1;
		}

		public eLaserStatus GetLaserStatus()
		{
			return nLaserStatus;
		}

		/// <summary>
		/// Returns the scaled dRet values of the center and ring power entries, 0 until the first
		/// power reply is parsed.
		/// </summary>
		public void GetLaserPower(out List<double> lsPower)
		{
			lsPower = new List<double>();

			lsPower.Add(ReadNode[csReadCOH.LASER_POWER_CENTER].dRet);
			lsPower.Add(ReadNode[csReadCOH.LASER_POWER_RING].dRet);
		}

		/// <summary>
		/// Clears only the reported status; nothing is sent to the laser and a running sequence is
		/// left as it is.
		/// </summary>
		public bool ResetFault()
		{
			nLaserStatus = eLaserStatus.STATUS_NONE;
			return true;
		}

		/// <summary>
		/// Queues a write: returns 2 when the node is not defined, 3 while another write waits for
		/// its reply, and 1 once the value and key are stored. The value is sent only when
		/// ThreadCoherent next finds the link idle.
		/// </summary>
		public int SetData(int nTarget, int value)
		{
			if (WriteNode[nTarget].nExist != 1)
				return 2;

			if (nWriteCmd != 0)
				return 3;

			try
			{
				WriteNode[nTarget].nSettingValue = value;
				nWriteCmd = WriteNode[nTarget].nKey;

			}
			catch (Exception ex)
			{
				Logger.E("Coherent Laser", string.Format("[Laser] Coherent Laser Communication SetData Fail;{0}", ex.Message), "SetData");
			}

			return 1;
		}

		/// <summary>
		/// Targets 0 to 99 are answered from ReadNode by node type; 100 and up map a write node to
		/// the reading that confirms it. Undefined nodes, and indexes outside both tables caught
		/// below, give Not Exist.
		/// </summary>
		public string GetData(int nTarget)
		{
			string strRtn = "Not Exist";

			try
			{
				int nReadNo;
				if (nTarget >= 0 && nTarget < 100)
				{
					nReadNo = nTarget;
					if (ReadNode[nReadNo].nExist != 1) return strRtn;

					switch (ReadNode[nReadNo].nNodeType)
					{
						case (byte)NODETYPE.BOOL:
						strRtn = ReadNode[nReadNo].nRet == 1 ? "1" : "0";
						break;
						case (byte)NODETYPE.STRING:
						strRtn = ReadNode[nReadNo].strRet;
						break;
						default:  //double
						strRtn = ReadNode[nReadNo].strRet;
						break;
					}
				}

				else
				{
					// Readback: 100 reports the supply state, 101 emission, 102 pilot beam, 104
					// REMOTE as 1; 103, the reset, always reports 0.
					nReadNo = nTarget - 100;

					if (WriteNode[nReadNo].nExist != 1) return strRtn;


					if (nReadNo == 0) strRtn = ReadNode[csReadCOH.MAINS_STATUS].nRet == 1 ? "1" : "0";
					else if (nReadNo == 1) strRtn = ReadNode[csReadCOH.EMS_STATUS].nRet == 1 ? "1" : "0";
					else if (nReadNo == 2) strRtn = ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 1 ? "1" : "0";
					else if (nReadNo == 4) strRtn = ReadNode[csReadCOH.CONTROL_MODE].strRet == "REMOTE" ? "1" : "0";
					else strRtn = "0";

				}
			}

			catch (Exception)
			{
			}

			return strRtn;
		}

		public void ResetLaserStatus()
		{
			nLaserStatus = eLaserStatus.STATUS_NONE;
		}

		public void GetLaserPower(out double power1, out double power2)
		{
			power1 = ReadNode[csReadCOH.LASER_POWER_CENTER].dRet;
			power2 = ReadNode[csReadCOH.LASER_POWER_RING].dRet;
		}

		/// <summary>
		/// Every output is set to 0; the polling here provides none of these readings.
		/// </summary>
		public void GetLaserCoolingStatus(
			out double PressureDiff,
			out double ReturnPressure,
			out double CCB_PressureOut_Ext,
			out double CCB_PressureIn_Ext,
			out double CCB_TempWaterIn_Ext,
			out double CCB_PWM_X30_MV,
			out double CCB_TempTank_Set_Tracking,
			out double CCB_TempCoolingWater,
			out double CCB_PressurePump,
			out double CCB_FC_MaxFrequency,
			out double CCB_FC_FrequencyPump,
			out double TEMP_X80,
			out double PRES_X90,
			out UInt16 SPEED_PAN)
		{
			//Cooling Status
			CCB_TempCoolingWater = 0;
			CCB_TempTank_Set_Tracking = 0;
			CCB_PWM_X30_MV = 0;
			CCB_TempWaterIn_Ext = 0;
			CCB_PressureIn_Ext = 0;
			CCB_PressureOut_Ext = 0;
			ReturnPressure = 0;
			PressureDiff = 0;
			// Signal Tower.
			PRES_X90 = 0;
			TEMP_X80 = 0;
			// Inverter.
			CCB_FC_FrequencyPump = 0;
			CCB_FC_MaxFrequency = 0;
			CCB_PressurePump = 0;
			// Fan Status.
			SPEED_PAN = 0;

		}

		public bool GetLaserError()
		{
			return ReadNode[csReadCOH.ERROR_STATUS].nRet == 1 ? true : false;
		}
		/// <summary>
		/// Interface members without a matching reading return fixed values; the lock guards no
		/// data they read.
		/// </summary>
		public bool GetExternalActivation()
		{
			lock (readNodeLock)
			{
				return false;
			}
		}

		public bool GetLaserIsOn()
		{
			lock (readNodeLock)
			{
				return ReadNode[csReadCOH.EMS_STATUS].nRet == 1 ? true : false;
			}
		}

		public bool GetLaserAssigned()
		{
			lock (readNodeLock)
			{
				return false;
			}
		}

		public bool GetLaserReady()
		{
			lock (readNodeLock)
			{
				// Ready here means the main supply reading is on, not that emission is enabled.
				return ReadNode[csReadCOH.MAINS_STATUS].nRet == 1 ? true : false;
			}
		}

		public bool GetProgramActive()
		{
			lock (readNodeLock)
			{
				return false;
			}
		}

		public bool GetProgramCompleted()
		{
			lock (readNodeLock)
			{
				return false;
			}
		}

		public bool GetProgramCancelled()
		{
			lock (readNodeLock)
			{
				return false;
			}
		}

		public int GetProgramNo()
		{
			lock (readNodeLock)
			{
				return -1;
			}
		}

		public int GetProgramLineNo()
		{
			lock (readNodeLock)
			{
				return -1;
			}
		}

		public int SetExternalActivation(bool bOn)
		{
			return 0;
		}

		public int SetLaserReset(bool bOn)
		{
			return 0;
		}

		/// <summary>
		/// Starts the on or off sequence and returns 0 whether or not it was accepted.
		/// </summary>
		public int SetLaserOn(bool bOn)
		{
			if (bOn)
				LaserOn();
			else
				LaserOff();

			return 0;
		}

		public int SetRequestLaser(bool bOn)
		{
			return 0;
		}

		public int SetProgramStartDynamic(bool bOn)
		{
			return 0;
		}

		public int SetProgramStop(bool bOn)
		{
			return 0;
		}

		public int SetProgramNo(int no)
		{
			return 0;
		}

		public bool GetInitCommunication()
		{
			return ReadNode[csReadCOH.INIT_COMMUNICATION].nRet == 1 ? true : false;
		}

		public bool GetEmissionStatus()
		{
			return ReadNode[csReadCOH.EMS_STATUS].nRet == 1 ? true : false;
		}

		public bool GetWariningStatus()
		{
			return ReadNode[csReadCOH.WARNING_STATUS].nRet == 1 ? true : false;
		}

		public bool GetPilotLaserStatus()
		{
			return ReadNode[csReadCOH.PILOT_LASER_STATE].nRet == 1 ? true : false;
		}

		/// <summary>
		/// Holds LOCAL, REMOTE or INVALID MODE once the mode has been polled.
		/// </summary>
		public string GetControlMode()
		{
			return ReadNode[csReadCOH.CONTROL_MODE].strRet;
		}

		public string GetPowerCenter()
		{
			return ReadNode[csReadCOH.LASER_POWER_CENTER].strRet;
		}

		public string GetPowerRing()
		{
			return ReadNode[csReadCOH.LASER_POWER_RING].strRet;
		}

		/// <summary>
		/// These report the last value queued through SetData, not a reading from the device.
		/// </summary>
		public bool GetStartLaserSetBitStatus()
		{
			return WriteNode[csWriteCOH.SYSTEM_START].nSettingValue == 1 ? true : false;
		}

		public bool GetLaserStartSetBitStatus()
		{
			return WriteNode[csWriteCOH.LASER_START].nSettingValue == 1 ? true : false;
		}

		public bool GetPilotLaserSetBitStatus()
		{
			return WriteNode[csWriteCOH.PILOT_LASER].nSettingValue == 1 ? true : false;
		}

		public bool GetLaserResetSetBitStatus()
		{
			return WriteNode[csWriteCOH.LASER_RESET].nSettingValue == 1 ? true : false;
		}

		public bool GetControlModeSetStatus()
		{
			return WriteNode[csWriteCOH.CONTROL_MODE].nSettingValue == 1 ? true : false;
		}
	}
}
