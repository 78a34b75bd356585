/*
 * Copies, renames and reads registry keys under a parent key. Renaming is a full recursive copy
 * through CopyKey and RecurseCopyKey, followed by deleting the source tree. Every key the helpers
 * open is closed before they return.
 */
using System;
using Microsoft.Win32;

namespace Alnenix.Utilities
{
	public static class RegistryUtilities
	{
		public static void RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
		{
			// The copy comes first so that an exception leaves the source intact. If newSubKeyName
			// already exists, values are merged into it.
			CopyKey(parentKey, subKeyName, newSubKeyName);
			parentKey.DeleteSubKeyTree(subKeyName);
		}

		public static void CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
		{
			//Open the sourceKey we are copying from
			var sourceKey = parentKey.OpenSubKey(keyNameToCopy);
			// A missing source key throws before anything is created.
			if (sourceKey == null)
			{
				throw new ArgumentException(string.Format("Subkey '{0}' does not exist.", keyNameToCopy));
			}

			//Create new key
			var destinationKey = parentKey.CreateSubKey(newKeyName);

			RecurseCopyKey(sourceKey, destinationKey);

			sourceKey.Close();
			destinationKey.Close();
		}

		private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
		{
			//copy all the values
			foreach (string valueName in sourceKey.GetValueNames())
			{
				object objValue = sourceKey.GetValue(valueName);
				RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
				// Keeps each value's registry kind, so a DWORD stays a DWORD instead of being
				// stored as a string.
				destinationKey.SetValue(valueName, objValue, valKind);
			}

			//For Each subKey 
			//Create a new subKey on destinationKey 
			//Call myself 
			foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
			{
				// Copies depth-first: each subkey is created under the destination and filled
				// before the next sibling.
				RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
				RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
				RecurseCopyKey(sourceSubKey, destSubKey);
				sourceSubKey.Close();
				destSubKey.Close();
			}
		}

		public static bool SubKeyExists(RegistryKey sourceKey, string subKeyName)
		{
			RegistryKey sourceSubKey = sourceKey.OpenSubKey(subKeyName);
			bool subKeyExists = false;
			if (sourceSubKey != null)
			{
				sourceSubKey.Close();
				subKeyExists = true;
			}
			return subKeyExists;
		}

		public static T GetSubKeyValue<T>(RegistryKey key, string subKeyName, string valueName, T defaultValue)
		{
			object valObj = null;
			T retVal = default(T);
			// Opens read-only. The cast unboxes exactly, so a DWORD, stored as an int, asked for
			// as long throws InvalidCastException.
			RegistryKey sourceSubKey = key.OpenSubKey(subKeyName, false);
			if (sourceSubKey != null)
			{
				valObj = sourceSubKey.GetValue(valueName);
				retVal = (valObj == null) ? defaultValue : (T)valObj;
				sourceSubKey.Close();
			}

			// A missing subkey leaves default(T), which for a reference type is null and returns
			// defaultValue. For a value type it returns the zero value, for example 0 for int.
			if (retVal != null)
			{
				return retVal;
			}
			else
			{
				return defaultValue;
			}

		}
	}
}
