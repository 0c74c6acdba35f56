/*
 * Polls a laser over Modbus TCP and exposes its coils, discrete inputs, holding registers and
 * input registers as arrays indexed by the nested enums. Activation connects through the base
 * class and starts a background loop. Each pass of the loop reads all four blocks into the arrays,
 * then sends whatever the Set methods queued in the two write arrays, where -1 marks an empty
 * slot. Failed scans in a row are counted, and once the count passes the configured limit the loop
 * stops with the comm error set.
 */
using System;
using System.Threading.Tasks;

using AuroraDeviceCommon;
using System.Threading;

using Aurora.Api;
using Aurora.Api.Devices;

namespace TalnoTec.Amplitude
{
    public class LaserSatsumaDisplay : ModbusDevice
    {
        Logger Log = new Logger("SatsumaDisplay");
        /// <summary>
        /// Coil addresses start at 0. e_MAX (9) is both the number of coils read each scan and the
        /// length of the coil arrays.
        /// </summary>
        public enum e_COIL_INPUT
        {
            e_SYSTEM_STOP = 0,
            e_LASER_ON_STANDBY,
            e_PULSE_PICKER_TRIGGER_SYNC,
            e_EXTERNAL_MODULATOR_TRIGGER_SYNC,
            e_EXTERNAL_MODULATOR_GATE_SYNC,
            e_PULSE_PICKER_ALIGNMENT_SYNC,
            e_EXTERNAL_MODULATOR_ALIGNMENT_SYNC,
            e_EXTERNAL_MODULATOR_EFFICIENCY_MODE,
            e_COMPRESSOR_MODE,
            e_MAX
        };

        public enum e_DISCRETE_INPUT
        {
            e_OSCILLATOR_READY = 0,
            e_INTERLOCK,
            e_KEY,
            e_MODE_LOCK,
            e_FRONT_END_READY,
            e_SHUTTER,
            e_MAX,
        }

        public enum e_HOLDING_REGISTER
        {
            e_RESET = 0,
            e_AMPLIFIER_LD_SET_CURRENT,
            e_BURST_MODE,
            e_PULSE_PICKER_FREQUENCY_SET,
            e_EXTERNAL_MODULATOR_WIDTH,
            e_EXTERNAL_MODULATOR_DELAY,
            e_EXTERNAL_MODULATOR_FREQUENCY_SET,
            e_EXTERNAL_MODULATOR_EFFICIENCY,
            /// <summary>
            /// Set to 11 although the named registers end at 7, so addresses 8 to 10 are also read
            /// and can be queued, but have no names.
            /// </summary>
            e_MAX = 11,
        }

        public enum e_INPUT_REGISTER
        {
            e_DIODE_AMPLIFIER_RUNTIME,
            e_OSCILLATOR_LD_CURRENT,
            e_OSCILLATOR_LD_TEMP,
            e_OSCILLATOR_LD_POWER,
            e_PREAMP1_LD_CURRENT,
            e_PREAMP1_LD_TEMP,
            e_PREAMP1_LD_POWER,
            e_AMPLIFIER_LD_CURRENT,
            e_AMPLIFIER_LD_POWER,
            e_AMPLIFIER_LD_TEMP,
            e_PULSE_PICKER_FREQUENCY,
            e_EXTERNAL_MODULATOR_FREQUENCY,
            e_OUTPUPT_POWER,
            /// <summary>
            /// Set to 19 while the named registers end at 12, so each scan also reads addresses 13
            /// to 18.
            /// </summary>
            e_MAX = 19,
        }

        bool[] m_bCoilInputs = new bool[(int)e_COIL_INPUT.e_MAX];
        public bool[] CoilInputs
        {
            set { m_bCoilInputs = value; }
            get { return m_bCoilInputs; }
        }

        /// <summary>
        /// Queued coil writes: -1 means nothing is queued. The initializer must list exactly e_MAX
        /// values, or the array creation does not compile.
        /// </summary>
        int[] m_nCoilInputs_For_Write = new int[(int)e_COIL_INPUT.e_MAX] { -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public int[] CoilInputs_For_Write
        {
            set { m_nCoilInputs_For_Write = value; }
            get { return m_nCoilInputs_For_Write; }
        }

        bool[] m_bDiscreteInputs = new bool[(int)e_DISCRETE_INPUT.e_MAX];
        public bool[] DiscreteInputs
        {
            set { m_bDiscreteInputs = value; }
            get { return m_bDiscreteInputs; }
        }

        ushort[] m_usHoldingRegisteres = new ushort[(int)e_HOLDING_REGISTER.e_MAX];
        public ushort[] HoldingRegisteres
        {
            set { m_usHoldingRegisteres = value; }
            get { return m_usHoldingRegisteres; }
        }

        /// <summary>
        /// Queued register writes, with -1 as the empty marker, so a register value of -1 can never
        /// be queued. As with the coil queue, the initializer length must equal e_MAX (11).
        /// </summary>
        short[] m_sHoldingRegisteres_For_Write = new short[(int)e_HOLDING_REGISTER.e_MAX] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        public short[] HoldingRegisteres_For_Write
        {
            set { m_sHoldingRegisteres_For_Write = value; }
            get { return m_sHoldingRegisteres_For_Write; }
        }

        ushort[] m_usInputRegisteres = new ushort[(int)e_INPUT_REGISTER.e_MAX];
        public ushort[] InputRegisteres
        {
            set { m_usInputRegisteres = value; }
            get { return m_usInputRegisteres; }
        }

        /// <summary>
        /// The scan loop checks this only at the top of each pass, so a stop takes effect after the
        /// current pass and its sleep.
        /// </summary>
        bool IsRunning = false;
        /// <summary>
        /// Count of failed scans in a row; a scan where every read and write returns 0 resets it to
        /// 0.
        /// </summary>
        public int RetryCount = 0;
        /// <summary>
        /// Retry limit copied from the config at activation; the loop stops once RetryCount exceeds
        /// it.
        /// </summary>
        int MaxCount;

        object m_SyncLock = new object(); //thread Sync     

        public LaserSatsumaDisplay(bool isSimul) : base(isSimul)
        {
            IsSimul = isSimul;
            CommType = CommunicationType.Modbus;
        }

        /// <summary>
        /// Returns 0 without doing anything when already activated. In simulation only the retry
        /// limit is stored: no connection is made and no scan loop starts.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            if (IsActivated) return 0;

            LaserSatsumaConfig cfg = config as LaserSatsumaConfig;
            MaxCount = cfg.RetryCount;

            if (IsSimul) return 0;

            int nRet = base.DoActivate(config);
            if (nRet == 0)
            {
                // A new connection starts without the comm error and failed scans of an earlier
                // one, which would end the loop at once.
                IsCommError = false;
                RetryCount = 0;
                RunMonitor(cfg.ScanIntervalMS);
            } else {
                IsCommError = true;
            }

            return nRet;
        }

        protected override int DoDeactivate()
        {
            IsRunning = false;
            if (!IsActivated || IsSimul) return 0;
            return base.DoDeactivate();
        }

        public void StopMonitor()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Each call starts a new background loop on the thread pool. The loop checks activation,
        /// IsRunning and the comm error before every pass.
        /// </summary>
        public void RunMonitor(int scanIntervalMS)
        {
            IsRunning = true;
            
            Task.Run(() =>
            {               
                while (IsActivated && IsRunning && !IsCommError)
                {
                    int nRet = 0;
                    // Read and write results are OR-ed, so a scan counts as failed if any read or
                    // write returned nonzero.
                    nRet |= ModbusTcpMasterRead();
                    nRet |= ModbusTcpMasterWrite();
                    if (nRet != 0) RetryCount++;
                    else RetryCount = 0;

                    // With the default limit of 5, six failing scans in a row raise the count from
                    // 1 to 6. At 6 > 5 IsCommError is set and the loop exits before the next pass.
                    CheckRetryCount();

                    // The sleep follows every pass, so one scan period is the interval plus the
                    // time the reads and writes take.
                    Thread.Sleep(scanIntervalMS);                  
                }
            });      
        }

        private void CheckRetryCount()
        {
            if (MaxCount < RetryCount) IsCommError = true;
            else IsCommError = false;
        }

        /// <summary>
        /// Reads coils, discrete inputs, holding registers and input registers in that order, each
        /// from address 0 for its enum's e_MAX items, and returns the OR of the four result codes.
        /// </summary>
        private int ModbusTcpMasterRead()
        {
            int nRet = 0;
            var CoilReadResult = ReadBitBlock(0, (ushort)e_COIL_INPUT.e_MAX);          
            lock (m_SyncLock)
            {
                // Buffer.BlockCopy counts bytes, and a bool takes one byte, so e_MAX bytes copy
                // all 9 coils.
                Buffer.BlockCopy(CoilReadResult.buffers, 0, m_bCoilInputs, 0, (int)e_COIL_INPUT.e_MAX);
            }
            nRet |= CoilReadResult.nRet;
        
            var DiscreteInputReadResult = ReadInputBitBlock(0, (ushort)e_DISCRETE_INPUT.e_MAX);
            // Unlike the other three blocks, discrete inputs are copied only when their read
            // returned 0, and without taking the lock.
            if (DiscreteInputReadResult.nRet == 0)
            {
                Buffer.BlockCopy(DiscreteInputReadResult.buffers, 0, m_bDiscreteInputs, 0, (int)e_DISCRETE_INPUT.e_MAX);
            }

            nRet |= DiscreteInputReadResult.nRet;

            var HoldingRegReadResult = ReadWordBlock(0, (ushort)e_HOLDING_REGISTER.e_MAX);
            lock (m_SyncLock)
            {
                // Registers are two-byte ushorts, so the byte count is doubled: 11 registers are
                // 22 bytes.
                Buffer.BlockCopy(HoldingRegReadResult.buffers, 0, m_usHoldingRegisteres, 0, (int)e_HOLDING_REGISTER.e_MAX * 2);
            }
             
            nRet |= HoldingRegReadResult.nRet;

            var ReadResult = ReadInputWordBlock(0, (ushort)e_INPUT_REGISTER.e_MAX);
            lock (m_SyncLock)
            {
                Buffer.BlockCopy(ReadResult.buffers, 0, m_usInputRegisteres, 0, (int)e_INPUT_REGISTER.e_MAX * 2);
            }

            nRet |= ReadResult.nRet;

            return nRet;
        }

        /// <summary>
        /// Sends queued coils first, then queued holding registers, each to the address equal to
        /// its array index, and returns the OR of the write results.
        /// </summary>
        private int ModbusTcpMasterWrite()
        {
            int nRet = 0;

            for (int i = 0; i < (int)e_COIL_INPUT.e_MAX; i++)
            {
                // Only queued coils are sent. Each one is taken and cleared in one step before the
                // write, so a value queued meanwhile waits for the next scan, and a failed value is
                // not retried.
                int nValue = Interlocked.Exchange(ref CoilInputs_For_Write[i], -1);
                if (nValue == -1)
                    continue;

                // Any value other than 1, in practice the 0 that the Set methods queue, writes
                // false.
                nRet |= WriteBit((ushort)i, (nValue == 1) ? true : false);
            }


            for (int i = 0; i < (int)e_HOLDING_REGISTER.e_MAX; i++)
            {
                short sValue = Interlocked.Exchange(ref HoldingRegisteres_For_Write[i], (short)-1);
                if (sValue == -1)
                    continue;

                    // The short is sent as its bit pattern. Each slot was cleared above, whether or
                    // not this write succeeds.
                    nRet |= WriteWord((ushort)i, sValue);
            }

            return nRet; 
        }

        /// <summary>
        /// The coil Set methods only queue a 0 or a 1; the next scan sends it, and a newer call
        /// made before then replaces the queued value.
        /// </summary>
        public void SetPulsePickerAlignment(eLaserAlignment eAlignment)
        {
            if (eAlignment == eLaserAlignment.NO)
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_PULSE_PICKER_ALIGNMENT_SYNC] = 0;
            else
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_PULSE_PICKER_ALIGNMENT_SYNC] = 1;
        }

        public void SetTrigger(eLaserTrigger eTrigger)
        {
            if (eTrigger == eLaserTrigger.EXTERNAL)
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_TRIGGER_SYNC] = 0;
            else
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_TRIGGER_SYNC] = 1;
        }

        public void SetPulsePickerTrigger(eLaserTrigger eTrigger)
        {
            if (eTrigger == eLaserTrigger.EXTERNAL)
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_PULSE_PICKER_TRIGGER_SYNC] = 0;
            else
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_PULSE_PICKER_TRIGGER_SYNC] = 1;
        }

        public void SetGate(eLaserGate eGate)
        {
            if (eGate == eLaserGate.EXTERNAL)
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_GATE_SYNC] = 0;
            else
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_GATE_SYNC] = 1;
        }

        public void SetAlignment(eLaserAlignment eAlignment)
        {
            if (eAlignment == eLaserAlignment.NO)
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_ALIGNMENT_SYNC] = 0;
            else
                CoilInputs_For_Write[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_ALIGNMENT_SYNC] = 1;
        }

        /// <summary>
        /// The register setters queue the value and return 1 at once; the result says nothing about
        /// the later write.
        /// </summary>
        public int SetWidth(short usValue)
        {  
            HoldingRegisteres_For_Write[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_WIDTH] = usValue;       
            return 1;
        }

        public int SetDelay(short usValue)
        {
            HoldingRegisteres_For_Write[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_DELAY] = usValue;
            return 1;
        }
        public int SetFrequency(short usValue)
        {
            HoldingRegisteres_For_Write[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_FREQUENCY_SET] = usValue;
            return 1;
        }

        public int SetPulsePickerFrequencyMin( ushort usValue)
        {           
            return 1;
        }

        public int SetTransmissionPercent(ushort usValue)
        {
            // The cast keeps the bit pattern: 40000 becomes -25536, and 65535 becomes -1, which
            // the write loop takes as an empty slot.
            HoldingRegisteres_For_Write[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_EFFICIENCY] = (short)usValue;
            return 1;
        }
        public int SetPulsePickerFrequency(short usValue)
        {
            HoldingRegisteres_For_Write[(int)e_HOLDING_REGISTER.e_PULSE_PICKER_FREQUENCY_SET] = usValue;
            return 1;
        }

        public int SetBurstMode(short usValue)
        {
            HoldingRegisteres_For_Write[(int)e_HOLDING_REGISTER.e_BURST_MODE] = usValue;
            return 1;
        }

        /// <summary>
        /// The getters read the arrays filled by the last scan, without the lock. Within a scan the
        /// read comes before the write, so a queued value shows up here only once a later scan
        /// reads it back.
        /// </summary>
        public UInt16 GetPulsePickerFrequency()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_PULSE_PICKER_FREQUENCY_SET];
        }

        public bool GetPulsePickerTrigger()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_PULSE_PICKER_TRIGGER_SYNC];
        }

        public bool GetPulsePickerAlignment()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_PULSE_PICKER_ALIGNMENT_SYNC];
        }

        public UInt16 GetBurstMode()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_BURST_MODE];
        }

        public UInt16 GetWidth()
        {
           return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_WIDTH];
        }

        public UInt16 GetDelay()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_DELAY];
        }

        public UInt16 GetFrequency()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_FREQUENCY_SET];
        }
        public bool GetTrigger()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_TRIGGER_SYNC];
        }

        public bool GetGate()
        {
            return CoilInputs[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_GATE_SYNC];
        }

        public bool GetAlignment()
        {
          return CoilInputs[(int)e_COIL_INPUT.e_EXTERNAL_MODULATOR_ALIGNMENT_SYNC];
        }

        public UInt16 GetTransmissionPercent()
        {
            return HoldingRegisteres[(int)e_HOLDING_REGISTER.e_EXTERNAL_MODULATOR_EFFICIENCY];
        }
    }
}
