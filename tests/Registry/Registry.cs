using System.Collections.Concurrent;

namespace Microsoft.Win32
{
    public enum RegistryValueKind
    {
        String = 1,
    }

    // The registry calls the programs make, on keys kept in memory.
    public static class Registry
    {
        public static readonly RegistryKey CurrentUser = new("HKEY_CURRENT_USER");
        public static readonly RegistryKey LocalMachine = new("HKEY_LOCAL_MACHINE");

        /// <summary>
        /// The root is picked by prefix: only names starting with HKEY_LOCAL_MACHINE read that
        /// root, any other name is read under CurrentUser. A missing key or value gives
        /// defaultValue.
        /// </summary>
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            var root = keyName.StartsWith(LocalMachine.Name) ? LocalMachine : CurrentUser;
            return root.OpenSubKey(keyName.Substring(root.Name.Length).TrimStart('\\'))?.GetValue(valueName, defaultValue) ?? defaultValue;
        }
    }

    public sealed class RegistryKey : IDisposable
    {
        /// <summary>
        /// One store for both roots, keyed by full path regardless of case, so every RegistryKey on
        /// a path sees the same values for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, object>> keys_ = new(StringComparer.OrdinalIgnoreCase);

        internal RegistryKey(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public RegistryKey OpenSubKey(string name) => OpenSubKey(name, false);

        public RegistryKey OpenSubKey(string name, bool writable)
        {
            string path = Name + "\\" + name;
            // Only a path that was itself created or written opens; its parent paths do not. The
            // writable flag is ignored.
            return keys_.ContainsKey(path) ? new RegistryKey(path) : null;
        }

        public RegistryKey CreateSubKey(string subkey) => CreateSubKey(subkey, true);

        public RegistryKey CreateSubKey(string subkey, bool writable)
        {
            string path = Name + "\\" + subkey;
            keys_.GetOrAdd(path, _ => new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase));
            return new RegistryKey(path);
        }

        public object GetValue(string name) => GetValue(name, null);

        public object GetValue(string name, object defaultValue)
        {
            // A null value name reads the "" entry, where SetValue stores it.
            return keys_.TryGetValue(Name, out var values) && values.TryGetValue(name ?? "", out var value) ? value : defaultValue;
        }

        public void SetValue(string name, object value) => SetValue(name, value, RegistryValueKind.String);

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            // Writing creates the key if needed; the value kind is not kept.
            keys_.GetOrAdd(Name, _ => new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase))[name ?? ""] = value;
        }

        public void Dispose()
        {
        }
    }
}
