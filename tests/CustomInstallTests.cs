using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace Tests
{
    // The setup's custom actions (001 InstallHelper) run as the README says, through the setup engine stand-in
    // (installutil.exe on PATH, stubs/windows) with a host state and a registry of their own per test.
    public class CustomInstallTests : IDisposable
    {
        static readonly string Exe = Path.Combine(Run.Root, "001_CustomInstall/bin/Debug/net48/CustomInstall.exe");
        static readonly string ServiceDir = Path.Combine(Run.Root, "004_WAService/bin/Debug/net48");

        readonly string oldState = Environment.GetEnvironmentVariable("WINHOST_STATE");
        readonly string state = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"));

        public CustomInstallTests()
        {
            Directory.CreateDirectory(Path.Combine(state, "registry"));
            Environment.SetEnvironmentVariable("WINHOST_STATE", state);
        }

        public void Dispose()
        {
            // a service host left by a failed test
            string record = Path.Combine(state, "services", "waservice.txt");
            if (File.Exists(record))
                foreach (string line in File.ReadAllLines(record))
                    if (line.StartsWith("Pid=") && line.Length > 4)
                        try { Process.GetProcessById(int.Parse(line.Substring(4))).Kill(); } catch (ArgumentException) { }
            Environment.SetEnvironmentVariable("WINHOST_STATE", oldState);
            Directory.Delete(state, true);
        }

        [Fact]
        public void EntryPointPrintsItsMessage()
        {
            Assert.Contains("postinstalling...", Run.Mono(Exe, ""));
        }

        // installutil.exe [/u] /PathDir=<dir> CustomInstall.exe; key, when given, is typed into the key dialog that
        // waservice.exe's installer shows
        (int, string) InstallUtil(string args, string key = null)
        {
            var psi = new ProcessStartInfo("installutil.exe", args + " \"" + Exe + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["WINHOST_STATE"] = state;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(state, "registry");
            // dialogs of that title already on the display (this process's own, from other tests) are not this one
            var shown = KeyDialog.Windows("Inputing Key");
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                var err = p.StandardError.ReadToEndAsync();
                if (key != null)
                    new Thread(() => KeyDialog.Fill("Inputing Key", key, shown)) { IsBackground = true }.Start();
                if (!p.WaitForExit(90000))
                    p.Kill();
                Assert.True(p.HasExited && output.Wait(5000) && err.Wait(5000), "installutil.exe did not end");
                return (p.ExitCode, output.Result + err.Result);
            }
        }

        static ServiceControllerStatus StatusWithin(int seconds, ServiceControllerStatus wanted)
        {
            var sc = new ServiceController("WAService");
            for (DateTime end = DateTime.Now.AddSeconds(seconds); sc.Status != wanted && DateTime.Now < end; )
                Thread.Sleep(200);
            return sc.Status;
        }

        [Fact]
        public void InstallRegistersAndStartsTheServiceAndUninstallStopsAndRemovesIt()
        {
            var (rc, output) = InstallUtil("/PathDir=" + ServiceDir, "setup-key-1");
            Assert.True(rc == 0, output);
            Assert.Contains("Service WAService has been successfully installed.", output);
            Assert.Equal(ServiceControllerStatus.Running, StatusWithin(30, ServiceControllerStatus.Running));
            int host = int.Parse(File.ReadAllText(Path.Combine(state, "services", "waservice.txt")).Split(new[] { "Pid=" }, 2, StringSplitOptions.None)[1].Split('\n')[0]);

            (rc, output) = InstallUtil("/u /PathDir=" + ServiceDir);
            Assert.True(rc == 0, output);
            Assert.Contains("Service WAService was successfully removed from the system.", output);
            Assert.Throws<InvalidOperationException>(() => new ServiceController("WAService").Status);
            // the service host ends after its OnStop
            for (DateTime end = DateTime.Now.AddSeconds(15); Directory.Exists("/proc/" + host) && DateTime.Now < end; )
                Thread.Sleep(200);
            Assert.False(Directory.Exists("/proc/" + host));
        }

        // Install prints the missing folder and goes on without a service to register; Uninstall stops the
        // service, prints the missing folder and completes, leaving it registered (nothing to unregister it with).
        [Fact]
        public void APathDirThatDoesNotExistRegistersNothingAndUninstallCompletesAfterTheStop()
        {
            string missing = Path.Combine(state, "missing");
            var (rc, output) = InstallUtil("/PathDir=" + missing);
            Assert.Contains("exception The installation directory " + missing + " does not exist!", output);
            Assert.Throws<InvalidOperationException>(() => new ServiceController("WAService").Status);

            // a registered service, running without a host of its own
            File.WriteAllText(Path.Combine(state, "services", "waservice.txt"), "ServiceName=WAService\nStatus=Running\n");
            (rc, output) = InstallUtil("/u /PathDir=" + missing);
            Assert.True(rc == 0, output);
            Assert.Contains("exception The installation directory " + missing + " does not exist!", output);
            Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("WAService").Status);
        }

        // Types into a dialog of another process on the X display (Xvfb): finds its window by title, a new one,
        // and sends the key presses to it (lower-case letters and digits, then Tab to the OK button and Space to press it).
        static class KeyDialog
        {
            [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
            [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr d);
            [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr d);
            [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr d, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out uint n);
            [DllImport("libX11.so.6")] static extern int XFetchName(IntPtr d, IntPtr w, out IntPtr name);
            [DllImport("libX11.so.6")] static extern int XFree(IntPtr p);
            [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr d, IntPtr keysym);
            [DllImport("libX11.so.6")] static extern IntPtr XStringToKeysym(string s);
            [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, ref XKeyEvent e);
            [DllImport("libX11.so.6")] static extern int XFlush(IntPtr d);

            [StructLayout(LayoutKind.Sequential)]
            struct XKeyEvent
            {
                public int type; public IntPtr serial; public int send_event; public IntPtr display;
                public IntPtr window, root, subwindow, time;
                public int x, y, x_root, y_root; public uint state, keycode; public int same_screen;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public IntPtr[] pad;  // the rest of XEvent
            }

            static void Find(IntPtr d, IntPtr w, string title, List<IntPtr> found)
            {
                if (XFetchName(d, w, out IntPtr name) != 0 && name != IntPtr.Zero)
                {
                    if (Marshal.PtrToStringAnsi(name) == title)
                        found.Add(w);
                    XFree(name);
                }
                if (XQueryTree(d, w, out _, out _, out IntPtr children, out uint n) == 0)
                    return;
                for (int i = 0; i < n; i++)
                    Find(d, Marshal.ReadIntPtr(children, i * IntPtr.Size), title, found);
                if (children != IntPtr.Zero)
                    XFree(children);
            }

            public static List<IntPtr> Windows(string title)
            {
                IntPtr d = XOpenDisplay(null);
                var found = new List<IntPtr>();
                Find(d, XDefaultRootWindow(d), title, found);
                XCloseDisplay(d);
                return found;
            }

            public static void Fill(string title, string text, List<IntPtr> except)
            {
                IntPtr d = XOpenDisplay(null);
                try
                {
                    IntPtr w = IntPtr.Zero;
                    for (DateTime end = DateTime.Now.AddSeconds(45); w == IntPtr.Zero && DateTime.Now < end; Thread.Sleep(200))
                    {
                        var found = new List<IntPtr>();
                        Find(d, XDefaultRootWindow(d), title, found);
                        w = found.Find(f => !except.Contains(f));
                    }
                    // the window is named as soon as it is made; its dialog loop takes the keys once it runs
                    Thread.Sleep(1500);
                    var keys = new List<string>();
                    foreach (char c in text)
                        keys.Add(c == '-' ? "minus" : c.ToString());
                    keys.Add("Tab");
                    keys.Add("space");
                    foreach (string k in keys)
                    {
                        var e = new XKeyEvent { display = d, window = w, root = XDefaultRootWindow(d), same_screen = 1, pad = new IntPtr[24] };
                        e.keycode = XKeysymToKeycode(d, XStringToKeysym(k));
                        e.type = 2;  // KeyPress
                        XSendEvent(d, w, true, (IntPtr)1, ref e);
                        e.type = 3;  // KeyRelease
                        XSendEvent(d, w, true, (IntPtr)2, ref e);
                        XFlush(d);
                        Thread.Sleep(30);
                    }
                }
                finally
                {
                    XCloseDisplay(d);
                }
            }
        }
    }
}
