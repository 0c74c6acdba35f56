// Stand-in for a TRUMPF laser wired to the IO board (the lines LaserTrumpf_IO drives): each answer bit follows its
// request bit, the emission answer only while the ready answer is set.
using AuroraIO;
using DO = AuroraIO.Vendor.PAIX.PAIXIO.ePTDOAddress;
using DI = AuroraIO.Vendor.PAIX.PAIXIO.ePTDIAddress;

namespace Devices
{
    public class TrumpfIoLaser : IoBoardLaser
    {
        public TrumpfIoLaser(IOUnit unit) : base(unit) { }

        protected override void Answer()
        {
            bool ready = Out(DO.DO_LASER_READY_REQ) && !Fault;
            In(DI.DI_LASER_READY_RES, ready);
            In(DI.DI_LASER_EMISSION_ON_RES, ready && Out(DO.DO_LASER_EMISSION_ON_REQ));
            In(DI.DI_LASER_ERROR, Fault);
            In(DI.DI_LASER_WARNING, Warning);
        }
    }
}
