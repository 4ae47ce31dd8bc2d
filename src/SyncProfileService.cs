/*
 * Tracks the state of sync, backup and restore operations with a phone and reports it through
 * three change events. Commands go out through SyncClient, tagged with the application's device
 * address. Status notifications come back through the client's OnSyncEvent into Update. Update
 * uses the shared static isClick.clickUnit to choose between the sync fields (value 1) and the
 * backup fields (value 2). Property setters raise the events with no arguments, so subscribers
 * must read the properties back. Restore does not use the client: it marshals the address into
 * unmanaged memory and dispatches it through CommApi.BtTrayDispatcher.
 */
using System;
using System.Runtime.InteropServices;
using CommApiInterop;
using Win7UI.Infrastructure;
using CommApiInterop.BtvSdk;
using System.Windows;
using System.Threading;
using Prism.Modules.Sync;
using System.Windows.Threading;
using Win32 = CommApiInterop.Win32;
using System.Timers;

namespace Prism.Modules.Sync
{
    public class SyncProfileService : BaseProfileService, ISyncProfileService
    {
        #region Declare syncStatus

        /// <summary>
        /// Identifies the dispatch target when ConnectRestore sends the restore request through
        /// BtTrayDispatcher.
        /// </summary>
        private static readonly Guid BttrayGuid = new Guid("9FA24ACB-2576-4788-8221-46F24E7603A7");

        #endregion Declare syncStatus

        /// <summary>
        /// Exposed unchanged through the GUID property.
        /// </summary>
        Guid guid = new Guid("5E15597F-C113-47C1-99CD-F41C6C6C6ADA");

        IDisposable action;

        /// <summary>
        /// Filled in the constructor from the application's current device address.
        /// </summary>
        Win32.BLUETOOTH_ADDRESS addr;

        /// <summary>
        /// Sends the command codes, and raises the status notifications that Update handles.
        /// </summary>
        SyncClient Client;

        public Guid GUID
        {
            get
            {
                return guid;
            }
        }
        #region Status
        /// <summary>
        /// The three events carry no data; each is raised by the matching Fire method after a field
        /// has been written.
        /// </summary>
        public event ProfilePropertyChanged OnSyncStatusChanged;
        public event ProfilePropertyChanged OnBackupStatusChanged;
        public event ProfilePropertyChanged OnRestoreStatusChanged;
        /// <summary>
        /// The sync and backup status fields start at their idle state values.
        /// SYNC_START_STOP_INACTIVE puts them back to these values.
        /// </summary>
        private DeviceConnectionStatus syncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC;
        /// <summary>
        /// The Trigged flags are set by SendCmd and by Update. Their setters notify on every
        /// assignment, including when the value does not change.
        /// </summary>
        private bool syncTrigged=false;
        /// <summary>
        /// The label fields start as STATUS_DISCONNECTED and hold the detailed step text state,
        /// such as which item is being read or written.
        /// </summary>
        private DeviceConnectionStatus labelsyncStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
        private DeviceConnectionStatus backupStatus = DeviceConnectionStatus.DEVCIE_STATE_BACKUP;
        private DeviceConnectionStatus labelbackupStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
        private bool backupTrigged = false;
        private DeviceConnectionStatus restoreStatus = DeviceConnectionStatus.DEVCIE_STATE_RESTORE;
        private DeviceConnectionStatus labelrestoreStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
        private bool restoreTrigged = false;
        private SynchronizationContext SynchronizationContext { get; set; }
        /// <summary>
        /// Initialize runs before the client exists. The handler is attached only after the client
        /// is created, so every OnSyncEvent raised afterwards goes through OnCommApiNotify into
        /// Update.
        /// </summary>
        public SyncProfileService()
        {
            addr = new Win32.BLUETOOTH_ADDRESS();
            addr.rgBytes = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);

            Initialize();

            Client = new SyncClient();
            Client.OnSyncEvent += new OnSyncEventDelegate(OnCommApiNotify);
        }

        public DeviceConnectionStatus SyncStatus
        {
            get { return syncStatus; }
            // Only a real change raises OnSyncStatusChanged. Repeated SYNC_ING notifications
            // during a transfer therefore do not notify again through this property.
            private set
            {
                if (value != syncStatus)
                {
                    syncStatus = value;
                    FireSyncStatusChanged();
                }
            }
        }
        public bool SyncTrigged 
        {
            get { return syncTrigged; }
            // There is no equality check, so every assignment raises OnSyncStatusChanged. Update
            // assigns this on most notifications, so subscribers are called repeatedly.
            set  { syncTrigged = value;
            FireSyncStatusChanged();
            }
        }
        public bool BackupTrigged
        {
            get { return backupTrigged; }
            set  { backupTrigged = value;
            FireBackupStatusChanged();
            }
        }
        public bool RestoreTrigged
        {
            get { return restoreTrigged; }
            set  { restoreTrigged = value;
            FireRestoreStatusChanged();
            }
        }
     public DeviceConnectionStatus labelSyncStatus
        {
            get { return labelsyncStatus; }
            // Like SyncStatus, this setter notifies only on change, and it raises the sync event.
            private set
            {
                if (value != labelsyncStatus)
                {
                    labelsyncStatus = value;
                    FireSyncStatusChanged();
                }
            }
        }
     public DeviceConnectionStatus labelBackupStatus
     {
         get { return labelbackupStatus; }
         // Every assignment raises OnSyncStatusChanged, not OnBackupStatusChanged. Backup
         // subscribers in Update's clickUnit 2 branches still get an event, because BackupStatus
         // and BackupTrigged are also assigned there.
         private set
         {
             labelbackupStatus = value;
             FireSyncStatusChanged();
         }
     }
     public DeviceConnectionStatus labelRestoreStatus
     {
         get { return labelrestoreStatus; }
         // No equality check: every assignment raises OnRestoreStatusChanged.
         private set
         {
             labelrestoreStatus = value;
             FireRestoreStatusChanged();
         }
     }
        public DeviceConnectionStatus BackupStatus
     {
         get { return backupStatus; }
         // Unlike SyncStatus and RestoreStatus, there is no change check here. Each BackupStatus
         // assignment in Update raises OnBackupStatusChanged, even when the value is the same.
         private set
         {
             backupStatus = value;
             FireBackupStatusChanged();
         }
        }
        public DeviceConnectionStatus RestoreStatus
        {
            get { return restoreStatus; }
            // Notifies only when the value actually changes.
            private set
            {
                if (value != restoreStatus)
                {
                    restoreStatus = value;
                    FireRestoreStatusChanged();
                }
            }
        }
        #endregion

        #region Send Command
        /// <summary>
        /// The command goes to the client together with the application's address. SyncTrigged is
        /// then set to true, which raises OnSyncStatusChanged for every command, including the
        /// backup ones.
        /// </summary>
        private void SendCmd(int cmd)
        {
            Client.SendSyncCommand(cmd, ApplicationInfo.Instance.Address);
            SyncTrigged = true;
        }

        /// <summary>
        /// Each public sync or backup method only picks a command code for SendCmd. DisconnectSync
        /// and DisconnectBackup send the same code.
        /// </summary>
        public void ConnectSync()
        {
            SendCmd(1);
        }

        public void DisconnectSync()
        {
            SendCmd(0xD3);
        }

        public void ConnectBackup()
        {
            SendCmd(0x1C);
        }

        /// <summary>
        /// This method sends the same code as DisconnectSync, so at this level a backup disconnect
        /// cannot be told apart from a sync disconnect.
        /// </summary>
        public void DisconnectBackup()
        {
            SendCmd(0xD3);
        }
        /// <summary>
        /// Restore skips SyncClient and SendCmd, so no Trigged flag is set here. The address is
        /// built again from ApplicationInfo rather than reusing the addr field.
        /// </summary>
        public void ConnectRestore()
        {
            CommApiInterop.Win32.BLUETOOTH_ADDRESS addrs = new CommApiInterop.Win32.BLUETOOTH_ADDRESS();
            addrs.rgBytes = CommApi.ToRaw8BloothAddress(ApplicationInfo.Instance.Address.addr);

            // Marshal.SizeOf gives the unmanaged size of the structure. That size is used both for
            // the allocation and as the length argument of the dispatch call.
            int structSize = Marshal.SizeOf(addrs);
            IntPtr pSendAddrs = Marshal.AllocHGlobal(structSize);
            Marshal.StructureToPtr(addrs, pSendAddrs, true);

            CommApi.BtTrayDispatcher.Invoke(BttrayGuid, "COPYDATA_ID_RESTORE", pSendAddrs, (UInt32)structSize);
        }
     public void DisconnectRestore()
        {
        }

        private void Initialize()
        {
        }
        #endregion
        
        /// <summary>
        /// The Fire methods check for subscribers, then call them synchronously on whichever thread
        /// ran the property setter.
        /// </summary>
        private void FireSyncStatusChanged()
        {
            if (null != OnSyncStatusChanged)
            {
                OnSyncStatusChanged();
            }
        }
        private void FireBackupStatusChanged()
        {
            if (null != OnBackupStatusChanged)
            {
                OnBackupStatusChanged();
            }
        }
        private void FireRestoreStatusChanged()
        {
            if (null != OnRestoreStatusChanged)
            {
                OnRestoreStatusChanged();
            }
        }
        #region OnCommApiNotify
        /// <summary>
        /// Handler for SyncClient.OnSyncEvent. The bool returned by Update is discarded.
        /// </summary>
        public void OnCommApiNotify(CommApi.SYNC_STATUS eventType)
        {
            Update(eventType);
        }
        #endregion
     /// <summary>
     /// Maps one notification to status writes. For the progress events, isClick.clickUnit picks
     /// the target: 1 updates SyncStatus, labelSyncStatus and SyncTrigged; 2 updates the backup
     /// equivalents. Any other value, such as the initial 0, makes those cases do nothing. Example:
     /// with clickUnit 2 and GET_VCARD, BackupStatus becomes DEVCIE_STATE_SYNC_ING,
     /// labelBackupStatus becomes GETTING_VCARD and BackupTrigged becomes false. This raises
     /// backup, sync and backup events in that order. The method returns true for every input.
     /// </summary>
     public  bool Update(CommApi.SYNC_STATUS ev)
        {
            switch (ev)
            {
                // On SYNC, the active unit's Trigged flag is cleared and the other unit's flag is
                // set. RestoreTrigged is set to true regardless of clickUnit, even when clickUnit
                // is neither 1 nor 2.
                case CommApi.SYNC_STATUS.SYNC:
                    if(isClick.clickUnit == 1)
                    {
                     SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNCING;
                    SyncTrigged = false;
                    BackupTrigged = true;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNCING;
                    SyncTrigged =true;
                    BackupTrigged = false;
                    }
                      RestoreTrigged = true;
                    break;

                // Unlike SYNC and the item cases, the contact start sets the active unit's Trigged
                // flag to true, and it leaves the other unit's flag untouched.
                case CommApi.SYNC_STATUS.SYNC_CONTACT_START:
                     if(isClick.clickUnit == 1)
                    {
                     SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNCING;
                      labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNCING;
                      SyncTrigged = true;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNCING;
                       labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNCING;
                       BackupTrigged = true;
                    }
                    break;
                // Resets the sync and backup fields to their initial values without checking
                // clickUnit. RestoreStatus and labelRestoreStatus are left as they are.
                case CommApi.SYNC_STATUS.SYNC_START_STOP_INACTIVE:
                    SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC;
                    labelSyncStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
                    SyncTrigged = false;
                    BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_BACKUP;
                    labelBackupStatus = DeviceConnectionStatus.STATUS_DISCONNECTED;
                    BackupTrigged = false;
                    RestoreTrigged = false;
                    break;
                // Only the three Trigged flags change here; no status or label field is written.
                case CommApi.SYNC_STATUS.SYNC_ACTIVE:
                    SyncTrigged = true;
                    BackupTrigged = true;
                    RestoreTrigged = true;
                    break;
                // From here to WRITE_PIM, each case follows the same pattern for the selected
                // unit. Status becomes DEVCIE_STATE_SYNC_ING, the label names the current item and
                // direction, and that unit's Trigged flag becomes false.
                case CommApi.SYNC_STATUS.GET_VCARD:
                    if(isClick.clickUnit == 1)
                    {
                     SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_VCARD;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_VCARD;
                    BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.PUT_VCARD:
                    if(isClick.clickUnit == 1)
                    {
                     SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VCARD;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                      BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VCARD;
                    BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.GET_VCAL:
                    if(isClick.clickUnit == 1)
                    {
                     SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_VCAL;
                        SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_VCAL;
                        BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.PUT_VCAL:
                    if(isClick.clickUnit == 1)
                    {
                     SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VCAL;
                     SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VCAL;
                     BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.GET_INBOX:
                    if(isClick.clickUnit == 1)
                    {
                       SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_INBOX;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_INBOX;
                    BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.PUT_INBOX:
                    if(isClick.clickUnit == 1)
                    {
                      SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;     
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_INBOX;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_INBOX;
                    BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.GET_OUTBOX:
                     if(isClick.clickUnit == 1)
                    {
                       SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;                   
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_OUTBOX;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                      BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_OUTBOX;
                    BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.PUT_OUTBOX:
                      if(isClick.clickUnit == 1)
                    {
                    SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;                   
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_OUTBOX;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_OUTBOX;
                    BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.GET_SENTMAIL:
                   if(isClick.clickUnit == 1)
                    {
                    SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;                   
                    labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_SENTMAIL;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                      BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                      labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_SENTMAIL;
                     BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.PUT_SENTMAIL:
                    if(isClick.clickUnit == 1)
                    {
                       SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                      labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_SENTMAIL;
                      SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                      BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                       labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_SENTMAIL;
                      BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.GET_VNOTE:
                   if(isClick.clickUnit == 1)
                    {
                       SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                      labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_VNOTE;
                      SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                       BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                       labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_GETTING_VNOTE;
                     BackupTrigged = false;
                    }
                    break;
                case CommApi.SYNC_STATUS.PUT_VNOTE:
                    if(isClick.clickUnit == 1)
                    {
                        SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                       labelSyncStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VNOTE;
                      SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                      BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                     labelBackupStatus = DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VNOTE;
                     BackupTrigged = false;
                    }
                    break;
                // Same pattern, with the label set to READING_PIM.
                case CommApi.SYNC_STATUS.READ_PIM:
                    if(isClick.clickUnit == 1)
                    {
                      SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                     labelSyncStatus = DeviceConnectionStatus.DEVICE_STATE_READING_PIM;
                     SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                     BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVICE_STATE_READING_PIM;
                    BackupTrigged = false;
                    }
                    break;
                // Same pattern, with the label set to WRITTING_PIM.
                case CommApi.SYNC_STATUS.WRITE_PIM:
                    if(isClick.clickUnit == 1)
                    {
                       SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelSyncStatus = DeviceConnectionStatus.DEVICE_STATE_WRITTING_PIM;
                    SyncTrigged = false;
                    }
                    else if (isClick.clickUnit == 2)
                    {
                    BackupStatus = DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING;
                    labelBackupStatus = DeviceConnectionStatus.DEVICE_STATE_WRITTING_PIM;
                    BackupTrigged = false;
                    }
                    break;
                // Notifications not listed above are ignored, and the method still returns true.
                default: break;
            } 
            return true;
        
        }
     #region CallBack Code
            
        /// <summary>
        /// The param and paramSize arguments are not read. Each callback only sets SyncStatus,
        /// which notifies only if the value differs.
        /// </summary>
        void OnSyncConnected(IntPtr param, uint paramSize)
            {
             SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTED;
             }

     void OnSyncDisconnected(IntPtr param, uint paramSize)
     {
         SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_DISCONNECT;
     }

     void OnSyncConnecting(IntPtr param, uint paramSize)
     {
         SyncStatus = DeviceConnectionStatus.DEVCIE_STATE_CONNECTING;
     }
     #endregion
    }

    /// <summary>
    /// A process-wide static holder rather than per-instance state. Every SyncProfileService reads
    /// the same clickUnit, so setting it decides which fields every instance's Update writes.
    /// </summary>
    public class isClick
    {
       /// <summary>
       /// Starts at 0, which matches neither the 1 nor the 2 branch in Update.
       /// </summary>
       public static int clickUnit = 0;
    }
}
