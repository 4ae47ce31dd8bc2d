/*
 * Drives the sync, backup and restore buttons from a single profile service. Commands call the
 * service's Connect or Disconnect method and set triggered flags that disable the buttons. The
 * service's change events are marshalled onto the UI dispatcher, where the view model copies the
 * service's status, label status and triggered flag into its own properties; those properties
 * raise change notifications and re-query command enablement. BtnTextConverter turns a
 * DeviceConnectionStatus into a display string looked up in application resources.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Win7UI.Infrastructure;
using System.Windows.Threading;
using Microsoft.Win32;


namespace Prism.Modules.Sync
{
    public class MainViewModel : NotificationObject
    {
        /// <summary>
        /// The only service instance, created in the constructor. Every command calls into it, and
        /// every event handler reads its state back from it.
        /// </summary>
        private ISyncProfileService syncProfile = null;
        /// <summary>
        /// Each area has two values: the operation status, which decides whether the command
        /// connects or disconnects, and a separate label status that is exposed on its own.
        /// </summary>
        private DeviceConnectionStatus syncStatus;
        private DeviceConnectionStatus labelsyncStatus;
        private DeviceConnectionStatus labelbackupStatus;
        private DeviceConnectionStatus backupStatus;
        private DeviceConnectionStatus restoreStatus;
        private DeviceConnectionStatus labelrestoreStatus;
        /// <summary>
        /// While one of these flags is true, the matching command's CanExecute returns false.
        /// </summary>
        private bool syncTrigged = false;
        private bool backupTrigged = false;
        private bool restoreTrigged = false;
        private bool audioAvailable = true;
        private bool hsAvailable = true;
        private bool hfAvailable = true;
        
        #region SyncCommand

        private DelegateCommand<object> syncCommand;

        /// <summary>
        /// Reads Application.Current, so the view model must be built while a WPF Application
        /// exists; if Application.Current is null, this line throws. The commands are created
        /// before Initialize subscribes to service events, because the handlers set the triggered
        /// properties, which call RaiseCanExecuteChanged on those commands.
        /// </summary>
        public MainViewModel()
        {
            this.Dispatcher = System.Windows.Application.Current.Dispatcher;

            this.SyncCommand = new DelegateCommand<object>(SyncExecute, CanSyncExecute);
            this.BackupCommand = new DelegateCommand<object>(BackupExecute, CanBackupExecute);
            this.RestoreCommand = new DelegateCommand<object>(RestoreExecute, CanRestoreExecute);
            syncProfile =new SyncProfileService();                
            Initialize();
        }

        /// <summary>
        /// Assigns the fields directly rather than through the properties, so no change
        /// notification is raised for these starting values. Sync starts at DEVCIE_STATE_SYNC, so
        /// the first click calls ConnectSync. Restore starts at DEVCIE_STATE_RESTORE, which is not
        /// DEVCIE_STATE_CONNECTED, so the first restore click calls ConnectRestore. Each call adds
        /// another subscription, so a second call would make every handler run twice per event.
        /// </summary>
        void Initialize()
        {
            syncTrigged = false;
            backupTrigged = false;
            restoreTrigged = false;
            audioAvailable = true;
            hsAvailable = true;
            hfAvailable = true;
            labelsyncStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
            syncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC;
            labelbackupStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
            backupStatus = DeviceConnectionStatus.DEVCIE_STATE_BACKUP;
            restoreStatus = DeviceConnectionStatus.DEVCIE_STATE_RESTORE;
            labelrestoreStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
            syncProfile.OnSyncStatusChanged += new ProfilePropertyChanged(OnSyncStatusChanged);
            syncProfile.OnBackupStatusChanged += new ProfilePropertyChanged(OnBackupStatusChanged);
            syncProfile.OnRestoreStatusChanged += new ProfilePropertyChanged(OnRestoreStatusChanged);

        }

        private System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// The service event may be raised off the UI thread, so the copy is queued through the
        /// captured Dispatcher. The lambda reads the service's getters when it runs, not when the
        /// event fired, so several quick events can all copy the latest values.
        /// </summary>
        private void OnSyncStatusChanged()
        {
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                SyncStatus = syncProfile.SyncStatus;
                labelSyncStatus = syncProfile.labelSyncStatus;
                SyncTrigged = syncProfile.SyncTrigged;
            }));
        }
        private void OnRestoreStatusChanged()
        {
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                RestoreStatus = syncProfile.RestoreStatus;
                labelRestoreStatus = syncProfile.labelRestoreStatus;
                RestoreTrigged = syncProfile.RestoreTrigged;
            }));
        }
        private void OnBackupStatusChanged()
        {
            Dispatcher.BeginInvokeWithSecure(DispatcherPriority.Normal, new Action(() =>
            {
                BackupStatus = syncProfile.BackupStatus;
                labelBackupStatus = syncProfile.labelBackupStatus;
                BackupTrigged = syncProfile.BackupTrigged;
            }));
        }
        public DelegateCommand<object> SyncCommand
        {
            get
            {
                return this.syncCommand;
            }
            set
            {
                if (value != this.syncCommand)
                {
                    this.syncCommand = value;
                    this.RaisePropertyChanged("SyncCommand");
                }
            }
        }

        /// <summary>
        /// Toggles on the operation status: only DEVCIE_STATE_SYNC starts a sync, and any other
        /// status stops it. It then sets all three triggered flags, which disables the sync and
        /// backup commands until the service reports SyncTrigged and BackupTrigged back as false
        /// through the handlers.
        /// </summary>
        void SyncExecute(object param)
        {

            if (syncStatus == DeviceConnectionStatus.DEVCIE_STATE_SYNC)
            {
                syncProfile.ConnectSync();
            }
            else
            {
                syncProfile.DisconnectSync(); 
            }
            SyncTrigged = true;
            BackupTrigged = true;
            RestoreTrigged = true;
            // Writes 1 here, 2 from BackupExecute and 3 from RestoreExecute.
            isClick.clickUnit = 1;
        }       
        bool CanSyncExecute(object param)
        {
            return !syncTrigged;
        }

        private DelegateCommand<object> backupCommand;
        public DelegateCommand<object> BackupCommand
        {
            get
            {
                return this.backupCommand;
            }
            set
            {
                if (value != this.backupCommand)
                {
                    this.backupCommand = value;
                    this.RaisePropertyChanged("BackupCommand");
                }
            }
        }



       /// <summary>
       /// Toggles on DEVCIE_STATE_CONNECTED, so every other restore status, including the initial
       /// DEVCIE_STATE_RESTORE, calls ConnectRestore. Unlike sync and backup, this leaves the
       /// triggered flags unchanged. Its enablement therefore changes only through
       /// CanRestoreExecute's other conditions and the values the service reports.
       /// </summary>
       void RestoreExecute(object param)
        {

            if (restoreStatus == DeviceConnectionStatus.DEVCIE_STATE_CONNECTED)
            {
                syncProfile.DisconnectRestore();
            }
            else 
            {
                syncProfile.ConnectRestore();
            }
            isClick.clickUnit = 3;
        }

       /// <summary>
       /// Raises CanExecuteChanged only when the value actually changes. SyncTrigged and
       /// BackupTrigged raise it on every assignment, even when the value is the same.
       /// </summary>
       bool RestoreTrigged
       {
           get
           {
               return restoreTrigged;
           }
           set
           {
               if (restoreTrigged != value)
               {

                   restoreTrigged = value;
                    RestoreCommand.RaiseCanExecuteChanged();
               }

           }
       }
       private bool SyncTrigged
       {
           get
           {
               return syncTrigged;
           }
           set
           {
               syncTrigged = value;
               syncCommand.RaiseCanExecuteChanged();
           }
       }
       private bool BackupTrigged
       {
           get
           {
               return backupTrigged;
           }
           set
           {
               backupTrigged = value;
                BackupCommand.RaiseCanExecuteChanged();
           }
       }
       /// <summary>
       /// Enabled only when the local side and the device both support restoreAPI, no restore is
       /// triggered, and the restore status is not DEVCIE_STATE_CONNECTING. For example, a status
       /// of DEVCIE_STATE_CONNECTED with restoreTrigged false and both sides supporting restoreAPI
       /// gives true.
       /// </summary>
       bool CanRestoreExecute(object param)
       {
           return CommData.isLocalSupport(isServiceSupported.restoreAPI) && ApplicationInfo.Instance.IsServiceSupport(isServiceSupported.restoreAPI)&& !restoreTrigged && !(restoreStatus == DeviceConnectionStatus.DEVCIE_STATE_CONNECTING);
       }
        private DelegateCommand<object> restoreCommand;
        public DelegateCommand<object> RestoreCommand
        {
            get
            {
                return this.restoreCommand;
            }
            set
            {
                if (value != this.restoreCommand)
                {
                    this.restoreCommand = value;
                    this.RaisePropertyChanged("RestoreCommand");
                }
            }
        }
        /// <summary>
        /// Mirrors SyncExecute. DEVCIE_STATE_BACKUP starts a backup, any other status stops it, and
        /// all three triggered flags are then set.
        /// </summary>
        void BackupExecute(object param)
        {
            if (backupStatus == DeviceConnectionStatus.DEVCIE_STATE_BACKUP)
            {
                syncProfile.ConnectBackup();
            }
            else 
            {
                syncProfile.DisconnectBackup();
            }

            SyncTrigged = true;
            BackupTrigged = true;
            RestoreTrigged = true;
            isClick.clickUnit = 2;
        }
        bool CanBackupExecute(object param)
        {
            return !backupTrigged;
        }
        

        #endregion

      /// <summary>
      /// Opens the key read-only. The result is false if the key is missing, if NeedRestoreItem is
      /// absent, or if its text form is "0" or empty; any other value, such as "1", gives true. The
      /// registry is read on every call, including each read of bkpResSupport.
      /// </summary>
      public static bool isbkpResSupport()
      {
          
          RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pritebex\VistaAddOn", false);
          if (regkey == null)
          {
              return false;
          }
          object objNeedRestore = regkey.GetValue("NeedRestoreItem");
          if (null != objNeedRestore)
          {
              string strUserResPath = objNeedRestore.ToString();
              if (!strUserResPath.Equals("0") && strUserResPath != string.Empty)
              {
                  return true;
              }
          }
          return false;
      }
        /// <summary>
        /// Recomputed on every read and never announced through PropertyChanged, so a binding sees
        /// whatever support state exists when it reads. The value is Collapsed unless both the
        /// device and the local side support syncAPI.
        /// </summary>
        public Visibility SyncSupported
        {
            get
            {
                if (!ApplicationInfo.Instance.IsServiceSupport(isServiceSupported.syncAPI) || !CommData.isLocalSupport(isServiceSupported.syncAPI))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        
        }
        public Visibility bkpResSupport
        {
            get
            {
                if (!isbkpResSupport()) 
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            
        }

        /// <summary>
        /// The status properties below are set only from the dispatcher handlers. Their private
        /// setters raise PropertyChanged only when the value changes, so repeated events with the
        /// same status cause no UI update.
        /// </summary>
        public DeviceConnectionStatus SyncStatus
        {
            get
            {
                return syncStatus;
            }
            private set
            {
                if (syncStatus != value)
                {
                    syncStatus = value;
                    RaisePropertyChanged("SyncStatus");
                }
            }
        }
        public DeviceConnectionStatus labelSyncStatus
        {
            get 
            {
                return labelsyncStatus;
            }
            private set 
            {
                if (labelsyncStatus != value) 
                {
                    labelsyncStatus = value;
                    RaisePropertyChanged("labelSyncStatus");
                }
            }
        }
        public DeviceConnectionStatus labelBackupStatus
        {
            get
            {
                return labelbackupStatus;
            }
            private set
            {
                if (labelbackupStatus != value)
                {
                    labelbackupStatus = value;
                    RaisePropertyChanged("labelBackupStatus");
                }
            }
        }
         public DeviceConnectionStatus labelRestoreStatus
        {
            get
            {
                return labelrestoreStatus;
            }
            private set
            {
                if (labelrestoreStatus != value)
                {
                    labelrestoreStatus = value;
                    RaisePropertyChanged("labelRestoreStatus");
                }
            }
        }

        public DeviceConnectionStatus BackupStatus
        {
            get
            {
                return backupStatus;
            }
            private set
            {
                if (backupStatus != value)
                {
                    backupStatus = value;
                    RaisePropertyChanged("BackupStatus");
                }
            }
        }


        public DeviceConnectionStatus RestoreStatus
        {
            get
            {
                return restoreStatus;
            }
            private set
            {
                if (restoreStatus != value)
                {
                    restoreStatus = value;
                    RaisePropertyChanged("RestoreStatus");
                }
            }
        }

        private delegate void ProfilePropertyChangedDelegate();
    }
    /// <summary>
    /// One-way converter from a status to a localized label. The resource key is always the enum
    /// member's name, so DEVCIE_STATE_SYNC is looked up under "DEVCIE_STATE_SYNC".
    /// </summary>
    [ValueConversion(typeof(DeviceConnectionStatus), typeof(string))]
    public class BtnTextConverter : IValueConverter
    {
        /// <summary>
        /// Returns an empty string instead of null when the key is missing or maps to a value that
        /// is not a string, so a missing resource shows blank text rather than failing.
        /// </summary>
        string GetStringFromResource(string id)
        {
            string st = Application.Current.Resources[id] as string;
            if (st != null)
            {
                return st;
            }
            return String.Empty;
        }

        /// <summary>
        /// Unboxes the value directly, so a null value throws, and so does a boxed value of an
        /// unrelated type. Every declared member has a case below, so the default branch is reached
        /// only for numbers outside the enum, such as (DeviceConnectionStatus)31, which throws
        /// ArgumentException.
        /// </summary>
        public object Convert(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            DeviceConnectionStatus status = (DeviceConnectionStatus)value;
            string str;

            switch (status)
            {
                //device connection status
                case DeviceConnectionStatus.STATUS_CONNECTED:
                    str = GetStringFromResource("STATUS_CONNECTED");
                    break;
                case DeviceConnectionStatus.STATUS_DISCONNECTED:
                    str = GetStringFromResource("STATUS_DISCONNECTED");
                    break;
                case DeviceConnectionStatus.STATUS_CONNECTING:
                    str = GetStringFromResource("STATUS_CONNECTING");
                    break;

                //profile connection status
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTED:
                    str = GetStringFromResource("DEVCIE_STATE_CONNECTED");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_CONNECTING:
                    str = GetStringFromResource("DEVCIE_STATE_CONNECTING");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT:
                    str = GetStringFromResource("DEVCIE_STATE_DISCONNECT");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_DISCONNECTING:
                    str = GetStringFromResource("DEVCIE_STATE_DISCONNECTING");
                    break;

                //sync status
                case DeviceConnectionStatus.DEVCIE_STATE_SYNCING:
                    str = GetStringFromResource("DEVCIE_STATE_SYNCING");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_SYNC:
                    str = GetStringFromResource("DEVCIE_STATE_SYNC");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING:
                    str = GetStringFromResource("DEVCIE_STATE_SYNC_ING");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_GETTING_VCARD:
                    str = GetStringFromResource("DEVCIE_STATE_GETTING_VCARD");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VCARD:
                    str = GetStringFromResource("DEVCIE_STATE_PUTTING_VCARD");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_GETTING_VCAL:
                    str = GetStringFromResource("DEVCIE_STATE_GETTING_VCAL");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VCAL:
                    str = GetStringFromResource("DEVCIE_STATE_PUTTING_VCAL");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_GETTING_INBOX:
                    str = GetStringFromResource("DEVCIE_STATE_GETTING_INBOX");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_PUTTING_INBOX:
                    str = GetStringFromResource("DEVCIE_STATE_PUTTING_INBOX");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_GETTING_OUTBOX:
                    str = GetStringFromResource("DEVCIE_STATE_GETTING_OUTBOX");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_PUTTING_OUTBOX:
                    str = GetStringFromResource("DEVCIE_STATE_PUTTING_OUTBOX");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_GETTING_SENTMAIL:
                    str = GetStringFromResource("DEVCIE_STATE_GETTING_SENTMAIL");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_PUTTING_SENTMAIL:
                    str = GetStringFromResource("DEVCIE_STATE_PUTTING_SENTMAIL");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_GETTING_VNOTE:
                    str = GetStringFromResource("DEVCIE_STATE_GETTING_VNOTE");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VNOTE:
                    str = GetStringFromResource("DEVCIE_STATE_PUTTING_VNOTE");
                    break;
                case DeviceConnectionStatus.DEVICE_STATE_READING_PIM:
                    str = GetStringFromResource("DEVICE_STATE_READING_PIM");
                    break;
                case DeviceConnectionStatus.DEVICE_STATE_WRITTING_PIM:
                    str = GetStringFromResource("DEVICE_STATE_WRITTING_PIM");
                    break;
                case DeviceConnectionStatus.DEVICE_STATE_CANCELLING:
                    str = GetStringFromResource("DEVICE_STATE_CANCELLING");
                    break;
                case DeviceConnectionStatus.STATUS_BACKUPING:
                    str = GetStringFromResource("STATUS_BACKUPING");
                    break;
                case DeviceConnectionStatus.STATUS_RESTORING:
                    str = GetStringFromResource("STATUS_RESTORING");
                    break;
                //sync status2
                case DeviceConnectionStatus.DEVCIE_STATE_BACKUP:
                    str = GetStringFromResource("DEVCIE_STATE_BACKUP");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_BACKUPING:
                    str = GetStringFromResource("DEVCIE_STATE_BACKUPING");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_RESTORING:
                    str = GetStringFromResource("DEVCIE_STATE_RESTORING");
                    break;
                case DeviceConnectionStatus.DEVCIE_STATE_RESTORE:
                    str = GetStringFromResource("DEVCIE_STATE_RESTORE");
                    break;
                default:
                    throw new ArgumentException("BtnTextConverter");

            }

            return str;
        }

        /// <summary>
        /// Throwing NotSupportedException here limits the converter to one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

       
    }
}
