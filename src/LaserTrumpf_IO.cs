/*
 * Drives a laser through request and answer bits of an IODevice, using the PAIXIO.ePTDIAddress and
 * PAIXIO.ePTDOAddress tables. LaserOn raises a ready request and sets a program number 0 to 7 on
 * three output bits through SetProgBit. It then busy-waits up to 10 s for the ready answer, raises
 * the emission request and waits up to 10 s for that answer, lowering its requests on timeout.
 * LaserOff lowers emission, then lowers the ready request while ready or error is still reported.
 * Open starts a 300 ms polling thread that copies the emission-on answer onto the LASER_READY
 * output until disconnect. Success is 0 and every failure is -4000000.
 */
using System;
using System.Linq;
using AuroraIO;
using AuroraIO.Vendor.PAIX;

namespace TalnoTec
{
    internal class LaserTrumpf_IO : ILaser
    {
        bool _IsSimul = false;
        int _Status = 0;
        double _OperatingPower = 0.0;
        /// <summary>
        /// The key SetProgBit uses to fetch this device's LaserConfig when no program number is
        /// given.
        /// </summary>
        string _deviceId;
        /// <summary>
        /// The board is supplied by the caller; every bit read and write goes through its _iOUnit
        /// member.
        /// </summary>
        IODevice _IO;

        // Alarm, Warning
        public bool IsEmissionReady { get;set; }
        public bool HasAlarm { get;set; }

        double _RepetitionRate = 0.0;
        /// <summary>
        /// Only deviceid, the simulation flag and the board are kept; no hardware is touched until
        /// Open.
        /// </summary>
        public LaserTrumpf_IO(string deviceid, bool isSimul, IODevice  IO_Board)
        {
            _deviceId = deviceid;
            _IsSimul = isSimul;
            bPilotLaserOnCmd = false;
            _IO = IO_Board;
        }

        bool bPilotLaserOnCmd;
        bool bLaserEmissionReadyOnCmd;

        /// <summary>
        /// Replaced with a new thread on each successful Open and joined in DisConnect.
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

            // Activate is called only when the board is not yet active; otherwise rtnVal stays 0
            // and the polling thread starts anyway.
            int rtnVal = 0;

            //PAIX IO 초기화설정
            if (!_IO.IsActivated)
                rtnVal = _IO.Activate();

            if (rtnVal == 0)
            {
                System.Threading.Thread.Sleep(100);
                // A new Thread runs in the foreground unless IsBackground is set, so it keeps the
                // process alive until the unit disconnects.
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
            // When the unit already reports disconnected, nothing is closed and the thread is not
            // joined.
            if (_IO._iOUnit.IsConnected())
            {
                _IO._iOUnit.Close();
                if (m_threadUpdateLaserStatus != null)
                {
                    // The polling loop only ends on disconnect, so the unit is closed first and
                    // the loop then ends within one 300 ms pass.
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

            // The ready request comes first; if this write fails, the call returns before any
            // other bit is touched.
            int Result = SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_READY_REQ, true) == true ? 0 : -4000000;
            if (Result != 0) return Result;

            // 반복 주파수 설정이 필요할 경우
            System.Threading.Thread.Sleep(500);
            bool bVal= false;

            // An empty string makes SetProgBit take Program_No from the device configuration. A
            // non-numeric or out-of-range number returns -4000000 from here.
            Result = SetProgBit("");
            if (Result != 0) return Result;

            // 빔 리피트 준비 상태 확인(10초 이내 완료 되어야함, 미완료시 오류 리턴)
            TimeSpan ts;
            // The deadline is measured with DateTime.Now. The loop has no sleep, so it re-reads
            // the whole input array as fast as the board answers.
            DateTime ReadyStartTime = DateTime.Now;
            int Threshold_sec = 10;
            while (!bVal)
            {
                ts = DateTime.Now.Subtract(ReadyStartTime);
                // 10 s becomes 10000 ms; at 10001 ms elapsed the call gives up with -4000000 and
                // withdraws the ready request.
                if (ts.TotalMilliseconds > Threshold_sec * 1000)
                {
                    SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_READY_REQ, false);
                    return -4000000;
                }
                // A failed read leaves bVal false, so read errors keep the loop polling until the
                // timeout.
                GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_READY_RES, out bVal);
                if (bVal)
                    break;
            }

            // 광출력
            Result = SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_EMISSION_ON_REQ, true) == true ? 0 : -4000000;
            if (Result != 0) return Result;
            // The 10 s window for the emission answer starts only after this 500 ms pause.
            System.Threading.Thread.Sleep(500);
            ReadyStartTime = DateTime.Now;
            Threshold_sec = 10;
            bVal = false;
            // The same 10 s busy wait is used for the emission answer; on timeout both requests
            // are withdrawn.
            while (!bVal)
            {
                ts = DateTime.Now.Subtract(ReadyStartTime);
                if (ts.TotalMilliseconds > Threshold_sec * 1000)
                {
                    SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_EMISSION_ON_REQ, false);
                    SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_READY_REQ, false);
                    return -4000000;
                }
                GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_EMISSION_ON_RES, out bVal);
                if (bVal)
                    break;
            }
            // Result is 0 here, because every failing path above has already returned.
            return Result;
        }

        /// <summary>
        /// 레이져 Emmision OFF 
        /// </summary>
        /// <returns>0:OK  !0:NG</returns>
        public int LaserOff()
        {
            // The emission request is lowered first; a failed write stops the call with the ready
            // request untouched.
            int Result = SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_EMISSION_ON_REQ, false) == true ? 0 : -4000000;
            if (Result != 0) return Result;

            bool bOn = false;
            bool bError = false;
            System.Threading.Thread.Sleep(500);

            // 레이져 상태 확인
            Result = GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_READY_RES, out bOn) == true ? 0 : -4000000;
            if (Result != 0) return Result;
            Result = GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_ERROR, out bError) == true ? 0 : -4000000;
            // The ready request is lowered only when the laser still answers ready or reports an
            // error. Otherwise Result is the outcome of the error-input read.
            if (bOn || bError)
                Result = SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_READY_REQ, false) == true ? 0 : -4000000;

            return Result;
        }

        // e.g. PROG_No = "5"  == > binary '101' ==> PROG_BIT0 = 1, PROG_BIT1 = 0, PROG_BIT2 = 1
        public int SetProgBit(string PROG_No)
        {
            int PROG;
            // PROG_No 가 null 이면 현재 selected 된 Config 으로  동작
            if (PROG_No == null || PROG_No.Trim() == "")
            {
                // Fetches the configuration by _deviceId through the current WPF Application's
                // environment. The explicit cast throws InvalidCastException if that object is not
                // a LaserConfig.
                LaserConfig conf = (LaserConfig)(Aurora.ApplicationExt.AuroraEnv(System.Windows.Application.Current).DeviceManager.GetDeviceConfig(_deviceId));
                PROG_No = conf.Program_No;
            }

            
            // Only 0 to 7 fits in three bits. For example "9" parses but fails the range test, and
            // "abc" fails to parse; both reach the final -4000000.
            if (Int32.TryParse(PROG_No, out PROG))
            {
                if(PROG >=0 && PROG < 8)
                {
                    // For example, 6 is 0b110, which gives B0 false, B1 true and B2 true.
                    var B0 = (PROG & 0b0001) != 0 ? true : false;
                    var B1 = (PROG & 0b0010) != 0 ? true : false;
                    var B2 = (PROG & 0b0100) != 0 ? true : false;

                    // Bits are written in the order BIT0, BIT1, BIT2. A failed write stops there,
                    // so the earlier bits keep their new values.
                    int Result = SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_PROG_BIT0, B0) == true ? 0 : -4000000;
                    if (Result != 0) return Result;
                    Result = SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_PROG_BIT1, B1) == true ? 0 : -4000000;
                    if (Result != 0) return Result;
                    Result = SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_PROG_BIT2, B2) == true ? 0 : -4000000;
                    if (Result != 0) return Result;
                    return 0;
                }
            }

            return -4000000;
        }
        public int PilotLaserOn()
        {

            // The pilot switch is refused with -4000000 while the laser answers ready or emission
            // on, checked after a 500 ms pause. Failed reads count as false and do not block.
            bool bReady = false;
            bool bEmOn = false;

            System.Threading.Thread.Sleep(500);
            GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_READY_RES, out bReady);
            GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_EMISSION_ON_RES, out bEmOn);
            if (bReady || bEmOn)
            {
                return -4000000;
            }
            // The external-control ready request serves as the pilot bit here; GetPilotLaserStatus
            // and GetPilotLaserSetBitStatus read it back.
            return SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_EXTERNAL_CONTROL_READY_REQ, true) == true ? 0 : -4000000;
        }

        public int PilotLaserOff()
        {
            bool bReady = false;
            bool bEmOn = false;

            System.Threading.Thread.Sleep(500);
            GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_READY_RES, out bReady);
            GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_EMISSION_ON_RES, out bEmOn);

            // Switching the pilot off is refused under the same ready or emission condition as
            // switching it on.
            if (bReady || bEmOn)
            {
                return -4000000;
            }
            return SetLaserDOCommand(PAIXIO.ePTDOAddress.DO_LASER_EXTERNAL_CONTROL_READY_REQ, false) == true ? 0 : -4000000;
        }

        public bool GetConnected()
        {
            // Not guarded by the simulation flag; the polling thread uses it as its exit
            // condition.
            return _IO._iOUnit.IsConnected();
        }

        public int SetData(int nTarget, int value)
        {
            // nTarget is ignored; the SetProgBit result is returned.
            return SetProgBit(value.ToString());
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
            // The result of GetLaserAllStatus is ignored; only a disconnect ends the loop.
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
            GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_EMISSION_ON_RES, out bValue);

            return bValue;
        }

        ///
        /// LaserDI, DO 상태 값 읽기
        ///

        public bool GetLaserReady()
        {
            if (_IsSimul) return false; 
            
            bool bValue = false;
            // Ready here is the emission-on answer, not the ready answer; GetLaserAllStatus copies
            // this value onto LASER_READY.
            GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_EMISSION_ON_RES, out bValue);
            if (bValue)
                return true;
            else
                return false;
        }



        //레이져 Error 상태 검출
        //! 에러 또는 경고 상태

        public bool GetLaserError()
        {
            if (_IsSimul) return false; 
                bool bValue, bWarning;
                // An error is the error input or the warning input.
                GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_ERROR, out bValue);
                // A failed read of either input counts as false for that input.
                GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_WARNING, out bWarning);
                return bValue || bWarning;
        }

        /// <summary>
        /// warning
        /// </summary>
        /// <returns></returns>
        public bool GetWariningStatus()
        {
            if (_IsSimul) return false; 
                bool bValue;
                GetLaserDIStatus(PAIXIO.ePTDIAddress.DI_LASER_WARNING, out bValue);
                return bValue;
        }

        public bool GetPilotLaserStatus()
        {
            if (_IsSimul) return false; 
                bool bValue;
                // Reads back the external-control ready request that PilotLaserOn and
                // PilotLaserOff write.
                GetLaserDoStatus(PAIXIO.ePTDOAddress.DO_LASER_EXTERNAL_CONTROL_READY_REQ, out bValue);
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
                // Reads back the ready request output that LaserOn raises and LaserOff or a
                // timeout lowers.
                GetLaserDoStatus(PAIXIO.ePTDOAddress.DO_LASER_READY_REQ, out bValue);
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
                GetLaserDoStatus(PAIXIO.ePTDOAddress.DO_LASER_EXTERNAL_CONTROL_READY_REQ, out bValue);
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
                // Reads back the error reset request output bit.
                GetLaserDoStatus(PAIXIO.ePTDOAddress.DO_LASER_ERROR_RESET_REQ, out bValue);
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
        private bool GetLaserDIStatus(PAIXIO.ePTDIAddress addr, out bool bValue)
        {
            // Reads the full input array sized by GetDICount and indexes it by the numeric value
            // of addr, which must be below that count or the index throws. On a failed read, it
            // returns false and sets bValue to false; in simulation, it reports success with
            // false.
            if (_IsSimul)
            {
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
        /// Same pattern over the output array sized by GetDOCount; used to read back bits this
        /// class has written.
        /// </summary>
        private bool GetLaserDoStatus(PAIXIO.ePTDOAddress addr, out bool bValue)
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
        /// On each poll, sets the LASER_READY output (an ePDOAddress bit) from GetLaserReady, then
        /// reads the output array. Only the success of that read is returned.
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
        private bool SetLaserDOCommand(PAIXIO.ePTDOAddress addr, bool bSetValue)
        {
            // Writes one output bit numbered by the enum value, and WriteDoBit returning 0 counts
            // as success. In simulation nothing is written and true is returned, so LaserOn's
            // timed waits are never reached there.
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
        /// Reads a named public property through reflection. A null obj or a null or empty name
        /// throws ArgumentNullException, and an unknown name throws ArgumentException.
        /// Type.GetProperty matches the name case-sensitively and throws AmbiguousMatchException
        /// when several properties share it.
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
