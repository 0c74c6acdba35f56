// Stand-in for a Coherent ARM laser wired to the IO board (the lines LaserArm_IO drives): emission-ready follows its
// request, emission follows start while ready, and the emergency-stop line reads 1 while the stop is not pressed.
using AuroraIO;
using DO = AuroraIO.Vendor.PAIX.PAIXIO.ePCDOAddress;
using DI = AuroraIO.Vendor.PAIX.PAIXIO.ePCDIAddress;

namespace Devices
{
    public class ArmIoLaser : IoBoardLaser
    {
        private bool _emergencyStop;

        public ArmIoLaser(IOUnit unit) : base(unit) { }

        public bool EmergencyStop { get => _emergencyStop; set { _emergencyStop = value; Answer(); } }

        protected override void Answer()
        {
            bool ready = Out(DO.EMISSION_READY_ON) && !Fault && !_emergencyStop;
            In(DI.EM_STOP, !_emergencyStop);
            In(DI.EMISSION_READY, ready);
            In(DI.EMISSION_ON, ready && Out(DO.LASER_START));
            In(DI.LASER_ERROR, Fault);
            In(DI.WARNING_ON, Warning);
        }
    }
}
