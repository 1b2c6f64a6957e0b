/*
 * Loads encrypted license data from three stores and saves it back to them: a key under the
 * current-user registry hive, a file beside the assembly that defines a given type, and a file
 * under the common application data folder. Each loader takes data by ref and replaces it only
 * when it is null or a loaded copy has a higher Serial, so loaders can be chained to end with the
 * highest serial found. Save writes one serialization to every store, and each store access has
 * its own catch-all, so a failing store is skipped silently.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using Microsoft.Win32;
using Hashing;
namespace Licensing
{
	internal partial class LicenseKeyGenerator : LicenseProvider
	{
		/// <summary>
		/// When registryPath is null, FallbackRegistryPath is read only if no key exists under
		/// RegistryPath. Any failure leaves data as it was.
		/// </summary>
		internal static void LoadFromRegistry(ref LicenseData data, string registryPath, string keyName)
		{
			try
			{
				string mainPath = Defaults.RegistryPath;
				string fallbackPath = Defaults.FallbackRegistryPath;
				// Save appends this same suffix to its key name, so keys it writes are the ones
				// opened here.
				string subKey = keyName + CryptoHelper.GetString(412);
				RegistryKey root = Registry.CurrentUser;
				RegistryKey key = null;
				// An explicit registryPath is the only path tried; the fallback path is never read
				// then.
				if (registryPath == null)
				{
					key = root.OpenSubKey(mainPath + subKey, false);
					if (key == null)
					{
						key = root.OpenSubKey(fallbackPath + subKey, false);
					}
				}
				else
				{
					key = root.OpenSubKey(registryPath + subKey, false);
				}
				if (key != null)
				{
					LicenseData loaded = new LicenseData();
					// The same LicenseKey and InitVector encrypt every copy in Save, so a saved
					// value decrypts here.
					loaded.TryLoadEncrypted((string)key.GetValue(CryptoHelper.GetString(472)), LicenseKey, InitVector);
					// When data is null the first copy is taken outright, and the serial test
					// after it compares the copy with itself and changes nothing.
					if (data == null)
					{
						data = loaded;
					}
					// A copy replaces data only when its serial is strictly higher. With data.Serial
					// 5, a copy with serial 7 wins, but one with serial 5 is ignored, so on a tie
					// the copy loaded first is kept.
					if (loaded.Serial > data.Serial)
					{
						data = loaded;
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Reads the license file beside the assembly that defines type; a non-empty fileName
		/// replaces LastLicenseKey, as keyName does in Save.
		/// </summary>
		internal static void LoadFromAssemblyDirectory(ref LicenseData data, Type type, string fileName)
		{
			try
			{
				string name = LastLicenseKey;
				if (fileName != null && fileName.Length > 0)
				{
					name = fileName;
				}
				// Unless the assembly location is non-empty and exists as a file, nothing is read
				// and data stays as it was.
				if (CryptoHelper.FindAssemblyLocation(type.Assembly).ToString().Length > 0 && File.Exists(CryptoHelper.FindAssemblyLocation(type.Assembly).ToString()))
				{
					LicenseData loaded = new LicenseData();
					string text = ReadFileText(Path.GetDirectoryName(CryptoHelper.FindAssemblyLocation(type.Assembly).ToString()), name);
					// A null or empty file text leaves data unchanged.
					if (text != null && text.Length > 0)
					{
						loaded.TryLoadEncrypted(text, LicenseKey, InitVector);
						if (data == null)
						{
							data = loaded;
						}
						if (loaded.Serial > data.Serial)
						{
							data = loaded;
						}
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// LastLicenseKey is read before ActiveLicenseKey, so on equal serials the LastLicenseKey
		/// copy stays: with both at serial 3 it is kept, while an ActiveLicenseKey copy at serial 4
		/// replaces it.
		/// </summary>
		internal static void LoadAll(ref LicenseData data, string folder, bool useActiveKey)
		{
			LoadFromCommonData(ref data, folder, LastLicenseKey);
			if (useActiveKey)
			{
				LoadFromCommonData(ref data, folder, ActiveLicenseKey);
			}
		}
		internal static void LoadFromCommonData(ref LicenseData data, string folder, string fileName)
		{
			try
			{
				string directory = Defaults.DataFolder;
				if (folder != null)
				{
					directory = folder;
				}
				// The common data folder, directory and fileName are joined with no separator, so
				// directory and fileName must carry their own.
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + directory + fileName))
				{
					LicenseData loaded = new LicenseData();
					// The bytes are decoded as UTF-16, the same encoding Save uses to write this
					// file.
					loaded.TryLoadEncrypted(Encoding.Unicode.GetString(ReadAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + directory + fileName)), LicenseKey, InitVector);
					if (data == null)
					{
						data = loaded;
					}
					if (loaded.Serial > data.Serial)
					{
						data = loaded;
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// keyName, or LastLicenseKey when it is empty, names both the registry key and the two
		/// files.
		/// </summary>
		internal static void Save(ref LicenseData data, Type type, bool useActiveKey, string keyName)
		{
			string name = LastLicenseKey;
			if (keyName != null && keyName.Length > 0)
			{
				name = keyName;
			}
			// When useActiveKey is set, an extra registry copy is written under ActiveLicenseKey.
			if (useActiveKey)
			{
				try
				{
					string registryPath = Defaults.RegistryPath;
					string subKey = ActiveLicenseKey + CryptoHelper.GetString(412);
					RegistryKey root = Registry.CurrentUser;
					// The key is created only when it does not exist, then opened again with write
					// access, which SetValue needs.
					RegistryKey key = root.OpenSubKey(registryPath + subKey, false);
					if (key == null)
					{
						root = Registry.CurrentUser;
						key = root.CreateSubKey(registryPath + subKey);
					}
					root = Registry.CurrentUser;
					key = root.OpenSubKey(registryPath + subKey, true);
					if (key != null)
					{
						// A null data throws here, and the catch skips this store without writing.
						string text = data.SerializeEncrypted(LicenseKey, InitVector);
						key.SetValue(CryptoHelper.GetString(472), text);
						key.Close();
					}
				}
				catch
				{
				}
			}
			try
			{
				string registryPath = Defaults.RegistryPath;
				string subKey = name + CryptoHelper.GetString(412);
				RegistryKey root = Registry.CurrentUser;
				RegistryKey key = root.OpenSubKey(registryPath + subKey, false);
				if (key == null)
				{
					root = Registry.CurrentUser;
					key = root.CreateSubKey(registryPath + subKey);
				}
				root = Registry.CurrentUser;
				key = root.OpenSubKey(registryPath + subKey, true);
				if (key != null)
				{
					string text = data.SerializeEncrypted(LicenseKey, InitVector);
					key.SetValue(CryptoHelper.GetString(472), text);
					key.Close();
				}
			}
			catch
			{
			}
			try
			{
				// Same existence test as LoadFromAssemblyDirectory, so the file is written where
				// that method reads it.
				if (CryptoHelper.FindAssemblyLocation(type.Assembly).ToString().Length > 0 && File.Exists(CryptoHelper.FindAssemblyLocation(type.Assembly).ToString()))
				{
					WriteFileText(data.SerializeEncrypted(LicenseKey, InitVector), Path.GetDirectoryName(CryptoHelper.FindAssemblyLocation(type.Assembly).ToString()), name);
				}
			}
			catch
			{
			}
			try
			{
				// FileMode.Create truncates any existing file. The path always uses DataFolder,
				// even when a load used another folder.
				FileStream stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Defaults.DataFolder + name, FileMode.Create, FileAccess.ReadWrite);
				// UTF-16 bytes, so the Encoding.Unicode decode in LoadFromCommonData gives back
				// the same text.
				byte[] bytes = Encoding.Unicode.GetBytes(data.SerializeEncrypted(LicenseKey, InitVector));
				stream.Write(bytes, 0, bytes.Length);
				stream.Close();
			}
			catch
			{
			}
		}
	}
}
