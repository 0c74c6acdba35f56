// Stand-in for the host program's digital IO board device (namespaces AuroraIO, AuroraIO.Vendor.PAIX,
// AuroraIO.AJINEXTEK.AjinIO): the board is a device whose unit holds the input and output bit images in memory.
using System;
using Aurora.Api;

namespace AuroraIO
{
    /// <summary>The input and output bit images of the board. Whoever plays the wired laser sets the inputs and
    /// watches the outputs through OutputChanged.</summary>
    public class IOUnit
    {
        private readonly bool[] _di;
        private readonly bool[] _do;
        private bool _connected;

        public event Action<int, bool> OutputChanged;

        public IOUnit(int diCount, int doCount)
        {
            _di = new bool[diCount];
            _do = new bool[doCount];
        }

        public void Open() { _connected = true; }
        public bool IsConnected() => _connected;
        public void Close() { _connected = false; }
        public int GetDICount() => _di.Length;
        public int GetDOCount() => _do.Length;

        public int GetDiArray(ref bool[] image) => Copy(_di, ref image);
        public int GetDoArray(ref bool[] image) => Copy(_do, ref image);

        private int Copy(bool[] source, ref bool[] image)
        {
            if (!_connected) return -1;
            lock (this)
            {
                if (image == null || image.Length < source.Length) Array.Resize(ref image, source.Length);
                Array.Copy(source, image, source.Length);
            }
            return 0;
        }

        public int WriteDoBit(int bit, bool value)
        {
            if (!_connected || bit < 0 || bit >= _do.Length) return -1;
            lock (this) _do[bit] = value;
            OutputChanged?.Invoke(bit, value);
            return 0;
        }

        public void SetInput(int bit, bool value)
        {
            lock (this) _di[bit] = value;
        }

        public bool GetOutput(int bit)
        {
            lock (this) return _do[bit];
        }
    }

    public class IODevice : Device
    {
        public IOUnit _iOUnit { get; } = new IOUnit(32, 32);

        public IODevice(string deviceId = "IO_Board", bool isSimul = false)
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
            Type = DeviceType.IO;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            _iOUnit.Open();
            return 0;
        }

        protected override int DoDeactivate()
        {
            _iOUnit.Close();
            return 0;
        }
    }
}

namespace AuroraIO.Vendor.PAIX
{
    /// <summary>Bit numbers of the PAIX board's laser lines.</summary>
    public class PAIXIO
    {
        public enum ePCDIAddress { EM_STOP = 0, EMISSION_READY = 1, EMISSION_ON = 2, LASER_ERROR = 3, WARNING_ON = 4 }
        public enum ePCDOAddress { EMISSION_READY_ON = 0, LASER_START = 1, PILOT_LASER_START = 2, RESET_REQ = 3 }
        public enum ePDOAddress { LASER_READY = 4 }
        public enum ePTDIAddress { DI_LASER_READY_RES = 8, DI_LASER_EMISSION_ON_RES = 9, DI_LASER_ERROR = 10, DI_LASER_WARNING = 11 }
        public enum ePTDOAddress
        {
            DO_LASER_READY_REQ = 8, DO_LASER_EMISSION_ON_REQ = 9, DO_PROG_BIT0 = 10, DO_PROG_BIT1 = 11, DO_PROG_BIT2 = 12,
            DO_LASER_EXTERNAL_CONTROL_READY_REQ = 13, DO_LASER_ERROR_RESET_REQ = 14,
        }
    }
}

namespace AuroraIO.AJINEXTEK.AjinIO
{
    /// <summary>Bit numbers of the AJINEXTEK board's laser lines.</summary>
    public class IOModuleInfo
    {
        public enum eADIAddress
        {
            LASER_PRT = 16, LASER_EMISSION = 17, LASER_NORMAL = 18, RLS_MONITOR_ON_SUCCESS = 19, WARNING_SUCCESS = 20,
            ADI_Laser_ON = 21, ADI_Laser_Send_ON = 22, ADI_Laser_Ready = 23, ADI_Laser_Error = 24, ADI_Standby_Mode = 25,
        }

        public enum eADOAddress
        {
            RLS_MONITOR_ON_CMD = 16, LTL_LASERFINALON = 17, LASER_START = 18, LASER_RESET_CMD = 19, LMA_OUT = 20,
            ADO_Laser_ON = 21, ADO_Laser_Start = 22, ADO_Laser_Enable = 23, ADO_Pilot_On = 24, ADO_Laser_Reset = 25,
        }
    }
}
