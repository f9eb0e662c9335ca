/*
 * Emulates a registry on Linux with files in a "licence" folder under the application's base
 * directory. Each key path maps to one JSON file of name/value pairs, which SetValue, GetValue and
 * DeleteValue read whole, change and write back. Binary values skip the JSON and go to a separate
 * file named after the value alone. The read and write methods catch their own exceptions and
 * report failure as false or the caller's default, so callers never see IO or JSON errors.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;

namespace FenriZo.Registry
{
    public class LinuxRegistry : IRegistry
    {
        // Directory for "registry" files on Linux


        private readonly string baseDirectory;
        public LinuxRegistry(string directory)
        {
           
            // Every instance uses the same folder under the application's base directory, so
            // stored values persist across runs.
            baseDirectory = Path.Combine(AppContext.BaseDirectory, "licence");

           
            if (!Directory.Exists(baseDirectory))
            {
                try
                {
                    
                    Directory.CreateDirectory(baseDirectory);
                    
                }
                catch (UnauthorizedAccessException ex)
                {
                    Console.WriteLine("Failed to create directory: " + ex.Message);
                    // Only a permissions failure is logged and rethrown here; any other creation
                    // error propagates without the message.
                    throw;
                }
            }
        }

        public bool SetValue(string keyPath, string valueName, object value)
        {
            try
            {
                // Slashes become underscores so a nested key path stays one file in the folder,
                // e.g. "Software/Vendor" becomes "Software_Vendor.json".
                string jsonFilePath = Path.Combine(baseDirectory, keyPath.Replace("/", "_") + ".json");
                // A missing file or a JSON null starts an empty dictionary, so the first write
                // creates the file; existing pairs are kept and rewritten along with the new one.
                Dictionary<string, object> registryData = File.Exists(jsonFilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(jsonFilePath)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();

                registryData[valueName] = value;
                File.WriteAllText(jsonFilePath, JsonSerializer.Serialize(registryData));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public object GetValue(string keyPath, string valueName, object defaultValue)
        {
            try
            {
                string jsonFilePath = Path.Combine(baseDirectory, keyPath.Replace("/", "_") + ".json");
                if (File.Exists(jsonFilePath))
                {
                    // Values are read as JsonElement because the file keeps no .NET type; a
                    // corrupt file throws and ends in the catch with the default.
                    var registryData = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(jsonFilePath));
                    if (registryData == null || !registryData.TryGetValue(valueName, out JsonElement value))
                        return defaultValue;
                    //give back the stored type as the Windows registry does: integers as int, the rest as string
                    return value.ValueKind == JsonValueKind.Number ? value.GetInt32() : value.GetString();
                }
                return defaultValue;
            }
            catch
            {
                // Also reached when a number is not a whole int or a value is neither number,
                // string nor null, since GetInt32 and GetString throw then.
                return defaultValue;
            }
        }

        public bool DeleteValue(string keyPath, string valueName)
        {
            try
            {
                // Removes the file WriteBinaryValue keeps for this name before touching the JSON;
                // File.Delete does nothing when that file is absent.
                File.Delete(Path.Combine(baseDirectory, valueName));
                string jsonFilePath = Path.Combine(baseDirectory, keyPath.Replace("/", "_") + ".json");
                if (File.Exists(jsonFilePath))
                {
                    var registryData = JsonSerializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(jsonFilePath));
                    // Returns true only when the JSON held the name, so a value stored only as a
                    // binary file gives false even though its file was deleted.
                    if (registryData != null && registryData.Remove(valueName))
                    {
                        File.WriteAllText(jsonFilePath, JsonSerializer.Serialize(registryData));
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool WriteBinaryValue(string keyPath, string valueName, byte[] data)
        {
            try
            {
                // Simulate writing binary data by saving it as a file within Linux directory
                File.WriteAllBytes(Path.Combine(baseDirectory, valueName), data);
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
                // keyPath is not used for binary values, so the same value name under different
                // keys shares one file.
                string fullPath = Path.Combine(baseDirectory, valueName);
                return File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
