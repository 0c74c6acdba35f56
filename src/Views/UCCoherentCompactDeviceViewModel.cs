/*
 * Groups the two view models shown for one device: a control view model built from the environment
 * and the device id, and an info view model built from the device manager's entry for that id,
 * cast to LaserCompact.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using TalnoTec.Coherent;

namespace TalnoTec.Views
{
    public class UCCoherentCompactDeviceViewModel : NotifyPropertyChangedBase
    {
        public UCLaserCompactControlViewModel CompactControl { get; }
        public UCLaserCompactInfoViewModel CompactInfo { get; }

        public UCCoherentCompactDeviceViewModel(IAuroraEnvironment aurora, string deviceId) {
            CompactControl = new UCLaserCompactControlViewModel(aurora, deviceId);
            // An entry that is not a LaserCompact gives CompactInfo a null.
            CompactInfo = new UCLaserCompactInfoViewModel(aurora.DeviceManager[deviceId] as LaserCompact);
        }
    }
}
