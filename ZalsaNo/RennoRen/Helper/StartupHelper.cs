using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace RennoRen.Helper
{
    public static class StartupHelper
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string AppName = "ElteriaAgent";

        public static bool IsStartupEnabled()
        {
            try
            {
                var imagePath = GetExecutablePath();
                using var runKey = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
                if (runKey == null)
                {
                    return false;
                }

                var value = runKey.GetValue(AppName) as string;
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                // SetStartup stores the path wrapped in quotes, so strip them before comparing
                // full paths case-insensitively.
                value = value.Trim().Trim('"');
                return string.Equals(
                    Path.GetFullPath(value),
                    Path.GetFullPath(imagePath),
                    StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StartupHelper.IsStartupEnabled failed: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Returns true on success. Disabling when no entry exists also returns true, because
        /// DeleteValue is told not to throw.
        /// </summary>
        public static bool SetStartup(bool enable)
        {
            try
            {
                var imagePath = GetExecutablePath();
                // Opening for write returns null when the Run key is missing, so create it
                // instead.
                using var runKey = Registry.CurrentUser.OpenSubKey(RunKeyPath, true)
                                     ?? Registry.CurrentUser.CreateSubKey(RunKeyPath, true);
                if (runKey == null)
                {
                    return false;
                }

                if (enable)
                {
                    var imageValue = "\"" + imagePath + "\"";
                    runKey.SetValue(AppName, imageValue, RegistryValueKind.String);
                }
                else
                {
                    runKey.DeleteValue(AppName, false);
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StartupHelper.SetStartup failed: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Returns the new state, or null when writing fails. A failed read counts as disabled, so
        /// the toggle then tries to enable.
        /// </summary>
        public static bool? ToggleStartup()
        {
            try
            {
                var enabled = IsStartupEnabled();
                if (!SetStartup(!enabled))
                {
                    return null;
                }

                return !enabled;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tried in order: the entry assembly file, then the process main module, then the base
        /// directory joined with the domain name. Location is empty when the assembly has no file
        /// on disk.
        /// </summary>
        private static string GetExecutablePath()
        {
            var assemblyLocation = Assembly.GetEntryAssembly()?.Location;
            if (!string.IsNullOrEmpty(assemblyLocation))
            {
                return Path.GetFullPath(assemblyLocation);
            }

            try
            {
                using var proc = Process.GetCurrentProcess();
                var modulePath = proc.MainModule?.FileName;
                if (!string.IsNullOrEmpty(modulePath))
                {
                    return Path.GetFullPath(modulePath);
                }
            }
            catch
            {
                // Ignore and fallback to base directory.
            }

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
        }
    }
}
