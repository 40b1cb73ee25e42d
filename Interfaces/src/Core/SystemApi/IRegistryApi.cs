/*
 * Reads and writes registry values by root hive, subkey and value name; GetValue takes an optional
 * default (null) and SetValue a value kind defaulting to String.
 */
namespace Interfaces.Core.SystemApi
{
    public interface IRegistryApi
    {
        object GetValue(RegistryRootKeyName rootName, string subkeyName, string valueName, object defaultValue = null);

        void SetValue(RegistryRootKeyName rootName, string subkeyName, string valueName, object value, 
            RegistryApiValueKind valueKind = RegistryApiValueKind.String);
    }
}
