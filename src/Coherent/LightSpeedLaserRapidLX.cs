/*
 * Drives a laser over TCP with text commands and parses its key=value status dump into properties.
 * LaserRapidLXTcp sends each command and waits up to a timeout for a reply. It latches a
 * communication-error flag from its socket close and error events; once latched, every command
 * returns an error code or null without sending until OnInit clears it. LaserRapidLX wraps the
 * connection as a Device: each call needs activation, in simulation most setters only record the
 * value, and otherwise they forward to the connection. Properties read from hardware change only
 * when UpdateStatus parses a fresh status reply.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using AuroraDeviceCommon.Utils;
using System.Net.Sockets;

namespace TalnoTec.Coherent
{
    /// <summary>
    /// Starts with a new SocketConnConfig, so ConnConfig is not null on a fresh instance.
    /// </summary>
    internal class LaserRapidLXConfig : IDeviceConfig
    {
        public LaserRapidLXConfig()
        {
            ConnConfig = new SocketConnConfig();
        }

        public static LaserRapidLXConfig GetDefaultConfig()
        {
            return new LaserRapidLXConfig();
        }

        public IConnConfig ConnConfig { get; set; }
    }

    internal class LaserRapidLXTcp : SocketConn
    {
        /// <summary>
        /// Latched true by the close and error events and checked by every command before sending.
        /// OnInit clears it, and OnClose clears it only when the socket is already disconnected.
        /// </summary>
        internal bool _IsCommError = false;

        internal LaserRapidLXTcp(string deviceId, bool isSimul = false) :
            base(deviceId, isSimul, SocketProtocol.Tcp, null)
        {
            CloseEvent += OnForcedCloseEvent;
            ErrorEvent += OnExceptionEvent;
        }

        private void OnExceptionEvent(object sender, Exception e)
        {
            _IsCommError = true;
        }

        private void OnForcedCloseEvent(object sender, string e)
        {
            _IsCommError = true;
        }

        /// <summary>
        /// Clears the latch before connecting, so a new attempt is not blocked by an earlier error.
        /// </summary>
        public int OnInit(IConnConfig config)
        {
            _IsCommError = false;
            return Connect(config as SocketConnConfig);
        }

        /// <summary>
        /// When still connected, it closes the socket and leaves the latch as it is; the next
        /// OnInit clears it.
        /// </summary>
        public int OnClose()
        {
            if (IsConnected())
            {
                return Close();
            }
            else
            {
                _IsCommError = false;
                return (int)ErrorConst.None;
            }
        }

        /// <summary>
        /// Both overrides do nothing; errors reach this class only through the CloseEvent and
        /// ErrorEvent handlers subscribed in the constructor.
        /// </summary>
        protected override void OnClose(object sender, AsyncSocketConnectionEventArgs e)
        { }

        protected override void OnError(object sender, AsyncSocketErrorEventArgs e)
        { }

        internal int SetAlarmReset()
        {
            if (_IsCommError) return (int)ErrorConst.NetErrorSendCommand;
            //.. SetAlarmReset does not allow reset of errors when in Emission ON Mode! Errors must be cleared first, then Emission ON performed.
            return SendAndRecieve("FACK=1", out var rev, 2000);
        }

        internal string GetStatus()
        {
            if (_IsCommError) return null;
            // The status query is the only command here sent with CR LF. The reply bytes are
            // decoded with Encoding.Default, and a nonzero result from SendAndRecieve yields null.
            if (SendAndRecieve("?ALL\r\n", out var rev, 2000) == 0)
            {
                return Encoding.Default.GetString(rev);
            }
            return null;
        }

        internal int SetEmission(bool bEmission)
        {
            if (_IsCommError) return (int)ErrorConst.NetErrorSendCommand;
            return SendAndRecieve(bEmission ? "START" : "STOP", out var rev, 2000);
        }

        internal int SetPower(double dPower)
        {
            if (_IsCommError) return (int)ErrorConst.NetErrorSendCommand;
            // Invariant culture with one decimal keeps a dot separator: 12.345 becomes RL=12.3.
            return SendAndRecieve(string.Format(CultureInfo.InvariantCulture, "RL={0:0.0}", dPower), out var rev, 2000);
        }

        internal int SetTrigger(int iTrigger)
        {
            if (_IsCommError) return (int)ErrorConst.NetErrorSendCommand;
            return SendAndRecieve(string.Format("PM={0}", iTrigger), out var rev, 2000);
        }

        internal int SetBurst(int iBurst)
        {
            if (_IsCommError) return (int)ErrorConst.NetErrorSendCommand;
            return SendAndRecieve(string.Format("BURST={0}", iBurst), out var rev, 2000);
        }

        internal int SetRepRate(int iRepRate)
        {
            if (_IsCommError) return (int)ErrorConst.NetErrorSendCommand;
            return SendAndRecieve(string.Format("RRAMPSET={0}", iRepRate), out var rev, 2000);
        }

        /// <summary>
        /// Waits for incoming data without sending a command; returns null on a receive error or
        /// when the latch is set.
        /// </summary>
        internal string GetData()
        {
            if (_IsCommError) return null;
            if (Recieve(out var rev, 2000) == 0)
            {
                return Encoding.Default.GetString(rev);
            }
            return null;
        }
    }

    /// <summary>
    /// Device wrapper whose public properties hold the laser's last parsed status; in simulation
    /// the setters write them directly.
    /// </summary>
    public class LaserRapidLX : Device
    {
        private LaserRapidLXTcp _LaserRapidLX;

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

        public LaserRapidLX(string deviceId, bool isSimul) : base()
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
            _LaserRapidLX = new LaserRapidLXTcp(deviceId, isSimul);
        }

        /// <summary>
        /// In simulation, activation succeeds without opening the socket.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            if (IsSimul) return (int)ErrorConst.None;
            return _LaserRapidLX.OnInit(config.ConnConfig);
        }

        protected override int DoDeactivate()
        {
            return _LaserRapidLX.OnClose();
        }

        /// <summary>
        /// Copies the latched flag into the base IsCommError on each call; an inactive device
        /// reports not connected without reading the flag.
        /// </summary>
        public bool IsConnected()
        {
            if (!IsActivated)
            {
                return false;
            }

            IsCommError = _LaserRapidLX._IsCommError;

            return !IsCommError;
        }

        /// <summary>
        /// Needs activation; in simulation it succeeds and changes nothing.
        /// </summary>
        public int SetAlarmReset()
        {
            if (!IsActivated)
            {
                return (int)ErrorConst.NetErrorSendCommand;
            }

            if (IsSimul)
            {
                return (int)ErrorConst.None;
            }

            return _LaserRapidLX.SetAlarmReset();
        }

        /// <summary>
        /// In real mode State is not changed here; it follows the STATE field on the next
        /// UpdateStatus, as the other properties do after their setters.
        /// </summary>
        public int SetEmission(bool bEmission)
        {
            if (!IsActivated)
            {
                return (int)ErrorConst.NetErrorSendCommand;
            }

            if (IsSimul)
            {
                State = bEmission;
                return (int)ErrorConst.None;
            }

            return _LaserRapidLX.SetEmission(bEmission);
        }

        public int SetPower(double dPower)
        {
            if (!IsActivated)
            {
                return (int)ErrorConst.NetErrorSendCommand;
            }

            if (IsSimul)
            {
                Power = dPower;
                return (int)ErrorConst.None;
            }

            return _LaserRapidLX.SetPower(dPower);
        }

        public int SetRepRate(int iRepRate)
        {
            if (!IsActivated)
            {
                return (int)ErrorConst.NetErrorSendCommand;
            }

            if (IsSimul)
            {
                RepRate = iRepRate;
                return (int)ErrorConst.None;
            }

            return _LaserRapidLX.SetRepRate(iRepRate);
        }

        public int SetBurst(int iBurst)
        {
            if (!IsActivated)
            {
                return (int)ErrorConst.NetErrorSendCommand;
            }

            if (IsSimul)
            {
                Burst = iBurst;
                return (int)ErrorConst.None;
            }

            return _LaserRapidLX.SetBurst(iBurst);
        }

        public int SetTrigger(int iTrigger)
        {
            if (!IsActivated)
            {
                return (int)ErrorConst.NetErrorSendCommand;
            }

            if (IsSimul)
            {
                Trigger = iTrigger;
                return (int)ErrorConst.None;
            }

            return _LaserRapidLX.SetTrigger(iTrigger);
        }

        /// <summary>
        /// Parses the ?ALL reply line by line. Splitting on CR leaves the LF of each CR LF at the
        /// start of the next piece, so the keys carry a leading \n; the first piece has no LF and
        /// matches no case. Only the first two parts of the split on = are used, unknown keys are
        /// ignored, and an unparsable value keeps the old property.
        /// </summary>
        public void UpdateStatus()
        {
            if (!IsActivated)
            {
                return;
            }

            string status = _LaserRapidLX.GetStatus();
            if (status == null)
            {
                return;
            }

            // Example: a reply containing \r\nRL=12.5 yields the piece \nRL=12.5, with name \nRL
            // and value 12.5, so Power becomes 12.5.
            string[] data_arr = status.Split('\r');
            for (int i = 0; i < data_arr.Count(); ++i)
            {
                string[] temp_arr = data_arr[i].Split('=');
                if (temp_arr.Count() < 2)
                {
                    continue;
                }

                string Name = temp_arr[0];
                string Value = temp_arr[1];
                // Returning instead of skipping leaves keys later in the reply at their old
                // values, while earlier keys are already updated.
                if (Value.Length > 20) //Sometimes data length changes, insert this to prevent index out of bound error. There may be better way.
                {
                    return;
                }

                switch (Name)
                {
                    case "\nBURST":
                        if (int.TryParse(Value, out var out_burst)) Burst = out_burst;
                        break;
                    case "\nF":
                        Fault = Value;
                        break;
                    case "\nW":
                        Warning = Value;
                        break;
                    case "\nWF":
                        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var out_flow)) Flow = out_flow;
                        break;
                    case "\nSH":
                        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var out_seedertime)) SeederTime = out_seedertime;
                        break;
                    case "\nHH":
                        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var out_headtime)) HeadTime = out_headtime;
                        break;
                    case "\nRL":
                        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var out_RL)) Power = out_RL;
                        break;
                    case "\nPD4P":
                        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var out_ps)) MonitorSeed = out_ps;
                        break;
                    case "\nPOUT":
                        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var out_pm)) MonitorPower = out_pm;
                        break;
                    case "\nRRAMPSET":
                        if (int.TryParse(Value, out var out_rep)) RepRate = out_rep;
                        break;
                    case "\nPM":
                        if (int.TryParse(Value, out var out_pm_mode)) Trigger = out_pm_mode;
                        break;
                    case "\nSTATE":
                        // Only a value of exactly 1 means emission on; any other number sets State
                        // false.
                        if (int.TryParse(Value, out var out_state)) State = out_state == 1;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
