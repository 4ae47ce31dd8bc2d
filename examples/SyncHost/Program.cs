// The start: does the shell's part for the Sync module, and no more.
// Usage: SyncHost <device address>, e.g. SyncHost 00:1A:7D:DA:71:13
using System;
using System.Windows;
using CommApiInterop.BtvSdk;
using Prism.Modules.Sync;
using Win7UI.Infrastructure;

namespace SyncHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application app = new Application();
            ResourceDictionary strings = new ResourceDictionary();
            // The module's strings are merged into the application resources before MainView is
            // constructed, so lookups made while the view is built can find them.
            strings.Source = new Uri("pack://application:,,,/SyncModule;component/Strings.xaml");
            app.Resources.MergedDictionaries.Add(strings);

            BLUETOOTH_DEVICE_ADDRESS address = new BLUETOOTH_DEVICE_ADDRESS();
            // Colons are stripped and the rest is read as hexadecimal, so 00:1A:7D:DA:71:13
            // becomes 0x001A7DDA7113; a missing argument or a non-hex digit throws here.
            address.addr = Convert.ToUInt64(args[0].Replace(":", ""), 16);
            ApplicationInfo.Instance.Address = address;
            ApplicationInfo.Instance.RecordServices(address.addr, isServiceSupported.syncAPI, isServiceSupported.restoreAPI);
            CommData.LocalServices.Add(isServiceSupported.syncAPI);
            CommData.LocalServices.Add(isServiceSupported.restoreAPI);

            Window window = new Window();
            window.Title = "Sync";
            window.Content = new MainView();
            // Run shows the window and blocks in the dispatcher loop until it closes; WPF requires
            // the STAThread attribute on Main for this.
            app.Run(window);
        }
    }
}
