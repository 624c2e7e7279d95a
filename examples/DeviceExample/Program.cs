using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using App.Media;

// Lists the devices that arrive while it runs, with their values and the names in their root
// folder, and says when each one leaves.
// The argument is the stand-in device folder (see the README); on Windows, with the real
// libraries, no argument is needed.
static class Program {
    [DllImport("libc", SetLastError = true)]
    static extern int setenv(string name, string value, int overwrite);

    static readonly Dictionary<DeviceHandle, DeviceInfo> devices = new Dictionary<DeviceHandle, DeviceInfo>();

    static void Main(string[] args) {
        // The native stand-in reads the folder with getenv, which does not see variables set
        // through Environment.SetEnvironmentVariable.
        if (args.Length > 0)
            setenv("MOBILEDEVICE_STANDIN", System.IO.Path.GetFullPath(args[0]), 1);

        DeviceNotifier.Connected += session => ThreadPool.QueueUserWorkItem(_ => Arrived(session));
        DeviceNotifier.Disconnected += session => ThreadPool.QueueUserWorkItem(_ => Left(session));
        DeviceNotifier.Subscribe();
        Console.WriteLine("Waiting for devices; Ctrl+C ends.");

        ManualResetEvent stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
        DeviceNotifier.Unsubscribe();
    }

    static void Arrived(DeviceSession session) {
        DeviceInfo device = DeviceInfo.FromSession(session);
        lock (devices)
            devices[session.AMDeviceHandle] = device;
        Dictionary<string, object> info = device.GetDeviceInfo();
        AfcClient afc = device.GetClient(AfcClient.AfcServiceName);
        List<string> root = afc == null ? null : afc.ListDirectory("/");
        lock (Console.Out) {
            Console.WriteLine("Arrived: " + device.Identifier);
            Console.WriteLine("  Name:          " + device.DeviceName);
            Console.WriteLine("  Build:         " + device.BuildVersion);
            Console.WriteLine("  Codename:      " + device.Codename);
            Console.WriteLine("  Bluetooth:     " + device.BluetoothAddress);
            Console.WriteLine("  Chip id:       " + device.ChipId);
            Console.WriteLine("  Serial number: " + device.SerialNumber);
            Console.WriteLine("  Model:         " + device.ModelType);
            Console.WriteLine("  Disk size:     " + DeviceInfo.ReadTotalSize(info));
            Console.WriteLine("  Disk free:     " + DeviceInfo.ReadAvailableSize(info));
            Console.WriteLine("  Root folder:   " + (root == null ? "(cannot be read)" : string.Join(", ", root)));
        }
    }

    static void Left(DeviceSession session) {
        DeviceInfo device;
        lock (devices) {
            if (!devices.TryGetValue(session.AMDeviceHandle, out device))
                return;
            devices.Remove(session.AMDeviceHandle);
        }
        lock (Console.Out)
            Console.WriteLine("Left: " + device.Identifier);
        device.Shutdown();
    }
}
