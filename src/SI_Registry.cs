/*
 * Reads, writes and deletes values under a base key in the current user's registry. Key names such
 * as "Options\Volume" put everything before the last backslash into a subkey below PathToRegistry.
 * PathToRegistry is static, so each constructor changes it for every instance. Each operation
 * opens its target into _regKey through _setSubPathForRegKey, or by walking the path, then uses
 * and closes it. Errors are caught and turned into empty or false results.
 */
using System;
using Microsoft.Win32;

public class SI_Registry
{
    //constructors
    public SI_Registry()
    {
        _createRegistryKey(SI_Registry.RegistyBase, false);
    }
    public SI_Registry(string registryBasePath)
    {
        _createRegistryKey(registryBasePath, false);
    }
    public SI_Registry(string registryBasePath, bool isForCurrentUser)
    {
        _createRegistryKey(registryBasePath, isForCurrentUser);
    }
    private void _createRegistryKey(string registryBasePath, bool isForCurrentUser)
    {
        this.IsHKEYCurrentUser = isForCurrentUser;
        // Static assignment: the last constructed instance sets the base path for all of them.
        SI_Registry.PathToRegistry = registryBasePath;
        this._regKey = _hKey;
    }

    //holders
    private RegistryKey _hKey
    {
        get
        {
            // Every key is opened from HKEY_CURRENT_USER; IsHKEYCurrentUser is not read here.
            return Registry.CurrentUser;
        }
    }
    /// <summary>
    /// Base path used by all instances until a constructor replaces it.
    /// </summary>
    public static string PathToRegistry = @"Software\TortaTia\Land of Legends";
    public bool IsHKEYCurrentUser = true;
    private RegistryKey _regKey = Registry.CurrentUser;

    //base path
    public const string RegistyBase = @"Software\TortaTia\";
    private void _setSubPathForRegKey(ref string keyName)
    {
        // "Options\Volume" gives subpath "Options", shortens keyName to "Volume" and opens
        // PathToRegistry\Options for writing; OpenSubKey gives null when that key is missing.
        string subPath = _getSubPath(keyName);
        if (subPath != string.Empty)
        {
            keyName = keyName.Substring(subPath.Length + 1);
            _regKey = _hKey.OpenSubKey(SI_Registry.PathToRegistry + "\\" + subPath, true);
        }
        else
        {
            _regKey = this._hKey.OpenSubKey(SI_Registry.PathToRegistry, true);
        }
    }
    private static string _getSubPath(string path)
    {
        int lastInstanceOfPathDeli = path.LastIndexOf(@"\");
        string subPath = string.Empty;
        // Greater than 0, so a backslash at index 0 gives no subpath.
        if (lastInstanceOfPathDeli > 0)
        {
            subPath = path.Substring(0, lastInstanceOfPathDeli);
        }
        return subPath;
    }

    //set code
    public void SetRegistryValue(string keyName, string keyValue)
    {
        try
        {
            string oldPath = keyName;
            this._setSubPathForRegKey(ref keyName);
            {
                _regKey = this._hKey;
                string currents = "";
                // Walks from the hive root through each part of PathToRegistry, creating any that
                // are missing, so the base key exists before values are written.
                string[] seperatedPath = SI_Registry.PathToRegistry.Split(new char[] { '\\' });

                for (int i = 0; i < seperatedPath.Length; i++)
                {
                    currents = seperatedPath[i];
                    if (this._regKey.OpenSubKey(currents, true) == null)
                    {
                        this._regKey = this._regKey.CreateSubKey(currents);
                    }
                    else
                    {
                        this._regKey = this._regKey.OpenSubKey(currents, true);
                    }

                }

                seperatedPath = oldPath.Split(new char[] { '\\' });
                // Restarts at the base key and then creates or opens each part of keyName except
                // the last, which becomes the value name.
                _regKey = this._hKey.OpenSubKey(SI_Registry.PathToRegistry, true);
                for (int y = 0; y < seperatedPath.Length - 1; y++)
                {
                    currents = seperatedPath[y];

                    if (this._regKey.OpenSubKey(currents, true) == null)
                    {
                        _regKey = _regKey.CreateSubKey(currents);
                    }
                    else
                    {
                        this._regKey = this._regKey.OpenSubKey(currents, true);
                    }

                }
                if (this._regKey != null)
                {
                    this._regKey.SetValue(seperatedPath[seperatedPath.Length - 1], keyValue);
                    this._regKey.Close();
                }
            }
        }
        catch
        {
        }
    }
    
    //get code
    public string GetRegistryValue(string keyName)
    {
        try
        {
            string keyValue = null;
            this._setSubPathForRegKey(ref keyName);
            if (this._regKey != null)
            {
                // GetValue gives null for a missing name, ToString then throws, and the catch
                // returns an empty string.
                keyValue = this._regKey.GetValue(keyName).ToString();
                this._regKey.Close();
            }
            if (keyValue == null) return string.Empty;
            return keyValue;
        }
        catch
        {
            return string.Empty;
        }
    }

    //delete code
    public bool DeleteRegistryValue(string keyName)
    {
        try
        {
            this._setSubPathForRegKey(ref keyName);
            if (this._regKey == null) return false;
            // DeleteValue throws when the value is absent, which is reported as false.
            this._regKey.DeleteValue(keyName);
            this._regKey.Close();
            return true;
        }
        catch
        {
            return false;
        }
    }
    public bool DeleteRegistryKey(string keyName)
    {
        try
        {
            this._setSubPathForRegKey(ref keyName);
            if (this._regKey == null) return false;
            // DeleteSubKey throws when the key has subkeys or does not exist; both cases return
            // false.
            this._regKey.DeleteSubKey(keyName);
            this._regKey.Close();
            return true;
        }
        catch
        {
            return false;
        }
    }
    
    //other tasks
    public string[] GetSubKeysInKey(string keyName)
    {
        string[] keysName = new string[0];
        try
        {
            this._setSubPathForRegKey(ref keyName);
            if (this._regKey != null)
            {
                // Lists the children of the key opened from the part before the last backslash:
                // "Saves\x" lists PathToRegistry\Saves, and "Saves" alone lists the base key.
                keysName = _regKey.GetSubKeyNames();
            }
            // When no key was opened, Close throws and the catch returns an empty array.
            this._regKey.Close();
        }
        catch
        {
            keysName = new string[0];
        }
        return keysName;
    }
}
