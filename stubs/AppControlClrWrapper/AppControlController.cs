// Stand-in for AppControlClrWrapper (the maker's native control of applications), on
// System.Diagnostics.Process. An app is named by its program's path or by its name (a program on
// the PATH, in the registry's App Paths, or a running process). Results: CheckAppExist 1 when the
// app is there, else 0; OpenApp, CloseApp, OpenPPTFile and ClosePPT 0 when done, -1 when not.
// The screen lock state is a device's: plain, never locked (0).
using System.Diagnostics;

namespace AppControlClrWrapper
{
    public class AppControlController
    {
        private static readonly string[] presentationProcesses_ = { "POWERPNT", "wpp" };
        private static readonly AppControlController instance_ = new();

        public static AppControlController GetInstance() => instance_;

        public int CheckAppExist(string app)
        {
            return FindProgram(app) != null || RunningProcesses(app).Length > 0 ? 1 : 0;
        }

        public int OpenApp(string app)
        {
            return Start(FindProgram(app) ?? app);
        }

        public int CloseApp(string app)
        {
            return Close(RunningProcesses(app));
        }

        public int IsScreenLocked()
        {
            return 0;
        }

        public int OpenPPTFile(string path)
        {
            return Start(path);
        }

        public int ClosePPT()
        {
            return Close(presentationProcesses_.SelectMany(name => Process.GetProcessesByName(name)).ToArray());
        }

        private static string FindProgram(string app)
        {
            if (string.IsNullOrWhiteSpace(app))
            {
                return null;
            }
            if (File.Exists(app))
            {
                return app;
            }
            string exe = app.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? app : app + ".exe";
            if (OperatingSystem.IsWindows())
            {
                string registered = Microsoft.Win32.Registry.GetValue(
                    $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\{exe}", "", null) as string;
                if (!string.IsNullOrEmpty(registered) && File.Exists(registered.Trim('"')))
                {
                    return registered.Trim('"');
                }
            }
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (var candidate in new[] { Path.Combine(dir, exe), Path.Combine(dir, app) })
                {
                    if (File.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        private static Process[] RunningProcesses(string app)
        {
            if (string.IsNullOrWhiteSpace(app))
            {
                return Array.Empty<Process>();
            }
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(app));
        }

        private static int Start(string target)
        {
            try
            {
                Process.Start(new ProcessStartInfo { FileName = target, UseShellExecute = true });
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static int Close(Process[] processes)
        {
            int closed = 0;
            foreach (var process in processes)
            {
                try
                {
                    if (!process.CloseMainWindow() || !process.WaitForExit(3000))
                    {
                        process.Kill();
                    }
                    closed++;
                }
                catch (Exception)
                {
                }
            }
            return closed > 0 ? 0 : -1;
        }
    }
}
