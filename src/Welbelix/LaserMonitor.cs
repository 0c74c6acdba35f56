/*
 * Builds a polling sequence that keeps reading status and parameters from one NL202Laser device.
 * Builder creates a LaserMonitor that holds the device id and registers one step per check. It
 * wires the flow Init, then CHECK_ACTIVE, then the status check, then (fault code and fault
 * message when in error) pump level through shot count, and then back to CHECK_ACTIVE. Init must
 * run first, because every later step uses the _laser it resolves. CHECK_ACTIVE leads to Final
 * once the context is stopped.
 */
using Aurora.Api;
using System.Collections.Generic;


namespace TalnoTec.Welbelix
{
    public class LaserMonitor
    {
        private static readonly Logger Log = new Logger("LaserMonitoring");

        /// <summary>
        /// Pause between activation checks in CheckActive. At 50 ms, an inactive laser is checked
        /// about 20 times per second (1000 / 50).
        /// </summary>
        private const int SLEEP_TIME_MS = 50;

        /// <summary>
        /// Step ids. Builder uses the same constant both to register a step and to look it up with
        /// builder[...], and CheckActive and CheckStatus return these constants as branch names, so
        /// each id must stay identical in all three places.
        /// </summary>
        private const string INIT = "Init";

        private const string CHECK_ACTIVE = "Check Activated";

        private const string CHECK_LASER_STATUS = "Check Stutus";

        private const string CHECK_LASER_FAULT_CODE = "Check Fault Code";
        private const string CHECK_LASER_PUMP_LEVEL = "Check Pump Level";
        private const string CHECK_LASER_FAULT_MSG = "Check Fault Msg";
        private const string CHECK_LASER_WAVELENGTH = "Check WaveLength";
        private const string CHECK_LASER_ENERGYLEVEL = "Check EnergyLevel";
        private const string CHECK_LASER_TTEC1 = "Check TTEC1";
        private const string CHECK_LASER_BURSTMODE = "Check BurstMode";
        private const string CHECK_LASER_QSWADJ_DELAY = "Check QSWADJ Delay";
        private const string CHECK_LASER_BURSTLENTH = "Check BurstLength";
        private const string CHECK_LASER_SYNCMODE = "Check SyncMode";
        private const string CHECK_LASER_SH1TEMP = "Check SH1 Temp";
        private const string CHECK_LASER_ATTNTRANS = "Check AttnTrans";
        private const string CHECK_LASER_REPRATE = "Check Repetition Rate";
        private const string CHECK_LASER_SHOTCNT = "Check Shot Count";

        /// <summary>
        /// Each built sequence has its own monitor, so two sequences poll their own lasers.
        /// </summary>
        private string DeviceId;

        /// <summary>
        /// Set by Init from context.Devices. The steps dereference it without a null check, so the
        /// device under DeviceId must be an NL202Laser.
        /// </summary>
        private NL202Laser _laser;

        /// <summary>
        /// Each call makes a fresh LaserMonitor, and the steps are bound to that instance, so its
        /// DeviceId and _laser belong to the returned builder only.
        /// </summary>
        public static SequenceBuilder Builder(string laserDeviceId)
        {
            var monitor = new LaserMonitor { DeviceId = laserDeviceId };

            var builder = new SequenceBuilder(1000, true, LogLevel.Info);

            builder.AddAction(INIT, monitor.Init);

            // The two decisions return the id of the next step, which must be one of the flows
            // declared below from that step.
            builder.AddDecision(CHECK_ACTIVE, monitor.CheckActive);
            builder.AddDecision(CHECK_LASER_STATUS, monitor.CheckStatus);
            builder.AddAction(CHECK_LASER_FAULT_CODE, monitor.CheckLaserFaultCode);
            builder.AddAction(CHECK_LASER_PUMP_LEVEL, monitor.CheckLaserPumpLevel);
            builder.AddAction(CHECK_LASER_FAULT_MSG, monitor.CheckLaserFaultMsg);
            builder.AddAction(CHECK_LASER_WAVELENGTH, monitor.CheckLaserWaveLength);
            builder.AddAction(CHECK_LASER_ENERGYLEVEL, monitor.CheckLaserEnergyLevel);
            builder.AddAction(CHECK_LASER_TTEC1, monitor.CheckLaserTTEC1);
            builder.AddAction(CHECK_LASER_BURSTMODE, monitor.CheckLaserBurstMode);
            builder.AddAction(CHECK_LASER_QSWADJ_DELAY, monitor.CheckLaserQSWADJDelay);
            builder.AddAction(CHECK_LASER_BURSTLENTH, monitor.CheckLaserBurstLength);
            builder.AddAction(CHECK_LASER_SYNCMODE, monitor.CheckLaserSyncMode);
            builder.AddAction(CHECK_LASER_SH1TEMP, monitor.CheckLaserSH1Temp);
            builder.AddAction(CHECK_LASER_ATTNTRANS, monitor.CheckLaserAttnTrans);
            builder.AddAction(CHECK_LASER_REPRATE, monitor.CheckLaserReprate);
            builder.AddAction(CHECK_LASER_SHOTCNT, monitor.CheckLaserShotCnt);

            // CHECK_ACTIVE has two outgoing flows: to the status check once the laser is active,
            // and to Final when CheckActive stops waiting after the context is stopped.
            builder.Flows(builder.Init > builder[INIT] > builder[CHECK_ACTIVE]);
            builder.Flows(builder[CHECK_ACTIVE] > builder[CHECK_LASER_STATUS]);
            builder.Flows(builder[CHECK_ACTIVE] > builder.Final);

            // Laser State Error 일 때 체크하는 곳
            builder.Flows(
                builder[CHECK_LASER_STATUS] >
                builder[CHECK_LASER_FAULT_CODE] >
                builder[CHECK_LASER_FAULT_MSG] >
                builder[CHECK_LASER_PUMP_LEVEL]
                );

            // Direct edge taken when CheckStatus sees neither LASER_ERROR nor
            // LASER_NOTINITIALIZED, so the fault reads are skipped.
            builder.Flows(
                builder[CHECK_LASER_STATUS] >
                builder[CHECK_LASER_PUMP_LEVEL]
                );
            // Shared tail of both paths, ending back at CHECK_ACTIVE. While the laser stays
            // active, one cycle reads 12 parameters, or 14 when the fault code and message are
            // read as well.
            builder.Flows(
                builder[CHECK_LASER_PUMP_LEVEL] >
                builder[CHECK_LASER_WAVELENGTH] >
                builder[CHECK_LASER_ENERGYLEVEL] >
                builder[CHECK_LASER_TTEC1] >
                builder[CHECK_LASER_BURSTMODE] >
                builder[CHECK_LASER_QSWADJ_DELAY] >
                builder[CHECK_LASER_BURSTLENTH] >
                builder[CHECK_LASER_SYNCMODE] >
                builder[CHECK_LASER_SH1TEMP] >
                builder[CHECK_LASER_ATTNTRANS] >
                builder[CHECK_LASER_REPRATE] >
                builder[CHECK_LASER_SHOTCNT] >
                builder[CHECK_ACTIVE]
                );

            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);
            return builder;
        }

        private static void OnForceError(SequenceContext arg1, string arg2)
        {
            return;
        }

        private static void OnStopped(SequenceContext obj)
        {
            return;
        }

        /// <summary>
        /// Resolves the device once per run of the sequence; a failed cast leaves _laser null.
        /// </summary>
        private SequenceActionResult Init(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser = context.Devices[DeviceId] as NL202Laser;
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Blocks the sequence thread until the laser reports IsActivated or the context is
        /// stopped, sleeping SLEEP_TIME_MS between checks. A laser that becomes active at 120 ms is
        /// seen on the fourth check, at about 150 ms (checks at 0, 50, 100, 150).
        /// </summary>
        private string CheckActive(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            while (!context.Stopped)
            {
                if (_laser.IsActivated == true)
                {
                    return CHECK_LASER_STATUS;
                }
                System.Threading.Thread.Sleep(SLEEP_TIME_MS);
            }

            // Used in place of a step id when the context is stopped while waiting.
            return "#FINAL#";
        }

        /// <summary>
        /// Requests STATE first, then lets GetState's value choose the branch. LASER_ERROR or
        /// LASER_NOTINITIALIZED go to the fault code read; any other state goes straight to the
        /// pump level read.
        /// </summary>
        private string CheckStatus(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.STATE);
            var state = _laser.GetState();
            if (state == (int)LaserDeviceNL202.State.LASER_ERROR ||
                state == (int)LaserDeviceNL202.State.LASER_NOTINITIALIZED)
            {
                return CHECK_LASER_FAULT_CODE;
            }

            return CHECK_LASER_PUMP_LEVEL;
        }

        /// <summary>
        /// Each read step issues one GetLaserParam call for its eLaserParamIndex and returns Ok. No
        /// read can choose a different path, and the returned value is not used here.
        /// </summary>
        private SequenceActionResult CheckLaserFaultCode(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.FAULT_CODE);

            return SequenceAction.Ok();
        }
        /// <summary>
        /// Join point of the error path and the normal path.
        /// </summary>
        private SequenceActionResult CheckLaserPumpLevel(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.PUMP_LEVEL);
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Reached only from the fault code step, so it runs only when the state was LASER_ERROR or
        /// LASER_NOTINITIALIZED.
        /// </summary>
        private SequenceActionResult CheckLaserFaultMsg(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.FAULT_MSG);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserWaveLength(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.WAVELENGTH);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserEnergyLevel(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.ENERGYLEVEL);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserTTEC1(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.TTEC1);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserBurstMode(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.BURSTMODE);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserQSWADJDelay(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.QSWADJ_DELAY);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserBurstLength(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.BURSTLENTH);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserSyncMode(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.SYNCMODE);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserSH1Temp(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.SH1TEMP);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserAttnTrans(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.ATT_TRANS);
            return SequenceAction.Ok();
        }

        private SequenceActionResult CheckLaserReprate(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.REPETITION_RATE);
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Last read of the cycle. Its flow returns to CHECK_ACTIVE, which checks activation again
        /// before the next cycle.
        /// </summary>
        private SequenceActionResult CheckLaserShotCnt(SequenceContext context, string id, SequenceActionResult param)
        {
            _laser.GetLaserParam((int)eLaserParamIndex.SHOT_COUNTER);
            return SequenceAction.Ok();
        }
    }
}
