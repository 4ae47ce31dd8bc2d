// Stand-in for CommApiInterop, the interop layer to the Bluetooth stack, the paired phone and the
// Bluetooth tray program (BtTray). Only the members the Sync module calls. SyncClient plays the phone:
// it runs a sync or backup session on a worker thread and reports its statuses a short pause apart.
// BtTrayDispatcher plays BtTray: it writes the request it is handed to standard output.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommApiInterop.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BLUETOOTH_ADDRESS
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] rgBytes;
    }
}

namespace CommApiInterop
{
    public static class CommApi
    {
        public enum SYNC_STATUS
        {
            SYNC,
            SYNC_CONTACT_START,
            SYNC_START_STOP_INACTIVE,
            SYNC_ACTIVE,
            READ_PIM,
            WRITE_PIM,
            GET_VCARD,
            PUT_VCARD,
            GET_VCAL,
            PUT_VCAL,
            GET_INBOX,
            PUT_INBOX,
            GET_OUTBOX,
            PUT_OUTBOX,
            GET_SENTMAIL,
            PUT_SENTMAIL,
            GET_VNOTE,
            PUT_VNOTE,
        }

        // The device address as the 8 bytes of BLUETOOTH_ADDRESS, lowest byte first.
        public static byte[] ToRaw8BloothAddress(ulong addr)
        {
            byte[] raw = new byte[8];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = (byte)(addr >> (8 * i));
            }
            return raw;
        }

        public static class BtTrayDispatcher
        {
            public static void Invoke(Guid guid, string id, IntPtr data, UInt32 size)
            {
                byte[] bytes = new byte[size];
                Marshal.Copy(data, bytes, 0, (int)size);
                Console.WriteLine(id + " " + BitConverter.ToString(bytes));
            }
        }
    }
}

namespace CommApiInterop.BtvSdk
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BLUETOOTH_DEVICE_ADDRESS
    {
        public ulong addr;
    }

    public delegate void OnSyncEventDelegate(CommApi.SYNC_STATUS status);

    public class SyncClient
    {
        private const int SyncCommand = 1;
        private const int BackupCommand = 0x1C;
        private const int StopCommand = 0xD3;
        private const int PauseMilliseconds = 100;

        private static readonly CommApi.SYNC_STATUS[] SessionStatuses =
        {
            CommApi.SYNC_STATUS.SYNC,
            CommApi.SYNC_STATUS.SYNC_CONTACT_START,
            CommApi.SYNC_STATUS.READ_PIM,
            CommApi.SYNC_STATUS.GET_VCARD,
            CommApi.SYNC_STATUS.PUT_VCARD,
            CommApi.SYNC_STATUS.GET_VCAL,
            CommApi.SYNC_STATUS.PUT_VCAL,
            CommApi.SYNC_STATUS.GET_INBOX,
            CommApi.SYNC_STATUS.PUT_INBOX,
            CommApi.SYNC_STATUS.GET_OUTBOX,
            CommApi.SYNC_STATUS.PUT_OUTBOX,
            CommApi.SYNC_STATUS.GET_SENTMAIL,
            CommApi.SYNC_STATUS.PUT_SENTMAIL,
            CommApi.SYNC_STATUS.GET_VNOTE,
            CommApi.SYNC_STATUS.PUT_VNOTE,
            CommApi.SYNC_STATUS.WRITE_PIM,
            CommApi.SYNC_STATUS.SYNC_START_STOP_INACTIVE,
        };

        private readonly object gate = new object();
        // Counts the sessions; reports queued for an earlier one are dropped.
        private int session;
        private bool running;

        public event OnSyncEventDelegate OnSyncEvent;

        public void SendSyncCommand(int cmd, BLUETOOTH_DEVICE_ADDRESS address)
        {
            lock (gate)
            {
                if (cmd == StopCommand)
                {
                    session++;
                    running = false;
                    Report(CommApi.SYNC_STATUS.SYNC_START_STOP_INACTIVE);
                }
                else if (running)
                {
                    Report(CommApi.SYNC_STATUS.SYNC_ACTIVE);
                }
                else if (cmd == SyncCommand || cmd == BackupCommand)
                {
                    running = true;
                    Report(SessionStatuses);
                }
            }
        }

        private void Report(params CommApi.SYNC_STATUS[] statuses)
        {
            int reportedSession = session;
            Thread worker = new Thread(() =>
            {
                foreach (CommApi.SYNC_STATUS status in statuses)
                {
                    Thread.Sleep(PauseMilliseconds);
                    lock (gate)
                    {
                        if (reportedSession != session)
                        {
                            return;
                        }
                        if (status == CommApi.SYNC_STATUS.SYNC_START_STOP_INACTIVE)
                        {
                            session++;
                            running = false;
                        }
                        OnSyncEventDelegate handler = OnSyncEvent;
                        if (handler != null)
                        {
                            handler(status);
                        }
                    }
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }
    }
}
