namespace FenriZo.Registry
{
    /// <summary>
    /// Storage of named values under a key path (the Windows registry or its Linux replacement)
    /// </summary>
    public interface IRegistry
    {
        /// <summary>
        /// Sets the value under the key path
        /// </summary>
        bool SetValue(string keyPath, string valueName, object value);

        /// <summary>
        /// Gets the value under the key path, or the default value
        /// </summary>
        object GetValue(string keyPath, string valueName, object defaultValue);

        /// <summary>
        /// Deletes the value under the key path
        /// </summary>
        bool DeleteValue(string keyPath, string valueName);

        /// <summary>
        /// Writes binary data as the value under the key path
        /// </summary>
        bool WriteBinaryValue(string keyPath, string valueName, byte[] data);

        /// <summary>
        /// Reads binary data of the value under the key path, or the default value
        /// </summary>
        byte[] ReadBinaryValue(string keyPath, string valueName, byte[] defaultValue);
    }
}
