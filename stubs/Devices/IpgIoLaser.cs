// Stand-in for an IPG laser wired to the IO board (the lines LaserIPG_IO drives): the monitor command is answered on
// its own, and with final-on and start also set the laser reports its protection line and emission.
using AuroraIO;
using DO = AuroraIO.AJINEXTEK.AjinIO.IOModuleInfo.eADOAddress;
using DI = AuroraIO.AJINEXTEK.AjinIO.IOModuleInfo.eADIAddress;

namespace Devices
{
    public class IpgIoLaser : IoBoardLaser
    {
        public IpgIoLaser(IOUnit unit) : base(unit) { }

        protected override void Answer()
        {
            bool monitor = Out(DO.RLS_MONITOR_ON_CMD) && !Fault;
            bool on = monitor && Out(DO.LTL_LASERFINALON) && Out(DO.LASER_START);
            In(DI.RLS_MONITOR_ON_SUCCESS, monitor);
            In(DI.LASER_PRT, on);
            In(DI.LASER_EMISSION, on);
            In(DI.LASER_NORMAL, !Fault);
            In(DI.WARNING_SUCCESS, Warning);
        }
    }
}
