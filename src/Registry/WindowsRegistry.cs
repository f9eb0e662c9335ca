/*
 * Passes each operation straight to the Windows registry through Microsoft.Win32, with key paths
 * that begin with a hive name. Any exception becomes false or the caller's default.
 */
using Microsoft.Win32;

namespace FenriZo.Registry
{
    public class WindowsRegistry: IRegistry
    {
        public bool SetValue(string keyPath, string valueName, object value)
        {
            try
            {
                // Registry.SetValue picks the value kind from the runtime type of value and
                // creates the key if it is missing.
                Microsoft.Win32.Registry.SetValue(keyPath, valueName, value);
                return true;
            }
            catch { return false; }
        }

        public object GetValue(string keyPath, string valueName, object defaultValue)
        {
            try
            {
                return Microsoft.Win32.Registry.GetValue(keyPath, valueName, defaultValue);
            }
            catch { return defaultValue; }
        }

        public bool DeleteValue(string keyPath, string valueName)
        {
            try
            {
                //the key path starts with the hive, e.g. HKEY_CURRENT_USER\Software\Vendor, as in SetValue and GetValue
                int split = keyPath.IndexOf('\\');
                // For "HKEY_CURRENT_USER\Software\Vendor" split is 17, the text after the
                // five-character "HKEY_" prefix is "CURRENT_USER", and without underscores it
                // parses, ignoring case, to RegistryHive.CurrentUser; a path with no backslash
                // throws and returns false.
                RegistryHive hive = System.Enum.Parse<RegistryHive>(keyPath.Substring(5, split - 5).Replace("_", ""), true);
                using (var key = RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(keyPath.Substring(split + 1), writable: true))
                {
                    if (key == null) return false;
                    // Throws when the value is absent, so that case also returns false.
                    key.DeleteValue(valueName);
                    return true;
                }
            }
            catch { return false; }
        }

        public bool WriteBinaryValue(string keyPath, string valueName, byte[] data)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue(keyPath, valueName, data, RegistryValueKind.Binary);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public byte[] ReadBinaryValue(string keyPath, string valueName, byte[] defaultValue)
        {
            try
            {
                // A stored value of another kind is not a byte array, so it gives the default just
                // like a missing one.
                return Microsoft.Win32.Registry.GetValue(keyPath, valueName, null) as byte[] ?? defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
