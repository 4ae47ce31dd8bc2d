/*
 * A WPF user control and a constants class. The control's constructor attaches a new MainViewModel
 * as its data context before loading its XAML, and its three click handlers do nothing. SyncUtil
 * only groups static numeric flag values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Win7UI.Infrastructure;
using System.Windows.Threading;
namespace Prism.Modules.Sync
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            // Assigning the view model before InitializeComponent means the elements created from
            // XAML inherit this data context as soon as they exist.
            this.DataContext = new MainViewModel();
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_Backup(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_Restore(object sender, RoutedEventArgs e)
        {
        }
        

    }

    /// <summary>
    /// The fields are static readonly rather than const, so callers read them at run time instead
    /// of compiling the values into their own code.
    /// </summary>
    public class SyncUtil
    {
        public static readonly uint AUDIO_FLAG_UI = 0x00001000;
        public static readonly uint AUDIO_CONNECT = 0x00000100;
        public static readonly uint AUDIO_DISCONNECT = 0x00000101;
        public static readonly uint AUDIO_GETSTATUS = 0x00000102;

        public static readonly UInt32 SYNC_CONNTECTED= 0x10;
        public static readonly UInt32 SYNC_DISCONNECTED= 0x20;
        public static readonly UInt32 SYNC_CONNECTING= 0x30;

        public static readonly UInt32 SYNC= 0x100;
        public static readonly UInt32 BACKUP= 0x200;
        public static readonly UInt32 RESTORE = 0x300;
    }
}
