/*
 * Defines the status values shared by the sync module, two structs that carry Bluetooth-addressed
 * audio and command data, and the service contract the view model drives. Callers invoke a Connect
 * or Disconnect method, the service raises the change event for that area, and listeners read the
 * new status, label status and triggered flag back from its getters.
 */
using CommApiInterop.Win32;
using System.Runtime.CompilerServices;
using System.Windows;
using Win7UI.Infrastructure;
namespace Prism.Modules.Sync
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so STATUS_CONNECTED is 0 and is
    /// the default of an unset field, while DEVCIE_STATE_RESTORE is 30. BtnTextConverter uses each
    /// member's name as its resource key, so renaming a member also means renaming its resource.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        //device connection status
        STATUS_CONNECTED,
        STATUS_DISCONNECTED,
        STATUS_CONNECTING,
        //profile connection status
        DEVCIE_STATE_CONNECTED,
        DEVCIE_STATE_DISCONNECT,
        DEVCIE_STATE_CONNECTING,
        DEVCIE_STATE_DISCONNECTING,
        //sync status
        DEVCIE_STATE_SYNCING,
        DEVCIE_STATE_SYNC,
        DEVCIE_STATE_SYNC_ING,
        DEVCIE_STATE_GETTING_VCARD,
        DEVCIE_STATE_PUTTING_VCARD,
        DEVCIE_STATE_GETTING_VCAL,
        DEVCIE_STATE_PUTTING_VCAL,
        DEVCIE_STATE_GETTING_INBOX,
        DEVCIE_STATE_PUTTING_INBOX,
        DEVCIE_STATE_GETTING_OUTBOX,
        DEVCIE_STATE_PUTTING_OUTBOX,
        DEVCIE_STATE_GETTING_SENTMAIL,
        DEVCIE_STATE_PUTTING_SENTMAIL,
        DEVCIE_STATE_GETTING_VNOTE,
        DEVCIE_STATE_PUTTING_VNOTE,
        DEVICE_STATE_READING_PIM,
        DEVICE_STATE_WRITTING_PIM,
        DEVICE_STATE_CANCELLING,
        //Backup status
        STATUS_BACKUPING,
        DEVCIE_STATE_BACKUPING,
        //Restore status
        STATUS_RESTORING,
        DEVCIE_STATE_RESTORING,
        //sync status2
        DEVCIE_STATE_BACKUP,
        DEVCIE_STATE_RESTORE,

    }
    /// <summary>
    /// C# structs default to sequential layout, so the field order here sets the memory order.
    /// </summary>
    public struct AudioEvent
    {
        public uint flag;
        public uint audioId;
        public uint status;
        public BLUETOOTH_ADDRESS addr;
    }
    public struct SyncCmd
    {
        public uint flag;
        public uint operation;
        public uint audioId;
        public BLUETOOTH_ADDRESS addr;
    }

    public interface IMainViewModel
    {
        void ButtonClick();
    }
    /// <summary>
    /// Sync, backup and restore each have an event, an operation status, a label status and a
    /// triggered flag. Handlers take no arguments and read the new values from these getters.
    /// </summary>
    interface ISyncProfileService
    {       
        event ProfilePropertyChanged OnSyncStatusChanged;
        event ProfilePropertyChanged OnBackupStatusChanged;
        event ProfilePropertyChanged OnRestoreStatusChanged;
        DeviceConnectionStatus SyncStatus { get; }
        bool SyncTrigged { get; }
        DeviceConnectionStatus labelSyncStatus { get; }
        DeviceConnectionStatus RestoreStatus { get; }
        DeviceConnectionStatus BackupStatus { get; }
        bool BackupTrigged { get; }
        DeviceConnectionStatus labelBackupStatus { get; }
        DeviceConnectionStatus labelRestoreStatus { get; }
        bool RestoreTrigged { get; }
        
        void ConnectSync();
        void DisconnectSync();
        void ConnectBackup();
        void DisconnectBackup();
        void ConnectRestore();
        void DisconnectRestore();
    }
}
