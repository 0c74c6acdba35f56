// Stand-in for the host program's device API (namespaces Aurora.Api, Aurora.Api.Interfaces, Aurora.Memory,
// Aurora.Api.Enum, Aurora.Api.ViewModels): the Device base class, device configs and the logger, with the members the
// plug-in calls and their plain behaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aurora.Api
{
    public enum DeviceType { Laser, FiberLaser, PowerMeter, IO }

    public enum CommunicationType { Null, Serial, Socket, Modbus }

    public interface IConnConfig { }

    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; set; }
    }

    /// <summary>A device of the host: activation calls DoActivate with the device's config, alarms are kept in a list.</summary>
    public abstract class Device
    {
        private readonly List<int> _alarms = new List<int>();
        private IDeviceConfig _config;

        public string DeviceId { get; set; }
        public DeviceType Type { get; set; }
        public CommunicationType CommType { get; set; }
        public bool IsSimul { get; set; }
        public bool IsActivated { get; protected set; }
        public bool IsCommError { get; set; }

        protected EventPublisher EventPublisher => AuroraEnvironment.Current?.EventPublisher ?? EventPublisher.Shared;

        protected virtual int DoActivate(IDeviceConfig config) => 0;
        protected virtual int DoDeactivate() => 0;

        /// <summary>Activates with the config the device manager holds for this device.</summary>
        public int Activate()
        {
            return Activate(AuroraEnvironment.Current?.DeviceManager.GetDeviceConfig(DeviceId) ?? _config);
        }

        public int Activate(IDeviceConfig config)
        {
            _config = config;
            int ret = DoActivate(config);
            IsActivated = ret == 0;
            if (IsActivated)
                EventPublisher.Publish(new EventMessage(DeviceId, "AURORA_SYS_DEVICE_ACTIVATED", DeviceId));
            return ret;
        }

        public int Deactivate()
        {
            int ret = DoDeactivate();
            IsActivated = false;
            EventPublisher.Publish(new EventMessage(DeviceId, "AURORA_SYS_DEVICE_DEACTIVATED", DeviceId));
            return ret;
        }

        public void AddAlarm(int code, bool notify)
        {
            lock (_alarms) if (!_alarms.Contains(code)) _alarms.Add(code);
        }

        public void ClearAlarm(params int[] codes)
        {
            lock (_alarms) _alarms.RemoveAll(codes.Contains);
        }

        public List<int> GetAlarmList()
        {
            lock (_alarms) return _alarms.ToList();
        }

        public virtual void ClearAlarms()
        {
            lock (_alarms) _alarms.Clear();
        }
    }

    /// <summary>The host's logger: writes lines to standard error and hands each line to the log views of its category.</summary>
    public class Logger
    {
        public static event Action<string, string> Written;

        private readonly string _name;
        private readonly string _category;

        public Logger(string name) : this(name, name) { }

        public Logger(string name, string category)
        {
            _name = name;
            _category = category;
        }

        private void Write(string level, string msg, string func = null)
        {
            string line = $"{DateTime.Now:HH:mm:ss.fff} {level} [{_name}] {(func == null ? "" : func + ": ")}{msg}";
            if (level != "V" && level != "D") Console.Error.WriteLine(line);
            Written?.Invoke(_category, line);
        }

        public void V(string msg, string func = null) => Write("V", msg, func);
        public void D(string msg, string func = null) => Write("D", msg, func);
        public void I(string msg, string func = null) => Write("I", msg, func);
        public void W(string msg, string func = null) => Write("W", msg, func);
        public void E(string msg, string func = null) => Write("E", msg, func);
        public void FuncE(string msg, string func) => Write("E", msg, func);

        public static void E(string name, string msg, string func) => new Logger(name).Write("E", msg, func);
    }

    public class EventMessage
    {
        public EventMessage(string sender, string id, object param)
        {
            Sender = sender;
            Id = id;
            Param = param;
        }

        public string Sender { get; }
        public string Id { get; }
        public object Param { get; }
    }
}

namespace Aurora.Api.Interfaces { }

namespace Aurora.Memory { }

namespace Aurora.Api.Enum { }

namespace Aurora.Api.ViewModels { }
