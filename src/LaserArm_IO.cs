/*
 * Drives a laser through single digital input and output bits of an IODevice that is passed in.
 * Commands write one output bit. Status queries read the whole input or output array and pick out
 * one bit. Open activates the board if needed and starts a polling thread. Every 300 ms, that
 * thread copies the LASER_START output onto the LASER_READY output until the unit reports
 * disconnected, and DisConnect closes the unit and joins the thread. LaserOn and LaserOff step
 * through the emergency-stop, emission-ready and start bits with fixed 500 ms pauses. Success is 0
 * and every failure is -4000000; in simulation mode most calls skip the hardware.
 */
using System;
using System.Linq;
using AuroraIO;
using AuroraIO.Vendor.PAIX;

namespace TalnoTec
{
    /// <summary>
    /// Implements ILaser with the PC-side bit tables PAIXIO.ePCDIAddress and PAIXIO.ePCDOAddress;
    /// each enum value is used directly as an array index or bit number.
    /// </summary>
    internal class LaserArm_IO : ILaser
    {
        /// <summary>
        /// When true, Open, DisConnect and the private bit helpers return at once, and the public
        /// status getters return false.
        /// </summary>
        bool _IsSimul = false;
        int _Status = 0;
        double _OperatingPower = 0.0;
        /// <summary>
        /// The board is supplied by the caller and not created here; all reads and writes go
        /// through its _iOUnit member.
        /// </summary>
        IODevice _IO;

        // Alarm, Warning
        public bool IsEmissionReady { get;set; }
        public bool HasAlarm { get;set; }
        double _RepetitionRate = 0.0;
        /// <summary>
        /// deviceid is accepted but not stored by this class.
        /// </summary>
        public LaserArm_IO(string deviceid, bool isSimul, IODevice  IO_Board)
        {
            _IsSimul = isSimul;
            bPilotLaserOnCmd = false;
            _IO = IO_Board;
        }

        bool bPilotLaserOnCmd;
        bool bLaserEmissionReadyOnCmd;

        /// <summary>
        /// Replaced with a new thread on each successful Open; DisConnect waits on it.
        /// </summary>
        System.Threading.Thread m_threadUpdateLaserStatus = null;

        /// <summary>
        /// Laser 통신 접속
        /// </summary>
        /// <returns>통신 상태  =0:OK   !=0:NG</returns>
        public int Open(LaserConfig Config)
        {
            // 시뮬 모드 같은경우 예외처리
            if (_IsSimul)
            {
                return 0;
            }

            // Stays 0 when the board is already activated, so the polling thread still starts in
            // that case.
            int rtnVal = 0;

            //PAIX IO 초기화설정
            if (!_IO.IsActivated)
                rtnVal = _IO.Activate();

            if (rtnVal == 0)
            {
                // A 100 ms pause after activation, before the first poll.
                System.Threading.Thread.Sleep(100);
                // A new Thread is a foreground thread unless IsBackground is set, so it keeps the
                // process alive until GetConnected turns false.
                m_threadUpdateLaserStatus = new System.Threading.Thread(UpdateLaserStatus);
                m_threadUpdateLaserStatus.Start();
                return rtnVal;
            }
            else
                return -4000000;
        }

        /// <summary>
        /// Laser 통신 접속해제
        /// </summary>
        public void DisConnect()
        {
            if (_IsSimul)
            {
                return;
            }
            // If the unit is already disconnected, nothing is closed and the thread is not joined.
            if (_IO._iOUnit.IsConnected())
            {
                _IO._iOUnit.Close();
                if (m_threadUpdateLaserStatus != null)
                {
                    // The polling loop exits by itself once the unit reports disconnected, so
                    // closing the unit first ends it within one 300 ms pass.
                    m_threadUpdateLaserStatus.Join();
                }
            }
        }
        /// <summary>
        /// 레이져 Emmision ON 
        /// </summary>
        /// <returns>0:OK  !0:NG</returns>
        public int LaserOn()
        {
            bool bValue = false;
            int Result = 0;

                // The EM_STOP input must read true to go on. A failed read also yields false, so
                // an I/O error is reported the same way as an open stop chain.
                GetLaserDIStatus(PAIXIO.ePCDIAddress.EM_STOP, out bValue);
                if (bValue == true)
                {
                    Result = SetLaserDOCommand(PAIXIO.ePCDOAddress.EMISSION_READY_ON, true) == true ? 0 : -4000000;
                }
                else
                    return -4000000;
                // Waits 500 ms after raising EMISSION_READY_ON before checking the EMISSION_READY
                // answer.
                System.Threading.Thread.Sleep(500);
                GetLaserDIStatus(PAIXIO.ePCDIAddress.EMISSION_READY, out bValue);
                if (bValue == true)
                {
                    Result = SetLaserDOCommand(PAIXIO.ePCDOAddress.LASER_START, true) == true ? 0 : -4000000;
                }
                else
                    return -4000000;

                System.Threading.Thread.Sleep(500);
                // The return value comes only from the EMISSION_ON input, read after a second 500
                // ms wait, so a successful call takes at least about one second.
                GetLaserDIStatus(PAIXIO.ePCDIAddress.EMISSION_ON, out bValue);
                if (bValue == true)
                {
                    return 0;
                }
                else
                    return -4000000;

        }

        /// <summary>
        /// 레이져 Emmision OFF 
        /// </summary>
        /// <returns>0:OK  !0:NG</returns>
        public int LaserOff()
        {
            int Result = 0;
            bool bValue = false;
      
                // The same EM_STOP gate as LaserOn; if it reads false, no output is changed.
                GetLaserDIStatus(PAIXIO.ePCDIAddress.EM_STOP, out bValue);
                if (bValue == true)
                {
                    // Lowers the bits in the reverse of the order LaserOn raised them:
                    // EMISSION_READY_ON first, then LASER_START 500 ms later.
                    Result = SetLaserDOCommand(PAIXIO.ePCDOAddress.EMISSION_READY_ON, false) == true ? 0 : -4000000;
                    System.Threading.Thread.Sleep(500);
                    Result = SetLaserDOCommand(PAIXIO.ePCDOAddress.LASER_START, false) == true ? 0 : -4000000;
                }
                else
                    return -4000000;
            // Returns the outcome of the LASER_START write.
            return Result;
        }

        public int PilotLaserOn()
        {
            // Writes the pilot output with no input checks; in simulation this reports success.
            return SetLaserDOCommand(PAIXIO.ePCDOAddress.PILOT_LASER_START, true) == true ? 0 : -4000000;
        }

        public int PilotLaserOff()
        {
            return SetLaserDOCommand(PAIXIO.ePCDOAddress.PILOT_LASER_START, false) == true ? 0 : -4000000;
        }

        public bool GetConnected()
        {
            // Not guarded by the simulation flag, so it always queries the unit; the polling loop
            // uses it as its exit condition.
            return _IO._iOUnit.IsConnected();
        }

        public int SetData(int nTarget, int value)
        {
            return 0;
        }

        public string GetData(int nTarget)
        {
            return "";
        }

        /// <summary>
        /// Run a thread.
        /// </summary>
        private void UpdateLaserStatus()
        {
            // The result of GetLaserAllStatus is ignored, so a failed read does not stop the loop;
            // only a disconnect does.
            while (GetConnected())
            {
                System.Threading.Thread.Sleep(300);
                GetLaserAllStatus();
            }
        }

        /// <summary>
        /// 레이저 통신 초기화 상태 검출
        /// </summary>
        /// <returns>True : Communication O , False : Communication X</returns>
        public bool GetInitCommunication()
        {
            return true;
        }

        /// <summary>
        /// //레이져 Emmision 상태 검출
        /// </summary>
        /// <returns>Emmision ON : True, Emmision OFF : False</returns>
        public bool GetEmissionStatus()
        {
            if (_IsSimul) return false; 
                bool bValue;
                // A failed read leaves bValue false, so an I/O error reads as emission off.
                GetLaserDIStatus(PAIXIO.ePCDIAddress.EMISSION_ON, out bValue);
                return bValue;
        }


        
        public bool GetLaserReady()
        {
            if (_IsSimul) return false; 

            bool bValue = false;
            // Ready is taken from the commanded LASER_START output and not from an input;
            // GetLaserAllStatus relies on this value.
            GetLaserDoStatus(PAIXIO.ePCDOAddress.LASER_START, out bValue);
            return bValue;
        }


        public bool GetLaserError()
        {
            if (_IsSimul) return false;

            bool bValue;
            GetLaserDIStatus(PAIXIO.ePCDIAddress.LASER_ERROR, out bValue);
            return bValue;
        }

        /// <summary>
        /// warning
        /// </summary>
        /// <returns></returns>
        public bool GetWariningStatus()
        {
            if (_IsSimul) return false; 
                bool bValue;
                GetLaserDIStatus(PAIXIO.ePCDIAddress.WARNING_ON, out bValue);
                return bValue;
        }

        public bool GetPilotLaserStatus()
        {
            if (_IsSimul) return false; 
                bool bValue;
                // Pilot state is read back from the output bit that PilotLaserOn writes, not from
                // a laser input.
                GetLaserDoStatus(PAIXIO.ePCDOAddress.PILOT_LASER_START, out bValue);
                return bValue;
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

        /// <summary>
        /// Start Laser SetBt
        /// </summary>
        /// <returns></returns>
        public bool GetStartLaserSetBitStatus()
        {
            if (_IsSimul) return false;             
                return false;
        }

        public bool GetLaserStartSetBitStatus()
        {
            if (_IsSimul) return false;             
                bool bValue;
                GetLaserDoStatus(PAIXIO.ePCDOAddress.LASER_START, out bValue);
                return bValue;
        }

        /// <summary>
        /// Pilot Laser SetBt
        /// </summary>
        /// <returns></returns>
        public bool GetPilotLaserSetBitStatus()
        {
            if (_IsSimul) return false;             
                bool bValue;
                GetLaserDoStatus(PAIXIO.ePCDOAddress.PILOT_LASER_START, out bValue);
                return bValue;
        }

        /// <summary>
        /// Laser Reset SetBt
        /// </summary>
        /// <returns></returns>
        public bool GetLaserResetSetBitStatus()
        {
            if (_IsSimul) return false;
                bool bValue;
                // Reads back the RESET_REQ output bit.
                GetLaserDoStatus(PAIXIO.ePCDOAddress.RESET_REQ, out bValue);
                return bValue;
        }

        /// <summary>
        /// Control Mode SetBt
        /// </summary>
        /// <returns></returns>
        public bool GetControlModeSetStatus()
        {
            return false;
        }

        #region PRIVATE FUNCTION
        ///
        /// LaserDI 1개 Bit 가져오기
        ///
        private bool GetLaserDIStatus(PAIXIO.ePCDIAddress addr, out bool bValue)
        {
            // Reads the full input array, sized by GetDICount, and indexes it by the numeric value
            // of addr. That value must be below the count, or the index throws
            // IndexOutOfRangeException. The return value reports whether the read succeeded; on
            // failure bValue is false, so callers that ignore the return value treat a failure as
            // false.
            if (_IsSimul)
            {
                // Simulation reports a successful read of a false bit.
                bValue = false;
                return true;
            }
            bool[] arrDataDI = new bool[Convert.ToInt32(_IO._iOUnit.GetDICount())];
            int Result = _IO._iOUnit.GetDiArray(ref arrDataDI);

            if (Result == 0)
            {
                bValue = arrDataDI[Convert.ToInt32(addr)];
                return true;
            }
            else
            {
                bValue = false;
                return false;
            }
        }


        /// <summary>
        /// Same pattern as GetLaserDIStatus over the output array sized by GetDOCount; used to read
        /// back bits this class has written.
        /// </summary>
        private bool GetLaserDoStatus(PAIXIO.ePCDOAddress addr, out bool bValue)
        {

            if (_IsSimul)
            {
                bValue = false;
                return true;
            }
            bool[] arrDataDO = new bool[Convert.ToInt32(_IO._iOUnit.GetDOCount())];  
            int Result = _IO._iOUnit.GetDoArray(ref arrDataDO);

            if (Result == 0)
            {
                bValue = arrDataDO[Convert.ToInt32(addr)];
                return true;
            }
            else
            {
                bValue = false;
                return false;
            }
        }

        /// <summary>
        /// On each poll, sets the LASER_READY output (an ePDOAddress bit) to match GetLaserReady,
        /// then reads the output array. Only the success of that read is returned.
        /// </summary>
        private bool GetLaserAllStatus()
        {
            if (_IsSimul)
            {                
                return true;
            }

            if (GetLaserReady())
                _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.LASER_READY), true);
            else
                _IO._iOUnit.WriteDoBit(Convert.ToInt32(PAIXIO.ePDOAddress.LASER_READY), false);

            bool[] arrDataDO = new bool[Convert.ToInt32(_IO._iOUnit.GetDICount())];
            int Result = _IO._iOUnit.GetDoArray(ref arrDataDO);

            if (Result == 0)
            {                
                return true;

            }
            else
            {                
                return false;
            }
        }

        ///
        /// Laser DO 제어 명령
        ///
        private bool SetLaserDOCommand(PAIXIO.ePCDOAddress addr, bool bSetValue)
        {
            // Writes one output bit numbered by the enum value; WriteDoBit returning 0 counts as
            // success. In simulation nothing is written and true is returned.
            if (_IsSimul)
            {
                return true;
            }
            int nRlt;
            nRlt = _IO._iOUnit.WriteDoBit(Convert.ToInt32(addr), bSetValue);
            if (nRlt == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion //PRIVATE FUNCTION

        /// <summary>
        /// Reads a named public property of obj through reflection. A null obj or a null or empty
        /// name throws ArgumentNullException, and a name that matches no property throws
        /// ArgumentException. Type.GetProperty matches the name case-sensitively and throws
        /// AmbiguousMatchException when several properties share it.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

            Type objType = obj.GetType();
            System.Reflection.PropertyInfo propInfo = objType.GetProperty(propertyName);
            if (propInfo == null) throw new ArgumentException("Property '" + propertyName + "' not found on type '" + objType.FullName + "'");

            return propInfo.GetValue(obj);
        }

    }
}
