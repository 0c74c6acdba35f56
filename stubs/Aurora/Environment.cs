// Stand-in for the host program's environment (namespaces Aurora, Aurora.Api.Manager): the device manager, the event
// bus and the reach from WPF's Application to the running environment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Aurora.Api;
using Aurora.Api.Manager;
using Newtonsoft.Json;

namespace Aurora
{
    public interface IAuroraEnvironment
    {
        IDeviceManager DeviceManager { get; }
        IRecipeManager RecipeManager { get; }
        EventPublisher EventPublisher { get; }
        EventPublisher EventObservable { get; }
    }

    /// <summary>The running host: one per process, reached by the plug-in through Application.Current.AuroraEnv().</summary>
    public class AuroraEnvironment : IAuroraEnvironment
    {
        public static AuroraEnvironment Current { get; private set; }

        public AuroraEnvironment()
        {
            DeviceManager = new DeviceManager();
            EventPublisher = new EventPublisher();
            Current = this;
        }

        public IDeviceManager DeviceManager { get; }
        public IRecipeManager RecipeManager { get; } = new RecipeManager();
        public EventPublisher EventPublisher { get; }
        public EventPublisher EventObservable => EventPublisher;
    }

    public static class ApplicationExt
    {
        public static IAuroraEnvironment AuroraEnv(this Application app) => AuroraEnvironment.Current;

        /// <summary>The host's localized text for a key; this stand-in has no string tables, so every key is missing and
        /// the key itself (or, when useKey is false, the fallback) is returned.</summary>
        public static string FindStrToken(this Application app, string key, bool useKey, string fallback) => useKey ? key : fallback;
    }

    /// <summary>The host's event bus.</summary>
    public class EventPublisher
    {
        internal static readonly EventPublisher Shared = new EventPublisher();

        private readonly Subject<EventMessage> _subject = new Subject<EventMessage>();

        public void Publish(EventMessage message) => _subject.OnNext(message);

        public IObservable<EventMessage> ReceiveAsync<T>(string eventId) => AsObservable(eventId);

        public IObservable<EventMessage> AsObservable(string eventId) => _subject.Where(m => m.Id == eventId);
    }
}

namespace Aurora.Api.Manager
{
    public interface IDeviceManager
    {
        Device this[string deviceId] { get; }
        Device GetDevice(string deviceId);
        IDeviceConfig GetDeviceConfig(string deviceId);
        void SaveDeviceConfig(string deviceId);
        void LoadDeviceConfig(string deviceId);
    }

    /// <summary>Holds the devices and their configs by id; configs are saved as JSON files in ConfigDirectory.</summary>
    public class DeviceManager : IDeviceManager
    {
        private readonly Dictionary<string, (Device device, IDeviceConfig config)> _devices = new Dictionary<string, (Device, IDeviceConfig)>();

        public string ConfigDirectory { get; set; } = "Config";

        public void Add(Device device, IDeviceConfig config)
        {
            lock (_devices) _devices[device.DeviceId] = (device, config);
        }

        public Device this[string deviceId] => GetDevice(deviceId);

        public Device GetDevice(string deviceId)
        {
            lock (_devices) return deviceId != null && _devices.TryGetValue(deviceId, out var entry) ? entry.device : null;
        }

        public IDeviceConfig GetDeviceConfig(string deviceId)
        {
            lock (_devices) return deviceId != null && _devices.TryGetValue(deviceId, out var entry) ? entry.config : null;
        }

        public void SaveDeviceConfig(string deviceId)
        {
            var config = GetDeviceConfig(deviceId);
            if (config == null) return;
            Directory.CreateDirectory(ConfigDirectory);
            File.WriteAllText(ConfigPath(deviceId), JsonConvert.SerializeObject(config, Formatting.Indented, JsonSettings));
        }

        /// <summary>Reads the saved config into the same config object the device holds.</summary>
        public void LoadDeviceConfig(string deviceId)
        {
            var config = GetDeviceConfig(deviceId);
            if (config != null && File.Exists(ConfigPath(deviceId)))
                JsonConvert.PopulateObject(File.ReadAllText(ConfigPath(deviceId)), config, JsonSettings);
        }

        private string ConfigPath(string deviceId) => Path.Combine(ConfigDirectory, deviceId + ".json");

        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
        };
    }

    public interface IRecipeItem { }

    public interface IRecipeManager
    {
        IRecipeItem this[string id] { get; }
    }

    /// <summary>The host's recipes; this stand-in holds none.</summary>
    public class RecipeManager : IRecipeManager
    {
        public IRecipeItem this[string id] => null;
    }
}
