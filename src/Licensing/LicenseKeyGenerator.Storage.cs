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
		/// When o is null, the StringKey03 path is read only if no key exists under StringKey01.
		/// Any failure leaves e as it was.
		/// </summary>
		internal static void LoadFromRegistry(ref LicenseData e, string o, string p)
		{
			try
			{
				string q = Defaults.StringKey01;
				string r = Defaults.StringKey03;
				string s = p + CryptoHelper.GetString(412);
				RegistryKey t = null;
				t = Registry.CurrentUser;
				RegistryKey u = null;
				if (o == null)
				{
					u = t.OpenSubKey(q + s, false);
					if (u == null)
					{
						u = t.OpenSubKey(r + s, false);
					}
				}
				else
				{
					u = t.OpenSubKey(o + s, false);
				}
				if (u != null)
				{
					LicenseData v = new LicenseData();
					v.TryLoadEncrypted((string)u.GetValue(CryptoHelper.GetString(472)), LicenseKey, InitVector);
					if (e == null)
					{
						e = v;
					}
					// A copy replaces e only when its serial is strictly higher. With e.Serial 5,
					// a copy with serial 7 wins, but one with serial 5 is ignored, so on a tie the
					// copy loaded first is kept.
					if (v.Serial > e.Serial)
					{
						e = v;
					}
				}
			}
			catch
			{
			}
		}
		internal static void LoadFromAssemblyDirectory(ref LicenseData e, Type o, string p)
		{
			try
			{
				string q = LastLicenseKey;
				if (p != null && p.Length > 0)
				{
					q = p;
				}
				if (CryptoHelper.FindAssemblyLocation(o.Assembly).ToString().Length > 0 && File.Exists(CryptoHelper.FindAssemblyLocation(o.Assembly).ToString()))
				{
					LicenseData r = new LicenseData();
					string s = ReadFileText(Path.GetDirectoryName(CryptoHelper.FindAssemblyLocation(o.Assembly).ToString()), q);
					if (s != null && s.Length > 0)
					{
						r.TryLoadEncrypted(s, LicenseKey, InitVector);
						if (e == null)
						{
							e = r;
						}
						if (r.Serial > e.Serial)
						{
							e = r;
						}
					}
				}
			}
			catch
			{
			}
		}
		internal static void LoadAll(ref LicenseData e, string o, bool p)
		{
			LoadFromCommonData(ref e, o, LastLicenseKey);
			if (p)
			{
				// This runs after the LastLicenseKey file, so that copy wins when both have the
				// same serial.
				LoadFromCommonData(ref e, o, ActiveLicenseKey);
			}
		}
		internal static void LoadFromCommonData(ref LicenseData e, string o, string p)
		{
			try
			{
				string q = Defaults.StringKey04;
				if (o != null)
				{
					q = o;
				}
				// The folder, q and p are joined with no separator, so q and p must carry their
				// own.
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + q + p))
				{
					LicenseData r = new LicenseData();
					// The file holds UTF-16 text, matching Encoding.Unicode.GetBytes in Save.
					r.TryLoadEncrypted(Encoding.Unicode.GetString(ReadAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + q + p)), LicenseKey, InitVector);
					if (e == null)
					{
						e = r;
					}
					if (r.Serial > e.Serial)
					{
						e = r;
					}
				}
			}
			catch
			{
			}
		}
		internal static void Save(ref LicenseData e, Type o, bool p, string q)
		{
			string r = LastLicenseKey;
			if (q != null && q.Length > 0)
			{
				r = q;
			}
			// When p is set, an extra registry copy is written under ActiveLicenseKey.
			if (p)
			{
				try
				{
					string s = Defaults.StringKey01;
					string t = ActiveLicenseKey + CryptoHelper.GetString(412);
					RegistryKey u = Registry.CurrentUser;
					RegistryKey v = u.OpenSubKey(s + t, false);
					// A missing key is created, then opened again because the first open was
					// read-only.
					if (v == null)
					{
						u = Registry.CurrentUser;
						v = u.CreateSubKey(s + t);
					}
					u = Registry.CurrentUser;
					v = u.OpenSubKey(s + t, true);
					if (v != null)
					{
						string w = e.SerializeEncrypted(LicenseKey, InitVector);
						v.SetValue(CryptoHelper.GetString(472), w);
						v.Close();
					}
				}
				catch
				{
				}
			}
			try
			{
				string x = Defaults.StringKey01;
				string y = r + CryptoHelper.GetString(412);
				RegistryKey z = Registry.CurrentUser;
				RegistryKey aa = z.OpenSubKey(x + y, false);
				if (aa == null)
				{
					z = Registry.CurrentUser;
					aa = z.CreateSubKey(x + y);
				}
				z = Registry.CurrentUser;
				aa = z.OpenSubKey(x + y, true);
				if (aa != null)
				{
					string ab = e.SerializeEncrypted(LicenseKey, InitVector);
					aa.SetValue(CryptoHelper.GetString(472), ab);
					aa.Close();
				}
			}
			catch
			{
			}
			try
			{
				if (CryptoHelper.FindAssemblyLocation(o.Assembly).ToString().Length > 0 && File.Exists(CryptoHelper.FindAssemblyLocation(o.Assembly).ToString()))
				{
					SendDeviceControl(e.SerializeEncrypted(LicenseKey, InitVector), Path.GetDirectoryName(CryptoHelper.FindAssemblyLocation(o.Assembly).ToString()), r);
				}
			}
			catch
			{
			}
			try
			{
				// FileMode.Create truncates any existing file. The path always uses StringKey04,
				// even when a load used another folder.
				FileStream ac = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Defaults.StringKey04 + r, FileMode.Create, FileAccess.ReadWrite);
				byte[] ad = Encoding.Unicode.GetBytes(e.SerializeEncrypted(LicenseKey, InitVector));
				ac.Write(ad, 0, ad.Length);
				ac.Close();
			}
			catch
			{
			}
		}
	}
}
