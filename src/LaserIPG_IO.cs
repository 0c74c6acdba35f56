/*
 * Drives a laser by switching and reading single digital I/O bits on a shared board. Open
 * activates the board if it is not already active and starts a background poller that reads the
 * board every 300 ms while the unit reports connected. DisConnect closes the unit and waits for
 * that poller to end. LaserOn and LaserOff write output bits in a fixed order with 500 ms pauses
 * between them. The status getters find one bit by using the enum's integer value as an index into
 * an array read from the board. In simulation mode the board is never touched and fixed values are
 * returned.
 */
using Aurora.Api;
using AuroraIO.AJINEXTEK.AjinIO;
using Microsoft.Win32;
using System;
using System.Data;
using System.Threading;

namespace TalnoTec
{
    class LaserIPG_IO : ILaser
    {
        /// <summary>
        /// Set once in the constructor; when true, each helper below returns without calling the
        /// board.
        /// </summary>
        bool _IsSimul = false;
        int _Status = 0;
        double _OperatingPower = 0;
        double _RepetitionRate = 0.0;

        /// <summary>
        /// Shared board; its _iOUnit supplies the connection state, the array reads and the bit
        /// writes used throughout.
        /// </summary>
        AuroraIO.IODevice _IO;

        bool bPilotLaserOnCmd = false;
        bool bLaserEmissionReadyOnCmd = false;

        public bool IsEmissionReady { get; set; } = false;
        public bool HasAlarm { get; set; } = false;

        /// <summary>
        /// Stays null until Open succeeds, which is why DisConnect checks it before joining.
        /// </summary>
        Thread m_threadUpdateLaserStatus = null;

        #region Constructor/Destructor
        /// <summary>
        /// Only stores the board; activation is left to Open.
        /// </summary>
        public LaserIPG_IO(string deviceid, bool isSimul, AuroraIO.IODevice IO_Board)
        {
            _IsSimul = isSimul;
            bPilotLaserOnCmd = false;
            _IO = IO_Board;
        }
        #endregion

        #region Public interface
        /// <summary>
        /// Returns 0 on success or in simulation, and -4000000 when Activate returns nonzero. An
        /// already active board keeps res at 0 and skips activation. Config is not read, and each
        /// successful call starts another poller thread.
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (_IsSimul == true) return 0;

            int res = 0;
            if (!_IO.IsActivated)
                res = _IO.Activate();

            if (res == 0)
            {
                Thread.Sleep(100);
                m_threadUpdateLaserStatus = new Thread(new ThreadStart(UpdateLaserStatus));
                // The poller is a background thread, so it does not keep the process alive; it
                // ends when GetConnected turns false.
                m_threadUpdateLaserStatus.IsBackground = true;
                m_threadUpdateLaserStatus.Start();
                return res;
            }
            else
                return -4000000;
        }

        public void DisConnect()
        {
            if (_IsSimul == true) return;
            if (_IO._iOUnit.IsConnected() == true)
            {
                // Closes the shared I/O unit itself, so other users of the same board lose it too.
                // The poller's loop ends on the closed unit within one 300 ms pass.
                _IO._iOUnit.Close();
                if (m_threadUpdateLaserStatus != null)
                {
                    m_threadUpdateLaserStatus.Join();
                }
            }
        }


        /// <summary>
        /// Stops at the first failed write with -4000000 and does not lower the bits already
        /// raised. A full success takes about 1.5 s of pauses plus the final input read.
        /// </summary>
        public int LaserOn()
        {
            int res = SetLaserDOCommand(IOModuleInfo.eADOAddress.RLS_MONITOR_ON_CMD, true) ? 0 : -4000000;
            if (res != 0) return res;
            Thread.Sleep(500);
            res = SetLaserDOCommand(IOModuleInfo.eADOAddress.LTL_LASERFINALON, true) ? 0 : -4000000;
            if (res != 0) return res;
            Thread.Sleep(500);
            res = SetLaserDOCommand(IOModuleInfo.eADOAddress.LASER_START, true) ? 0 : -4000000;
            if (res != 0) return res;
            Thread.Sleep(500);
            bool bVal = false;
            // After start, the LASER_PRT input must read true. If it reads false or the read
            // fails, the whole sequence is rolled back and -4000000 is returned.
            res = GetLaserDIStatus(IOModuleInfo.eADIAddress.LASER_PRT, out bVal) && bVal ? 0 : -4000000;
            if (res != 0)
                LaserOff();

            return res;
        }

        /// <summary>
        /// Lowers the same three bits in reverse order. A failed write stops the sequence and
        /// leaves the later bits high. LaserOn ignores this result when it rolls back.
        /// </summary>
        public int LaserOff()
        {
            int res = SetLaserDOCommand(IOModuleInfo.eADOAddress.LASER_START, false) ? 0 : -4000000;
            if (res != 0) return res;
            Thread.Sleep(500);
            res = SetLaserDOCommand(IOModuleInfo.eADOAddress.LTL_LASERFINALON, false) ? 0 : -4000000;
            if (res != 0) return res;
            Thread.Sleep(500);
            res = SetLaserDOCommand(IOModuleInfo.eADOAddress.RLS_MONITOR_ON_CMD, false) ? 0 : -4000000;

            return res;
        }
        /// <summary>
        /// The pilot light is the LMA_OUT output bit; returns 0 or -4000000.
        /// </summary>
        public int PilotLaserOn()
        {
            return SetLaserDOCommand(IOModuleInfo.eADOAddress.LMA_OUT, true) ? 0 : -4000000;
        }
        public int PilotLaserOff()
        {
            return SetLaserDOCommand(IOModuleInfo.eADOAddress.LMA_OUT, false) ? 0 : -4000000;
        }
        /// <summary>
        /// Has no simulation guard and reads the unit directly; it is also the poller's loop
        /// condition.
        /// </summary>
        public bool GetConnected()
        {
            return _IO._iOUnit.IsConnected();
        }

        /// <summary>
        /// Accepts any target and does nothing.
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            return 0;
        }

        public string GetData(int nTarget)
        {
            return "";
        }

        /// <summary>
        /// Sleeps before each read, so the first poll comes 300 ms after start. The read's result
        /// is discarded and no state is kept.
        /// </summary>
        private void UpdateLaserStatus()
        {
            while (GetConnected())
            {
                Thread.Sleep(300);
                GetLaserAllStatus();
            }
        }

        public bool GetInitCommunication()
        {
            return true;
        }

        /// <summary>
        /// Each getter reads the whole input array for one bit. A failed read returns false, the
        /// same as a low bit.
        /// </summary>
        public bool GetEmissionStatus()
        {
            if (_IsSimul == true) return false;
            bool bVal = false;
            GetLaserDIStatus(IOModuleInfo.eADIAddress.LASER_EMISSION, out bVal);
            return bVal;
        }
        public bool GetLaserReady()
        {
            if (_IsSimul == true) return false;
            bool bVal = false;
            GetLaserDIStatus(IOModuleInfo.eADIAddress.RLS_MONITOR_ON_SUCCESS, out bVal);            
            return bVal;
        }

        /// <summary>
        /// Reports an error when the LASER_NORMAL input is low.
        /// </summary>
        public bool GetLaserError()
        {
            // A failed read leaves bVal false, so a read failure is reported as an error (true).
            if (_IsSimul == true) return false;
            bool bVal = false;
            GetLaserDIStatus(IOModuleInfo.eADIAddress.LASER_NORMAL, out bVal);
            return !bVal;
        }

        public bool GetWariningStatus()
        {
            if (_IsSimul == true) return false;
            bool bVal = false;
            GetLaserDIStatus(IOModuleInfo.eADIAddress.WARNING_SUCCESS, out bVal);
            return bVal;
        }

        /// <summary>
        /// Reads back the LMA_OUT output latch rather than an input, the same bit
        /// GetPilotLaserSetBitStatus reads.
        /// </summary>
        public bool GetPilotLaserStatus()
        {
            if (_IsSimul == true) return false;
            bool bVal = false;
            GetLaserDoStatus(IOModuleInfo.eADOAddress.LMA_OUT, out bVal);
            return bVal;
        }
        public string GetControlMode()
        {
            return "";
        }
        public string GetPowerCenter()
        {
            return "";
        }
        public string GetPowerRing()
        {
            return "";
        }
        public bool GetStartLaserSetBitStatus()
        {
            if (_IsSimul == true) return false;
            return false;
        }
        public bool GetLaserStartSetBitStatus()
        {
            if (_IsSimul == true) return false;
            bool bVal = false;
            // Reads the LTL_LASERFINALON output, not LASER_START.
            GetLaserDoStatus(IOModuleInfo.eADOAddress.LTL_LASERFINALON, out bVal);
            return bVal;
        }
        public bool GetPilotLaserSetBitStatus()
        {
            if (_IsSimul == true) return false;
            bool bVal = false;
            GetLaserDoStatus(IOModuleInfo.eADOAddress.LMA_OUT, out bVal);
            return bVal;
        }

        public bool GetLaserResetSetBitStatus()
        {
            if (_IsSimul == true) return false;
            bool bVal = false;
            GetLaserDoStatus(IOModuleInfo.eADOAddress.LASER_RESET_CMD, out bVal);
            return bVal;
        }


        public bool GetControlModeSetStatus()
        {
            return false;
        }
        #endregion
        #region Internal code
        /// <summary>
        /// Sizes the array from GetDICount and takes the bit at the enum's integer value. It
        /// returns false with bValue false when the read returns nonzero or the count is zero. In
        /// simulation it returns true with bValue false.
        /// </summary>
        private bool GetLaserDIStatus(IOModuleInfo.eADIAddress addr, out bool bValue)
        {
            if (_IsSimul == true)
            {
                bValue = false;
                return true;
            }
            bool[] iVal = new bool[Convert.ToInt32(_IO._iOUnit.GetDICount())];
            int res = _IO._iOUnit.GetDiArray(ref iVal);

            if (res == 0 && iVal.Length != 0)
            {
                // The enum value must be below the input count; otherwise indexing throws
                // IndexOutOfRangeException.
                bValue = iVal[Convert.ToInt32(addr)];
                return true;
            }
            else
            {
                bValue = false;
                return false;
            }
        }
        /// <summary>
        /// Same pattern as GetLaserDIStatus, but sized from GetDOCount and reading the output
        /// array.
        /// </summary>
        private bool GetLaserDoStatus(IOModuleInfo.eADOAddress addr, out bool bValue)
        {
            if (_IsSimul == true)
            {
                bValue = false;
                return true;
            }
            bool[] iVal = new bool[Convert.ToInt32(_IO._iOUnit.GetDOCount())];
            int res = _IO._iOUnit.GetDoArray(ref iVal);

            if (res == 0 && iVal.Length != 0)
            {
                bValue = iVal[Convert.ToInt32(addr)];
                return true;
            }
            else
            {
                bValue = false;
                return false;
            }
        }
        /// <summary>
        /// The poller's read: it reports only whether the array read returned 0 with a non-empty
        /// array, and stores nothing.
        /// </summary>
        private bool GetLaserAllStatus()
        {
            if (_IsSimul == true)
            {
                return true;
            }

            bool[] iVal = new bool[Convert.ToInt32(_IO._iOUnit.GetDICount())];
            int res = _IO._iOUnit.GetDoArray(ref iVal);

            if (res == 0 && iVal.Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Writes one output bit at the enum's integer index; any nonzero result code becomes
        /// false. In simulation it reports success without writing.
        /// </summary>
        private bool SetLaserDOCommand(IOModuleInfo.eADOAddress addr, bool bSetValue)
        {
            if (_IsSimul == true)
            {
                return true;
            }
            int res = _IO._iOUnit.WriteDoBit(Convert.ToInt32(addr), bSetValue);

            if (res == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Helpers
        /// <summary>
        /// Looks up a public instance property by name through reflection and returns its value. It
        /// throws ArgumentNullException for a null object or a null or empty name, and
        /// ArgumentException when the type has no such property.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            var type = obj.GetType();

            var propInfo = type.GetProperty(propertyName);
            if (propInfo == null)
                throw new ArgumentException("Property '" + propertyName + "' not found on type '" + type.FullName + "'");

            return propInfo.GetValue(obj);
        }

        #endregion
        #endregion


    }
}
