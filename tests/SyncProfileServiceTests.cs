/*
 * Runs SyncProfileService against the stub phone and BtTray and checks the statuses it exposes.
 * Each test gets a fresh instance, which stores the device address in the shared ApplicationInfo
 * before building the service and hooks one recorder onto all three events. The recorder snapshots
 * four status properties on each event and signals a wait handle. A test starts an operation,
 * blocks in WaitUntil until some state is reached, then asserts over the snapshots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CommApiInterop.BtvSdk;
using Microsoft.Win32;
using Win7UI.Infrastructure;
using Xunit;

// SyncProfileService's phone, isClick.clickUnit and ApplicationInfo.Instance are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prism.Modules.Sync.Tests
{
    // Drives SyncProfileService as MainViewModel does, with the device recorded as the shell records it.
    public class SyncProfileServiceTests
    {
        /// <summary>
        /// Its bytes, lowest first, are 13, 71, DA, 7D, 1A and three zero bytes, which is the text
        /// the restore test expects after the request id.
        /// </summary>
        private const ulong DeviceAddress = 0x001A7DDA7113;
        /// <summary>
        /// Applies to each single wait for a change, not to the whole test, so a slow but steadily
        /// reporting session does not fail.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly SyncProfileService service;
        // What the view model would read at each change: SyncStatus, labelSyncStatus, BackupStatus, labelBackupStatus.
        private readonly List<DeviceConnectionStatus[]> seen = new List<DeviceConnectionStatus[]>();
        private readonly AutoResetEvent changed = new AutoResetEvent(false);

        public SyncProfileServiceTests()
        {
            BLUETOOTH_DEVICE_ADDRESS address = new BLUETOOTH_DEVICE_ADDRESS();
            address.addr = DeviceAddress;
            // Set on every test before the service is built, because ApplicationInfo.Instance is
            // shared by all tests.
            ApplicationInfo.Instance.Address = address;
            service = new SyncProfileService();
            // One recorder serves all three events, so sync, backup and restore snapshots go into
            // one list in order of arrival.
            service.OnSyncStatusChanged += Record;
            service.OnBackupStatusChanged += Record;
            service.OnRestoreStatusChanged += Record;
        }

        [Fact]
        public void SyncReportsProgressAndEndsIdle()
        {
            isClick.clickUnit = 1;
            service.ConnectSync();
            WaitUntil(Idle);

            // The sync must show in progress with a transfer label at least once, while the backup
            // status (index 2) stays at its idle value in every snapshot.
            Assert.Contains(Seen(), s => s[0] == DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING && IsTransfer(s[1]));
            Assert.All(Seen(), s => Assert.Equal(DeviceConnectionStatus.DEVCIE_STATE_BACKUP, s[2]));
        }

        [Fact]
        public void BackupMovesTheBackupStatusNotTheSyncOnes()
        {
            isClick.clickUnit = 2;
            service.ConnectBackup();
            WaitUntil(Idle);

            // The mirror of the sync test: indices 2 and 3 must show progress and a transfer,
            // while the sync pair keeps the idle values Idle expects.
            Assert.Contains(Seen(), s => s[2] == DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING && IsTransfer(s[3]));
            Assert.All(Seen(), s =>
            {
                Assert.Equal(DeviceConnectionStatus.DEVCIE_STATE_SYNC, s[0]);
                Assert.Equal(DeviceConnectionStatus.STATUS_DISCONNECTED, s[1]);
            });
        }

        [Fact]
        public void CancelEndsTheSyncEarlyAndResetsEverything()
        {
            isClick.clickUnit = 1;
            service.ConnectSync();
            // Waits until the sync has started, so the stop arrives while that session's statuses
            // are still being reported.
            WaitUntil(() => service.SyncStatus == DeviceConnectionStatus.DEVCIE_STATE_SYNC_ING);
            service.DisconnectSync();
            WaitUntil(Idle);

            // With the stub phone, the stop bumps the session counter, so the worker for the
            // cancelled session returns before it reports WRITE_PIM, second to last in its list.
            Assert.DoesNotContain(Seen(), s => s[1] == DeviceConnectionStatus.DEVICE_STATE_WRITTING_PIM);
        }

        [Fact]
        public void RestoreHandsBtTrayTheDeviceAddress()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // The stub BtTray writes each request to standard output, so the console is redirected
            // and then restored in finally even if the call throws.
            Console.SetOut(output);
            try
            {
                service.ConnectRestore();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal("COPYDATA_ID_RESTORE 13-71-DA-7D-1A-00-00-00", output.ToString().Trim());
        }

        [Fact]
        public void BackupAndRestoreShowOnlyWhenTheRegistryValueIsSet()
        {
            const string Pritebex = @"SOFTWARE\Pritebex";
            try
            {
                // Assumes the key is absent when the test starts. The value "0" must read as
                // unset, and a path must read as set.
                Assert.False(MainViewModel.isbkpResSupport());
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Pritebex + @"\VistaAddOn"))
                {
                    key.SetValue("NeedRestoreItem", "0");
                    Assert.False(MainViewModel.isbkpResSupport());
                    key.SetValue("NeedRestoreItem", @"C:\Backup");
                    Assert.True(MainViewModel.isbkpResSupport());
                }
            }
            finally
            {
                // Removes the whole test key without an error if it is missing, so a failed
                // assertion leaves nothing behind.
                Registry.LocalMachine.DeleteSubKeyTree(Pritebex, false);
            }
        }

        private void Record()
        {
            lock (seen)
            {
                seen.Add(new[] { service.SyncStatus, service.labelSyncStatus, service.BackupStatus, service.labelBackupStatus });
            }
            // Set only after the snapshot is stored. Several Sets before a wait merge into one,
            // which does no harm because WaitUntil checks the condition again.
            changed.Set();
        }

        /// <summary>
        /// Record can run on another thread, so adding and copying share the lock and the asserts
        /// work on a copy.
        /// </summary>
        private List<DeviceConnectionStatus[]> Seen()
        {
            lock (seen)
            {
                return new List<DeviceConnectionStatus[]>(seen);
            }
        }

        private void WaitUntil(Func<bool> condition)
        {
            // Checks before waiting, so a condition that is already true returns at once. A wait
            // that times out fails the test with the message.
            while (!condition())
            {
                Assert.True(changed.WaitOne(Timeout), "the service reported no change");
            }
        }

        /// <summary>
        /// True only when both status pairs are at their resting values and none of the three
        /// trigger flags is set.
        /// </summary>
        private bool Idle()
        {
            return service.SyncStatus == DeviceConnectionStatus.DEVCIE_STATE_SYNC
                && service.labelSyncStatus == DeviceConnectionStatus.STATUS_DISCONNECTED
                && !service.SyncTrigged
                && service.BackupStatus == DeviceConnectionStatus.DEVCIE_STATE_BACKUP
                && service.labelBackupStatus == DeviceConnectionStatus.STATUS_DISCONNECTED
                && !service.BackupTrigged
                && !service.RestoreTrigged;
        }

        private static bool IsTransfer(DeviceConnectionStatus label)
        {
            // An inclusive range over enum values, so every label declared between the two bounds
            // counts as a transfer.
            return label >= DeviceConnectionStatus.DEVCIE_STATE_GETTING_VCARD && label <= DeviceConnectionStatus.DEVCIE_STATE_PUTTING_VNOTE;
        }
    }
}
