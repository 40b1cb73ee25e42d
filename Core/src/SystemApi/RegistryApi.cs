/*
 * Reads and writes registry values under one of six root hives chosen by enum. GetValue falls back
 * to a default value, and SetValue creates the subkey when it is missing.
 */
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Microsoft.Win32;
using SetupRST.Tools;

namespace Core.SystemApi
{
    public class RegistryApi : IRegistryApi
    {
        /// <summary>
        /// The subkey is opened read-only. The default is returned when IsNull() holds for the
        /// opened key, and the registry also returns it when the value name is missing.
        /// </summary>
        public object GetValue(RegistryRootKeyName rootName, string subkeyName, string valueName, object defaultValue = null)
        {
            var useRootKey = GetRootKey(rootName);
            using (var key = useRootKey.OpenSubKey(subkeyName))
            {
                return key.IsNull() ? defaultValue : key.GetValue(valueName, defaultValue);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key for writing and creates it if needed.
        /// </summary>
        public void SetValue(RegistryRootKeyName rootName, string subkeyName, string valueName, object value, RegistryApiValueKind valueKind = RegistryApiValueKind.String)
        {
            var useRootKey = GetRootKey(rootName);
            using (var key = useRootKey.CreateSubKey(subkeyName))
            {
                // The cast relies on RegistryApiValueKind sharing numeric values with
                // RegistryValueKind.
                key.SetValue(valueName, value, (RegistryValueKind)valueKind);
            }
        }

        private RegistryKey GetRootKey(RegistryRootKeyName rootName)
        {
            // The switch matches on the enum's name text. A value cast from an undefined number
            // has no matching name, so it reaches the default case and throws SystemApiException.
            switch (rootName.ToString())
            {
                case nameof(RegistryRootKeyName.CurrentUser):
                    return Registry.CurrentUser;
                case nameof(RegistryRootKeyName.LocalMachine):
                    return Registry.LocalMachine;
                case nameof(RegistryRootKeyName.ClassesRoot):
                    return Registry.ClassesRoot;
                case nameof(RegistryRootKeyName.Users):
                    return Registry.Users;
                case nameof(RegistryRootKeyName.PerformanceData):
                    return Registry.PerformanceData;
                case nameof(RegistryRootKeyName.CurrentConfig):
                    return Registry.CurrentConfig;
                default:
                    throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedEnumValue, $"RegistryApi: unexpected root key name {rootName}");
            }
        }
   }
}
