// Stand-in for the host program's power meter device (namespace AuroraPowerMeter). A power meter is a device: this
// one reads the power set by SimSetActualPowerWatt (whoever plays the beam sets it), less its zero offset.
using Aurora.Api;

namespace AuroraPowerMeter
{
    public class PowerMeter : Device
    {
        private double _actualWatt;
        private double _zeroWatt;

        public PowerMeter(string deviceId, bool isSimul = true)
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
            Type = DeviceType.PowerMeter;
        }

        public void SimSetActualPowerWatt(double watt) { _actualWatt = watt; }

        public int SetZero()
        {
            _zeroWatt = _actualWatt;
            return 0;
        }

        public int Measure(out double watt)
        {
            watt = _actualWatt - _zeroWatt;
            return IsActivated ? 0 : -1;
        }

        public bool Reconnect() => Activate() == 0;
    }
}
