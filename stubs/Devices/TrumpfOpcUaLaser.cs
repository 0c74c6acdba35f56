// Stand-in for a TruDisk or TruFiber laser behind its own OPC UA server (drivers LaserTrueDisk, LaserTruFiber).
// In-process: it creates the node store for its endpoint URL (Url) in the OPC UA stand-in, declares the nodes of its
// slot with their types, and after each write of the client sets its outputs from its inputs: activation feedback,
// laser on, ready, program active, pilot laser, warning lamp, fault (raised by FAULT_EXT, cleared by RESET once
// FAULT_EXT is off), program number and the power while ready.
using System;
using System.Threading;
using Opc.Ua;

namespace Devices
{
    public sealed class TrumpfOpcUaLaser : IDisposable
    {
        public enum Model { TruDisk, TruFiber }

        private const string Ns = "ns=2;s=";
        private static int s_count;

        private readonly NodeStore m_store;
        private readonly object m_lock = new object();
        private readonly string m_out;
        private readonly string m_in;
        private readonly string m_extActive;
        private readonly double m_ratedPower;
        private bool m_fault;
        private bool m_dynStarted;

        /// <summary>A laser in slot MPI-Slot0<paramref name="slotNo"/> giving <paramref name="ratedPower"/> W while ready.</summary>
        public TrumpfOpcUaLaser(Model model, string slotNo, double ratedPower)
        {
            // The counter keeps each instance's URL distinct, so two lasers of one model get
            // separate node stores. Nothing listens on this address: sessions find the store by
            // its URL in-process.
            Url = "opc.tcp://127.0.0.1:4840/" + model + Interlocked.Increment(ref s_count);
            string slot = "MPI-Slot0" + slotNo;
            m_out = Ns + "Production." + slot + ".Output.";
            m_in = Ns + "Activation." + slot + ".Input.";
            m_extActive = m_out + "Word00.EXT_ACTIVATION_ACTIV" + (model == Model.TruFiber ? "E" : "");
            m_ratedPower = ratedPower;
            m_store = NodeStore.Create(Url);

            Declare(typeof(bool), m_extActive, m_out + "Word03.MAINTENANCE");
            foreach (string name in new[] { "LASER_WARNINGLAMP_IS_ON", "LASER_READY", "LASER_IS_ON", "LASER_ASSIGNED",
                "PILOT_LASER_IS_ON", "PROG_COMPLETED", "FAULT_LASER", "PROG_ACTIV", "PROG_CANCELLED", "MONITORING",
                "POWER_LIMIT", "SIK_OPEN" })
                Declare(typeof(bool), m_out + "Word00." + name);
            foreach (string name in new[] { "EXT_ACTIVATION", "RESET", "LASER_ON", "PROG_STOP", "PSTART_DYN",
                "REQUEST_LASER", "PSTART_STATICAL", "INQUIRY_1", "INQUIRY_2", "PILOT_LASER_ON", "FAULT_EXT",
                "LOCK_OPERATING_PANEL" })
                Declare(typeof(bool), m_in + "Word00." + name);
            Declare(typeof(ushort), m_in + "Word01.PROGRAM_No", Ns + "ProgramNo", Ns + "ProgramLineNo",
                Ns + "PulseData.PulseNumber", Ns + "PulseData.PulseNumberNominal");
            for (int word = 3; word <= (model == Model.TruFiber ? 20 : 8); word++)
                Declare(typeof(ushort), m_in + "Word" + word.ToString("00"));
            Declare(typeof(double), Ns + "PulseData.PulsePower", Ns + "PulseData.CwPower", Ns + "PulseData.Power", Ns + "PulseData.Frequency",
                Ns + "PulseData.FrequencyNominal", Ns + "PulseData.PulseDurationNominal", Ns + "Cooling.DIPressureDiff");
            Declare(typeof(ulong), Ns + "PulseData.Energy");
            Declare(typeof(uint), Ns + "PulseData.PulseDuration");
            if (model == Model.TruDisk)
            {
                foreach (string name in new[] { "Cooling.DIReturnPressure", "Rd_CCB_PressureOut_Ext", "Rd_CCB_PressureIn_Ext",
                    "Rd_CCB_TempWaterIn_Ext", "Rd_CCB_PWM_X30_MV", "Rd_CCB_TempTank_Set_Tracking", "Rd_CCB_TempCoolingWater",
                    "Rd_CCB_PressurePump", "Rd_CCB_FC_MaxFrequency", "Rd_CCB_FC_FrequencyPump", "Rd_ILD_Temp_X80",
                    "Rd_ILD_Pres_X90" })
                    Declare(typeof(double), Ns + name);
                Declare(typeof(ushort), Ns + "Rd_CMD3_Speed_Fan1");
            }
            else
            {
                Declare(typeof(bool), Ns + "SystemState.ESTOP_OPEN");
                Declare(typeof(ushort), m_in + "Word01.LIGH_PATH_No", Ns + "LastMessage.MsgCode");
                for (int word = 6; word <= 15; word++)
                    Declare(typeof(ushort), m_out + "Word" + word.ToString("00"));
                Declare(typeof(int), Ns + "LastMessage.Type");
                Declare(typeof(byte), Ns + "LastMessage.CompID", Ns + "LastMessage.CompNUM");
                Declare(typeof(string), Ns + "LastMessage.ShortText", Ns + "LastMessage.Timestamp");
            }
            // Only PulsePowerNominal starts with a value. Every other node starts at its type's
            // default, and only the outputs that OnWritten sets ever change afterwards.
            m_store.Declare(Ns + "PulseData.PulsePowerNominal", typeof(double), ratedPower / 1000);
            m_store.Written += OnWritten;
        }

        /// <summary>The endpoint a driver's strServerAddress is set to.</summary>
        public string Url { get; }

        public void Dispose()
        {
            m_store.Written -= OnWritten;
            if (NodeStore.Find(Url) == m_store)
                NodeStore.Remove(Url);
        }

        private void Declare(Type type, params string[] nodeIds)
        {
            foreach (string nodeId in nodeIds)
                m_store.Declare(nodeId, type, null);
        }

        private bool Input(string name)
        {
            return (bool)m_store.Get(m_in + "Word00." + name);
        }

        private void OnWritten(string nodeId, object value)
        {
            lock (m_lock)
            {
                bool on = value is bool && (bool)value;
                if (nodeId == m_in + "Word00.FAULT_EXT" && on)
                    m_fault = true;
                if (nodeId == m_in + "Word00.RESET" && on)
                    m_fault = Input("FAULT_EXT");

                bool activation = Input("EXT_ACTIVATION");
                bool laserIsOn = activation && Input("LASER_ON") && !m_fault;
                bool ready = laserIsOn && Input("REQUEST_LASER");
                bool stop = Input("PROG_STOP");
                if (nodeId == m_in + "Word00.PSTART_DYN" && on)
                    m_dynStarted = true;
                // A PSTART_DYN pulse latches a dynamic start that lasts only while the laser stays
                // ready and PROG_STOP is off. PROG_ACTIV then follows either that latch or
                // PSTART_STATICAL held on.
                m_dynStarted &= ready && !stop;

                m_store.Set(m_extActive, activation);
                m_store.Set(m_out + "Word00.FAULT_LASER", m_fault);
                m_store.Set(m_out + "Word00.LASER_IS_ON", laserIsOn);
                m_store.Set(m_out + "Word00.LASER_WARNINGLAMP_IS_ON", laserIsOn);
                m_store.Set(m_out + "Word00.LASER_READY", ready);
                m_store.Set(m_out + "Word00.PROG_ACTIV", ready && !stop && (m_dynStarted || Input("PSTART_STATICAL")));
                m_store.Set(m_out + "Word00.PILOT_LASER_IS_ON", activation && Input("REQUEST_LASER") && Input("PILOT_LASER_ON") && !m_fault);
                m_store.Set(Ns + "ProgramNo", m_store.Get(m_in + "Word01.PROGRAM_No"));
                m_store.Set(Ns + "PulseData.Power", ready ? m_ratedPower : 0.0);
                m_store.Set(Ns + "PulseData.CwPower", ready ? m_ratedPower : 0.0);
            }
        }
    }
}
