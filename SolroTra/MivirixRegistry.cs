using System;
using Microsoft.Win32 ;
using System.Runtime.InteropServices;
using SolroTra.Shared;

namespace SolroTra
{
	/// <summary>
	/// Provides static methods for reading and writing to the Windows System Registry.
	/// </summary>
	[ComVisible(false)]
	public class MivirixRegistry
	{
        #region KeyValues

        public enum Key
		{
			HKEY_CLASSES_ROOT,
			HKEY_CURRENT_USER,
			HKEY_LOCAL_MACHINE,
			HKEY_USERS,
            HKEY_CURRENT_CONFIG
		}
        # endregion
        # region instance fields

        private static char[] BACKSLASH = { '\\' };
        /// <summary>
        /// This prefix goes in front of every subKey given to GetStringValue and SetStringValue,
        /// but not IsValidKey. It must end in a backslash because no separator is added, e.g.
        /// "eXcellent" becomes Software\Mivirix\eXcellent.
        /// </summary>
        private static string _baseSubKey = @"Software\Mivirix\";

        public static string BaseSubKey
        {
            get { return _baseSubKey;}
            set { _baseSubKey = value; }
        }

        #endregion

        #region Methods

		/// <summary>
		/// Returns the specified string value from the registry.
		/// </summary>
		/// <param name="subKey">The base key for the specified value entry value.</param>
		/// <param name="entryName">The entry value whose value is being queried from the registry.</param>
        /// <param name="defaultValue">The value to return if the registry entry is not found.</param>
		/// <param name="regKey">The registry Key which contains the specified subkey.</param>
        /// <returns>A string, represented by an object value, if the specified registry entry exists. Returns defaultValue otherwise.</returns>
		public static string GetStringValue(string subKey, string entryName, string defaultValue, Key regKey)
		{
            if (_baseSubKey != "")
            {
                subKey = _baseSubKey + subKey;
            }

            // if no subkey, return the defaultvalue
            if (subKey.IsEmpty())
            {
                return defaultValue;
            }

		    try
			{
				object returnValue = GetRegistryValue (regKey, subKey, entryName); 

				// if it's null, return the defaultvalue
                if (returnValue == null)
                {
                    return defaultValue;
                }

				// A value that is not a string comes back as its ToString text, e.g. a DWORD 5 as
				// "5".
				return returnValue.ToString();
			}
				catch(Exception ex)
			{	
				System.Diagnostics.Trace.WriteLine("Exception in GetStringValue: " + ex.Message);
				// Errors are traced and rethrown. Only a missing key or entry gives defaultValue.
				throw;
			}
		}

		/// <summary>
		/// Writes a value to the Registry
		/// </summary>
		/// <param name="key">MivirixRegistry key to write to.</param>
		/// <param name="subKey">Subkey path within the registry key to write to.</param>
		/// <param name="entryName">Name of the registry entry to write to.</param>
		/// <param name="value">Value to write to the registry.</param>
		public static void SetStringValue (Key key, string subKey, string entryName, string value)
		{
            if (_baseSubKey != "")
            {
                subKey = _baseSubKey + subKey;
            }

		    RegistryKey writeKey = null;

			try
			{
				writeKey = GetRegistryKey (key, subKey, true);

				if (writeKey == null)
				{
					// The message gives the full path, e.g.
					// HKEY_CURRENT_USER\Software\Mivirix\eXcellent.
					throw new Exception("Failed to open specified SubKey [" + GetKeyName(key) + "\\" + subKey + "]");
				}

				// A string value is stored as REG_SZ, and an existing entry is overwritten.
				writeKey.SetValue (entryName, value);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Exception in SetStringValue: " + ex.Message);
				throw;
			}
			finally
			{
				if (writeKey!=null) writeKey.Close();
			}
		}

		/// <summary>
		/// Returns the string value of a specified registry entry.
		/// </summary>
		/// <param name="key">Registry key to query.</param>
		/// <param name="subKey">Subkey within the registry key to query.</param>
		/// <param name="entryName">Entry value to query.</param>
		/// <returns></returns>
        private static object GetRegistryValue(Key key, string subKey, string entryName)
		{
            RegistryKey readKey = null;

			 try
			{
                readKey = GetRegistryKey (key, subKey, false);

                // a key that does not exist holds no value
                if (readKey == null)
				{
                    return null;
				}
				
				return readKey.GetValue (entryName);
				
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Exception in GetRegistryValue: " + ex.Message);
				throw;
			}
			finally
			{
                if (readKey!=null) readKey.Close();
			}	
		}
		
		/// <summary>
		/// Returns the RegistryKey instance based on the key and subkey information provided.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="subKey"></param>
		/// <param name="create">true to create the missing keys and open them for writing; false to open them read-only</param>
		/// <returns>null if create is false and a key does not exist</returns>
		private static RegistryKey GetRegistryKey (Key key,string subKey, bool create)
		{
			if (subKey == null || subKey.Length == 0)
			{
				throw new ArgumentNullException("SubKey was null or empty");
			}

			RegistryKey baseKey = null;

			switch(key)
			{
				case Key.HKEY_CLASSES_ROOT:
					baseKey = Registry.ClassesRoot;
					break;
				case Key.HKEY_CURRENT_CONFIG:
					baseKey = Registry.CurrentConfig;
					break;
				case Key.HKEY_CURRENT_USER:
					baseKey = Registry.CurrentUser;
					break;
				case Key.HKEY_LOCAL_MACHINE:
					baseKey = Registry.LocalMachine;
					break;
				case Key.HKEY_USERS:
					baseKey = Registry.Users;
					break;
				default:
					throw new Exception("Invalid Key value specified");
			}

			RegistryKey openKey = baseKey;

			// The path is opened one level at a time, so that with create every missing level
			// along it is made.
			string[] subKeyList = subKey.Split (BACKSLASH);

			foreach (string curSubKey in subKeyList)
			{
				RegistryKey parentKey = openKey;
				// CreateSubKey opens the key writable, while OpenSubKey(name) opens it read-only.
				openKey = create ? openKey.CreateSubKey (curSubKey) : openKey.OpenSubKey (curSubKey);
				// Each level is closed once its child is open. The hive root is never closed,
				// being a shared static instance. Only the last key stays open, and the caller
				// must close it.
				if (parentKey != baseKey) parentKey.Close();
				// The first missing level ends the walk, and null goes back to the caller.
				if (openKey == null) break;
			}
		
			return openKey;
		}

        /// <summary>
        /// This method attempts to open the specified RegistryKey to determine whether that Key exists
        /// or not.
        /// Returns true if it's a valid key or false if it either can't be opened or if it doesn't
        /// exist.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="subKey"></param>
        /// <returns></returns>
        public static bool IsValidKey(Key key, string subKey)
        {
            // No base subkey is added here; the path is taken from the hive root as given.
            if (subKey == null || subKey.Length == 0)
            {
                return false;
            }

            RegistryKey baseKey = null;

            switch (key)
            {
                case Key.HKEY_CLASSES_ROOT:
                    baseKey = Registry.ClassesRoot;
                    break;
                case Key.HKEY_CURRENT_CONFIG:
                    baseKey = Registry.CurrentConfig;
                    break;
                case Key.HKEY_CURRENT_USER:
                    baseKey = Registry.CurrentUser;
                    break;
                case Key.HKEY_LOCAL_MACHINE:
                    baseKey = Registry.LocalMachine;
                    break;
                case Key.HKEY_USERS:
                    baseKey = Registry.Users;
                    break;
                default:
                    throw new Exception("Invalid Key value specified");
            }

            RegistryKey openKey = baseKey;

            string[] subKeyList = subKey.Split(BACKSLASH);

            foreach (string curSubKey in subKeyList)
            {
                RegistryKey parentKey = openKey;
                openKey = openKey.OpenSubKey(curSubKey);
                if (parentKey != baseKey) parentKey.Close();
                if (openKey == null)
                {
                    break;
                }
            }

            if (openKey == null)
            {
                return false;
            }
           
            // True only when every level opened; the last key is closed here because nothing is
            // returned to close it.
            openKey.Close();
            return true;
        }

		/// <summary>
		/// Converts a Key enumeration value to a string.
		/// </summary>
		/// <param name="key">The Key value to convert to a string.</param>
		/// <returns></returns>
		private static string GetKeyName (Key key)
		{
			switch (key)
			{
				case Key.HKEY_CLASSES_ROOT:
					return "HKEY_CLASSES_ROOT" ;
				case Key.HKEY_CURRENT_CONFIG:
					return "HKEY_CURRENT_CONFIG" ;
				case Key.HKEY_CURRENT_USER:
					return "HKEY_CURRENT_USER" ;
				case Key.HKEY_LOCAL_MACHINE:
					return "HKEY_LOCAL_MACHINE" ;
				case Key.HKEY_USERS:
					return "HKEY_USERS" ;
				default:
					throw new Exception ("Invalid Key value specified");
			}
		}

        #endregion
	}
}
