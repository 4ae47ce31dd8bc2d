// Stand-in for Win7UI.Infrastructure, the shared library of the Bluetooth manager's shell (Win7UI).
// Only the members the Sync module calls. The shell (here the example host, or a test) records the
// device the user picked, the services that device offers and the services of the PC's stack.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using CommApiInterop.BtvSdk;

namespace Win7UI.Infrastructure
{
    public delegate void ProfilePropertyChanged();

    public class BaseProfileService
    {
    }

    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public enum isServiceSupported
    {
        syncAPI,
        restoreAPI,
    }

    public class ApplicationInfo
    {
        public static readonly ApplicationInfo Instance = new ApplicationInfo();

        private readonly Dictionary<ulong, List<isServiceSupported>> deviceServices = new Dictionary<ulong, List<isServiceSupported>>();

        // The device the user picked.
        public BLUETOOTH_DEVICE_ADDRESS Address { get; set; }

        public void RecordServices(ulong addr, params isServiceSupported[] services)
        {
            deviceServices[addr] = new List<isServiceSupported>(services);
        }

        public bool IsServiceSupport(isServiceSupported service)
        {
            List<isServiceSupported> services;
            return deviceServices.TryGetValue(Address.addr, out services) && services.Contains(service);
        }
    }

    public static class CommData
    {
        // The services of the PC's Bluetooth stack.
        public static readonly List<isServiceSupported> LocalServices = new List<isServiceSupported>();

        public static bool isLocalSupport(isServiceSupported service)
        {
            return LocalServices.Contains(service);
        }
    }

    public static class DispatcherExtensions
    {
        // Queues the delegate on the dispatcher, unless the dispatcher is shutting down.
        public static void BeginInvokeWithSecure(this Dispatcher dispatcher, DispatcherPriority priority, Delegate method)
        {
            if (!dispatcher.HasShutdownStarted)
            {
                dispatcher.BeginInvoke(priority, method);
            }
        }
    }
}
