using System;
using System.Threading;
using AuroraIO.AJINEXTEK.AjinIO;
using Aurora;
using Aurora.View;
using AuroraIO;

namespace TalnoTec
{
    /// <summary>
    /// TruPulse laser driver class (digital I/O)
    /// </summary>
    class TruPulse_IO : ILaser
    {
        /// <summary>
        /// Returned by Open and the on/off commands when a board call fails; zero means success.
        /// </summary>
        private const int ERROR_DEV = -4000000;

        /// <summary>
        /// Fixed at construction; when true every board access is skipped and reads report false.
        /// </summary>
        private bool _IsSimul;
        public bool IsEmissionReady { get; set; }
        public bool HasAlarm { get; set; }
        private int _Status;
        private double _OperatingPower;
        private IODevice _IO;
        bool bPilotLaserOnCmd;
        bool bLaserEmissionReadyOnCmd;
        /// <summary>
        /// RepetitionRate
        /// </summary>
        private double _RepetitionRate = 0d;
        /// <summary>
        /// Started by Open and stopped in DisConnect; it ends by itself once GetConnected returns
        /// false.
        /// </summary>
        Thread m_threadUpdateLaserStatus = null;

        /// <summary>
        /// Create a class.
        /// </summary>
        /// <param name="deviceid"></param>
        /// <param name="isSimul"></param>
        /// <param name="IO_Board"></param>
        public TruPulse_IO(string deviceid, bool isSimul, IODevice IO_Board)
        {
            // The deviceid argument is not stored; only the simulation flag and the board are
            // kept.
            _IsSimul = isSimul;

            bPilotLaserOnCmd = false;
            _IO = IO_Board;
        }

        /// <summary>
        /// Turn on laser communication
        /// </summary>
        public int Open(LaserConfig Config)
        {
            if (_IsSimul) return 0;

            int iRet = 0;
            // An already activated board is reused, so iRet stays 0 and the polling thread still
            // starts.
            if (_IO.IsActivated == false)
                iRet = _IO.Activate();

            if (iRet == 0)
            {
                // Short pause after activation before the polling thread begins reading the board.
                System.Threading.Thread.Sleep(100);
                // Each successful Open starts a new polling thread and overwrites the previous
                // reference, so calling Open twice leaves the first thread running unreferenced.
                m_threadUpdateLaserStatus = new Thread(new ThreadStart(UpdateLaserStatus));
                m_threadUpdateLaserStatus.Start();

                return iRet;
            }
            else
            {
                return ERROR_DEV;
            }
        }

        /// <summary>
        /// Turn off laser communication
        /// </summary>
        public void DisConnect()
        {
            // 시뮬레이션 모드일 경우
            if (_IsSimul)
            {

            }
            else
            {
                // When the board is no longer connected, nothing is joined or closed here; the
                // polling loop exits on its own once GetConnected is false.
                if (_IO._iOUnit.IsConnected())
                {
                    // Closing the unit makes GetConnected false, which ends the polling loop.
                    _IO._iOUnit.Close();

                    if (m_threadUpdateLaserStatus != null)
                    {
                        // Waits up to 500 ms for the loop to finish and aborts the thread only if
                        // it has not ended.
                        if (!m_threadUpdateLaserStatus.Join(500))
                            m_threadUpdateLaserStatus.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Driver class LaserOn command
        /// </summary>
        public int LaserOn()
        {
            // Outputs are raised in the order ON, Start, Enable with 500 ms between them; LaserOff
            // lowers them in reverse.
            int iRet = SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Laser_ON, true) ? 0 : ERROR_DEV;
            if (iRet != 0) return iRet;

            System.Threading.Thread.Sleep(500);

            iRet = SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Laser_Start, true) ? 0 : ERROR_DEV;
            if (iRet != 0) return iRet;

            System.Threading.Thread.Sleep(500);

            iRet = SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Laser_Enable, true) ? 0 : ERROR_DEV;
            if (iRet != 0) return iRet;

            System.Threading.Thread.Sleep(500);

            bool bStatus = false;
            // After about 1.5 s the ON input must read high; otherwise the whole sequence is
            // rolled back through LaserOff.
            iRet = GetLaserDIStatus(IOModuleInfo.eADIAddress.ADI_Laser_ON, out bStatus) && bStatus ? 0 : ERROR_DEV;
            if (iRet != 0 || bStatus == false)
                LaserOff();

            // Returns the error when the input could not be read or was low, after the laser was
            // switched off again; the result of LaserOff is not returned.
            return iRet;
        }

        /// <summary>
        /// Driver class LaserOff command
        /// </summary>
        public int LaserOff()
        {
            // Reverse of LaserOn: Enable, then Start, then ON. A failed write stops the sequence,
            // so later outputs stay set.
            int iRet = SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Laser_Enable, false) ? 0 : ERROR_DEV;
            if (iRet != 0) return iRet;

            System.Threading.Thread.Sleep(500);

            iRet = SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Laser_Start, false) ? 0 : ERROR_DEV;
            if (iRet != 0) return iRet;

            System.Threading.Thread.Sleep(500);

            iRet = SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Laser_ON, false) ? 0 : ERROR_DEV;
            return iRet;
        }

        /// <summary>
        /// Driver class PilotLaserOn command
        /// </summary>
        public int PilotLaserOn()
        {
            // Single output with no delay and no read-back; GetPilotLaserSetBitStatus reads the
            // output back.
            return SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Pilot_On, true) ? 0 : ERROR_DEV;
        }

        /// <summary>
        /// Driver class PilotLaserOff command
        /// </summary>
        public int PilotLaserOff()
        {
            return SetLaserDOCommand(IOModuleInfo.eADOAddress.ADO_Pilot_On, false) ? 0 : ERROR_DEV;
        }

        /// <summary>
        /// Laser communication status value bring
        /// </summary>
        public bool GetConnected()
        {
            return _IO._iOUnit.IsConnected();
        }

        /// <summary>
        /// Driver class SetData command
        /// </summary>
        public int SetData(int nTarget, int value)
        {
            return 0;
        }

        /// <summary>
        /// Driver class GetData command
        /// </summary>
        public string GetData(int nTarget)
        {
            return "";
        }

        /// <summary>
        /// Polls the laser status while the I/O board is connected
        /// </summary>
        private void UpdateLaserStatus()
        {
            // Runs on the background thread and stops once GetConnected returns false.
            while (GetConnected())
            {
                // Poll period in milliseconds; the sleep comes before each read.
                Thread.Sleep(300);

                // The result is discarded and no field is updated, so a failed read does not stop
                // the loop.
                GetLaserAllStatus();
            }

        }

        /// <summary>
        /// 레이저와 시리얼통신(외부I/O보드) 되어있는지 여부 확인 
        /// </summary>
        public bool GetInitCommunication()
        {
            return true;
        }

        /// <summary>
        /// Method to get the status of Laser Emission (DI 1)
        /// </summary>
        public bool GetEmissionStatus()
        {
            if (_IsSimul) return false;

            bool bStatus = false;
            GetLaserDIStatus(IOModuleInfo.eADIAddress.ADI_Laser_Send_ON, out bStatus);

            return bStatus;
        }

        /// <summary>
        /// Method to get the status of LaserReady (DI 0)
        /// </summary>
        public bool GetLaserReady()
        {
            if (_IsSimul) return false;

            bool bStatus = false;
            GetLaserDIStatus(IOModuleInfo.eADIAddress.ADI_Laser_Ready, out bStatus);

            return bStatus;
        }

        /// <summary>
        /// Method to get the status of LaserError (DI 2)
        /// </summary>
        public bool GetLaserError()
        {
            if (_IsSimul) return false;

            bool bStatus = false;
            GetLaserDIStatus(IOModuleInfo.eADIAddress.ADI_Laser_Error, out bStatus);

            return bStatus;
        }

        /// <summary>
        /// Method to get the status of LaserWarning (DI 5)
        /// </summary>
        public bool GetWariningStatus()
        {
            if (_IsSimul) return false;

            bool bStatus = false;
            // Reads the ADI_Standby_Mode input as the warning signal.
            GetLaserDIStatus(IOModuleInfo.eADIAddress.ADI_Standby_Mode, out bStatus);

            return bStatus;
        }

        /// <summary>
        /// Method to get the status of PilotLaserOn (DO 3)
        /// </summary>
        public bool GetPilotLaserStatus()
        {
            if (_IsSimul) return false;

            bool bStatus = false;
            GetLaserDoStatus(IOModuleInfo.eADOAddress.ADO_Pilot_On, out bStatus);

            return bStatus;
        }

        /// <summary>
        /// 컨트롤 모드 (Local, Ramote)
        /// </summary>
        public String GetControlMode()
        {
            return "";
        }

        /// <summary>
        /// 중앙 레이저 에너지
        /// </summary>
        public String GetPowerCenter()
        {
            return "";
        }

        /// <summary>
        /// 외각 레이저 에너지 
        /// </summary>
        public String GetPowerRing()
        {

            return "";
        }

        /// <summary>
        /// ADO_Laser_ON 상태 (지원하지 않음)
        /// </summary>
        public bool GetStartLaserSetBitStatus()
        {
            if (_IsSimul) return false;

            return false;
        }

        /// <summary>
        /// ADO_Laser_Start(Bit6) 켜져있는지 여부
        /// </summary>
        public bool GetLaserStartSetBitStatus()
        {
            if (_IsSimul) return false;

            bool bSetStatus = false;
            GetLaserDoStatus(IOModuleInfo.eADOAddress.ADO_Laser_Start, out bSetStatus);

            return bSetStatus;
        }

        /// <summary>
        /// ADO_Pilot_On이 실제로 켜졌는지 확인 
        /// </summary>
        public bool GetPilotLaserSetBitStatus()
        {
            if (_IsSimul) return false;

            bool bSetStatus = false;
            GetLaserDoStatus(IOModuleInfo.eADOAddress.ADO_Pilot_On, out bSetStatus);

            return bSetStatus;
        }

        /// <summary>
        /// ADO_Laser_Reset(Bit2)이 실제로 켜졌는지 확인
        /// </summary>
        public bool GetLaserResetSetBitStatus()
        {
            if (_IsSimul) return false;

            bool bSetStatus = false;
            GetLaserDoStatus(IOModuleInfo.eADOAddress.ADO_Laser_Reset, out bSetStatus);

            return bSetStatus;
        }

        /// <summary>
        /// 컨트롤 모드 (Local, Ramote) 명령어 
        /// </summary>
        public bool GetControlModeSetStatus()
        {

            return false;
        }


        /// <summary>
        /// Retrieves the digital input (DI) signal
        /// </summary>
        private bool GetLaserDIStatus(IOModuleInfo.eADIAddress addr, out bool bValue)
        {
            // In simulation a read reports success with value false.
            if (_IsSimul)
            {
                bValue = false;
                return true;
            }

            bool[] bStatus;

            // 디지츨 데이터 카운트 
            bStatus = new bool[Convert.ToInt32(_IO._iOUnit.GetDICount())];

            int iResult = _IO._iOUnit.GetDiArray(ref bStatus);

            if (iResult == 0 && bStatus.Length > 0)
            {
                // The enum value is used directly as the array index; an address at or beyond the
                // DI count throws IndexOutOfRangeException.
                bValue = bStatus[Convert.ToInt32(addr)];
                return true;
            }
            else
            {
                // 보드에 연결되지 않음.
                bValue = false;
                // A board error and an empty array both give false with value false, so callers
                // that ignore the return value see a false signal.
                return false;
            }
        }

        /// <summary>
        /// Retrieves the digital output (DO) signal
        /// </summary>
        private bool GetLaserDoStatus(IOModuleInfo.eADOAddress addr, out bool bValue)
        {
            if (_IsSimul)
            {
                bValue = false;
                return true;
            }

            bool[] bStatus;

            // 디지츨 데이터 카운트 
            bStatus = new bool[Convert.ToInt32(_IO._iOUnit.GetDOCount())];

            int iResult = _IO._iOUnit.GetDoArray(ref bStatus);

            if (iResult == 0 && bStatus.Length > 0)
            {
                // Same indexing rule as the DI read: the enum value must be below the DO count.
                bValue = bStatus[Convert.ToInt32(addr)];
                return true;
            }
            else
            {
                // 보드에 연결되지 않음.
                bValue = false;
                return false;
            }
        }

        /// <summary>
        /// Get All Laser Digital Status
        /// </summary >
        private bool GetLaserAllStatus()
        {
            if (_IsSimul)
            {
                return true;
            }

            bool[] bStatus;

            // 디지츨 데이터 카운트 
            bStatus = new bool[Convert.ToInt32(_IO._iOUnit.GetDICount())];

            // The buffer is sized from the DI count but filled with the DO array; only success is
            // checked and the values are not used.
            int iResult = _IO._iOUnit.GetDoArray(ref bStatus);

            if (iResult == 0 && bStatus.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Data is sent using a digital output (DO) signal
        /// </summary>
        private bool SetLaserDOCommand(IOModuleInfo.eADOAddress addr, bool bSetValue)
        {
            if (_IsSimul)
            {
                return true;
            }

            // The enum value is passed as the bit number; any nonzero result from the board counts
            // as failure.
            int iResult = _IO._iOUnit.WriteDoBit(Convert.ToInt32(addr), bSetValue);

            if (iResult == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reflection helper: throws on a null object, an empty name or a public property that does
        /// not exist.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            if (String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

            Type type = obj.GetType();
            var prop = type.GetProperty(propertyName);
            if (prop == null) throw new ArgumentException("Property '" + propertyName + "' not found on type '" + type.FullName + "'");

            return prop.GetValue(obj);
        }
    }

}
