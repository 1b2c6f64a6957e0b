/*
 * Collects hardware identifiers for the machine through WMI (System.Management), the
 * NetworkInformation API and a native adapter call, and also provides small file helpers and a
 * signature check. Each private Get* method reads its value once, stores it in a static field
 * paired with a static Read flag, and then returns that stored string without querying again. The
 * identifier lookups catch their exceptions and end with an empty or partial result instead of
 * throwing. GetMacAddress falls back to GetAdapterAddress, which tries GetFirstAdapterAddress
 * before its own WMI query. The WMI class and property names come from
 * Hashing.CryptoHelper.GetString at fixed offsets, as do the strings of the nested Defaults class,
 * while LicenseData holds one license's fields with default dates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace Licensing
{
	internal partial class LicenseKeyGenerator : System.ComponentModel.LicenseProvider
	{
		private uint configVersion = 1u;

		public LicenseKeyGenerator()
		{
		}

		/// <summary>
		/// The result is whatever record.Verify returns for the same data and signature.
		/// </summary>
		internal static bool VerifySignature(LicenseRecord record, byte[] data, byte[] signature)
		{
			return record.Verify(data, signature);
		}

		internal static byte[] ReadAllBytes(string path)
		{
			byte[] array;
			// The array is sized to the whole file, then filled in a loop because Stream.Read may
			// return fewer bytes than asked. num is the write offset and i the count still
			// missing. Example: a 10-byte file read as 6 and then 4 ends with num 10 and i 0.
			using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				int num = 0;
				long length = fileStream.Length;
				int i;
				i = (int)length;
				array = new byte[i];
				while (i > 0)
				{
					int num2 = fileStream.Read(array, num, i);
					num += num2;
					i -= num2;
				}
			}
			return array;
		}

		public static void WriteAllBytes(string path, byte[] data)
		{
			// FileMode.Create replaces any existing file at path, and FileShare.Read lets other
			// readers open it while it is being written.
			using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				fileStream.Write(data, 0, data.Length);
			}
		}

		private static string ReadFileText(string directory, string fileName)
		{
			// The path is the directory, then the string from GetString(2100), then fileName. The
			// bytes read are as many as GetFileSize reports, decoded as ASCII. A handle equal to
			// uint.MaxValue counts as an open failure and becomes a plain Exception whose message
			// is the directory.
			uint handle = CreateFile(directory + Hashing.CryptoHelper.GetString(2100) + fileName, GenericRead, 1u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
			if (handle != uint.MaxValue)
			{
				uint size = GetFileSize(handle, IntPtr.Zero);
				byte[] bytes = new byte[size];
				uint bytesRead = 0u;
				ReadFile(handle, bytes, size, ref bytesRead, IntPtr.Zero);
				CloseHandle(handle);
				return Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			}
			throw new Exception(directory);
		}

		private static uint WriteFileText(string text, string directory, string fileName)
		{
			// ASCII encoding turns characters outside that range into '?'. The file is written at
			// the same directory-plus-separator path that ReadFileText uses, and the byte count
			// WriteFile reported is returned.
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			uint result = 0u;
			uint handle = CreateFile(directory + Hashing.CryptoHelper.GetString(2100) + fileName, GenericWrite, 2u, IntPtr.Zero, 2u, 0u, IntPtr.Zero);
			bool written = WriteFile(handle, bytes, (uint)bytes.Length, ref result, IntPtr.Zero);
			CloseHandle(handle);
			// The handle is closed before the result is checked, so a failed write still releases
			// it before the Win32Exception is raised.
			if (!written)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			return result;
		}

		private static string GetCpuId()
		{
			// The flag is set only after the try block, so a failed WMI query still marks the
			// value as read and no later call retries it.
			if (!IsCpuIdRead)
			{
				try
				{
					string text = string.Empty;
					ManagementClass managementClass = new ManagementClass(Hashing.CryptoHelper.GetString(2106));
					ManagementObjectCollection instances = managementClass.GetInstances();
					// The first instance whose property at offset 2140 gives a non-empty string
					// wins. An instance whose property read throws is skipped and the next one is
					// tried.
					foreach (ManagementObject managementObject in instances)
					{
						if (text == string.Empty)
						{
							try
							{
								text = managementObject.Properties[Hashing.CryptoHelper.GetString(2140)].Value.ToString();
								if (text.Length == 0)
								{
									text = string.Empty;
								}
								else
								{
									break;
								}
							}
							catch
							{
							}
						}
					}
					CpuId = text;
				}
				catch
				{
				}
				IsCpuIdRead = true;
			}
			if (CpuId == string.Empty)
			{
				CpuId = "";
			}
			return CpuId;
		}

		private static string GetBaseboardId()
		{
			if (!IsBaseboardIdRead)
			{
				// The flag is set before the query, so an exception still counts as a completed
				// read.
				IsBaseboardIdRead = true;
				try
				{
					ManagementObjectCollection managementObjectCollection = GetWmiInstances(Hashing.CryptoHelper.GetString(2166));
					// The three values are concatenated with no separator. Each is the first value
					// that converts from an instance of the same collection, and that collection
					// is enumerated once for each property.
					BaseboardId = GetFirstPropertyValue(managementObjectCollection, Hashing.CryptoHelper.GetString(2200)) + GetFirstPropertyValue(managementObjectCollection, Hashing.CryptoHelper.GetString(2218)) + GetFirstPropertyValue(managementObjectCollection, Hashing.CryptoHelper.GetString(2246));
				}
				catch
				{
				}
				if (BaseboardId == string.Empty)
				{
					BaseboardId = "";
				}
			}
			return BaseboardId;
		}

		private static string GetAdapterAddress()
		{
			if (!IsAdapterAddressRead)
			{
				try
				{
					// The native adapter data is preferred, and the WMI fallback below runs only
					// when it yields an empty string.
					string text = GetFirstAdapterAddress();
					if (text.Length == 0)
					{
						text = string.Empty;
						ManagementClass managementClass = new ManagementClass(Hashing.CryptoHelper.GetString(2274));
						ManagementObjectCollection instances = managementClass.GetInstances();
						foreach (ManagementObject managementObject in instances)
						{
							// Enumeration stops at the first instance that has produced a value.
							if (!(text == string.Empty))
							{
								break;
							}
							try
							{
								// An instance qualifies only when the property at 2344 is true and
								// the property at 2366 is non-empty. That value is upper-cased and
								// has the GetString(2100) string removed. A value that is not a
								// boolean makes the cast throw, which skips that instance.
								if (managementObject[Hashing.CryptoHelper.GetString(2344)] != null && (bool)managementObject[Hashing.CryptoHelper.GetString(2344)] && managementObject[Hashing.CryptoHelper.GetString(2366)] != null && managementObject[Hashing.CryptoHelper.GetString(2366)].ToString().Length > 0)
								{
									text = managementObject[Hashing.CryptoHelper.GetString(2366)].ToString().ToUpper();
									text = text.Replace(Hashing.CryptoHelper.GetString(2100), "");
								}
							}
							catch
							{
							}
						}
					}
					AdapterAddress = text;
				}
				catch
				{
				}
				IsAdapterAddressRead = true;
			}
			if (AdapterAddress == string.Empty)
			{
				AdapterAddress = "";
			}
			return AdapterAddress;
		}

		private static string GetMacAddress()
		{
			if (!IsMacAddressRead)
			{
				try
				{
					// addresses gathers the property at 2656 of each instance whose property at
					// 2618 contains the text at 2644, with the GetString(2100) string removed.
					List<string> addresses = new List<string>();
					ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(Hashing.CryptoHelper.GetString(2390));
					foreach (ManagementObject managementObject in managementObjectSearcher.Get())
					{
						if (managementObject[Hashing.CryptoHelper.GetString(2618)].ToString().Contains(Hashing.CryptoHelper.GetString(2644)))
						{
							string address = managementObject[Hashing.CryptoHelper.GetString(2656)].ToString().Replace(Hashing.CryptoHelper.GetString(2100), "");
							addresses.Add(address);
						}
					}
					string bestAddress = "";
					int lowestIndex = int.MaxValue;
					NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
					// Among Ethernet-type interfaces that support IPv4, the one chosen has a
					// physical address in addresses and the lowest IPv4 interface index. Contains
					// is an exact string match, so a match needs PhysicalAddress.ToString() to
					// equal the stripped WMI string.
					foreach (NetworkInterface networkInterface in allNetworkInterfaces)
					{
						if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx || networkInterface.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT) && networkInterface.Supports(NetworkInterfaceComponent.IPv4))
						{
							string physicalAddress = networkInterface.GetPhysicalAddress().ToString();
							if (addresses.Contains(physicalAddress))
							{
								IPv4InterfaceProperties iPv4Properties = networkInterface.GetIPProperties().GetIPv4Properties();
								// The strict less-than keeps the first interface seen when two
								// share an index.
								if (iPv4Properties != null && iPv4Properties.Index < lowestIndex)
								{
									lowestIndex = iPv4Properties.Index;
									bestAddress = physicalAddress;
								}
							}
						}
					}
					if (bestAddress.Length > 0)
					{
						string formatted = "";
						int pair;
						// The address is split into two-character pairs joined by GetString(242).
						// Example: "0A1B2C3D4E5F" has length 12 and gives 6 pairs, with the
						// separator before every pair but the first. An odd length drops its last
						// character because Length / 2 rounds down.
						for (pair = 0; pair < bestAddress.Length / 2; pair++)
						{
							if (pair > 0)
							{
								formatted += Hashing.CryptoHelper.GetString(242);
							}
							formatted += bestAddress.Substring(pair * 2, 2);
						}
						MacAddress = formatted;
					}
					else
					{
						// With no matching adapter, or on any failure, the result comes from
						// GetAdapterAddress. So the network identifier is never empty just because the
						// adapter lookup failed.
						MacAddress = GetAdapterAddress();
					}
				}
				catch
				{
					MacAddress = GetAdapterAddress();
				}
				// The flag is set after the fallback has run, so a failure in the main path also
				// ends as a cached value.
				IsMacAddressRead = true;
				if (MacAddress == string.Empty)
				{
					MacAddress = "";
				}
			}
			return MacAddress;
		}

		/// <summary>
		/// The result is the property value of the first instance that converts to a string. An
		/// instance whose property is missing or null throws inside the inner try, and the loop
		/// moves on. A failure to create or enumerate the class returns an empty result.
		/// </summary>
		internal static string GetWmiPropertyValue(string className, string propertyName)
		{
			string result = "";
			try
			{
				ManagementClass managementClass = new ManagementClass(className);
				ManagementObjectCollection instances = managementClass.GetInstances();
				foreach (ManagementObject managementObject in instances)
				{
					if (result == "")
					{
						try
						{
							result = managementObject[propertyName].ToString();
							break;
						}
						catch
						{
							result = "";
						}
					}
				}
			}
			catch
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// The first-value rule of GetWmiPropertyValue is applied to a collection the caller
		/// already fetched, so several properties can come from one query.
		/// </summary>
		internal static string GetFirstPropertyValue(ManagementObjectCollection collection, string propertyName)
		{
			string result = "";
			try
			{
				foreach (ManagementObject managementObject in collection)
				{
					if (result == "")
					{
						try
						{
							result = managementObject[propertyName].ToString();
							break;
						}
						catch
						{
							result = "";
						}
					}
				}
			}
			catch
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// There is no exception handling here, so each caller wraps this call in its own try.
		/// </summary>
		internal static ManagementObjectCollection GetWmiInstances(string className)
		{
			ManagementClass managementClass = new ManagementClass(className);
			return managementClass.GetInstances();
		}

		private static string GetBiosId()
		{
			if (!IsBiosIdRead)
			{
				try
				{
					// The flag is set before the query, so a failure is cached too.
					IsBiosIdRead = true;
					ManagementObjectCollection managementObjectCollection = GetWmiInstances(Hashing.CryptoHelper.GetString(2680));
					// Four properties of the first converting instance are concatenated in this
					// fixed order with no separator.
					BiosId = GetFirstPropertyValue(managementObjectCollection, Hashing.CryptoHelper.GetString(2218)) + GetFirstPropertyValue(managementObjectCollection, Hashing.CryptoHelper.GetString(2704)) + GetFirstPropertyValue(managementObjectCollection, Hashing.CryptoHelper.GetString(2742)) + GetFirstPropertyValue(managementObjectCollection, Hashing.CryptoHelper.GetString(2768));
				}
				catch
				{
					BiosId = "";
				}
			}
			return BiosId;
		}

		private static string GetChassisSerial()
		{
			if (!IsChassisSerialRead)
			{
				try
				{
					IsChassisSerialRead = true;
					// GetWmiPropertyValue already catches its own failures, so this catch only
					// covers anything thrown outside that call.
					ChassisSerial = GetWmiPropertyValue(Hashing.CryptoHelper.GetString(2786), Hashing.CryptoHelper.GetString(2246));
				}
				catch
				{
					ChassisSerial = "";
				}
			}
			return ChassisSerial;
		}

		private static string GetDiskSerialNumber()
		{
			if (IsDiskSerialNumberRead)
			{
				return DiskSerialNumber;
			}
			// The flag and the result are reset before any query, so a lookup that throws or finds
			// nothing is cached and not retried.
			IsDiskSerialNumberRead = true;
			DiskSerialNumber = "";
			try
			{
				ArrayList candidates = new ArrayList();
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(Hashing.CryptoHelper.GetString(2832));
				foreach (ManagementObject managementObject in managementObjectSearcher.Get())
				{
					// A candidate ID is the property at 2894 of an object from the first query
					// whose property at 2914 is present and differs from both strings at 2944 and
					// 2954. The candidates' order sets their preference.
					if (managementObject[Hashing.CryptoHelper.GetString(2894)] != null && managementObject[Hashing.CryptoHelper.GetString(2914)] != null && managementObject[Hashing.CryptoHelper.GetString(2914)].ToString() != Hashing.CryptoHelper.GetString(2944) && managementObject[Hashing.CryptoHelper.GetString(2914)].ToString() != Hashing.CryptoHelper.GetString(2954))
					{
						candidates.Add(managementObject[Hashing.CryptoHelper.GetString(2894)].ToString());
					}
				}
				ManagementObjectSearcher managementObjectSearcher2 = new ManagementObjectSearcher(Hashing.CryptoHelper.GetString(2966));
				ManagementObjectCollection managementObjectCollection = managementObjectSearcher2.Get();
				foreach (string candidate in candidates)
				{
					// Each candidate in turn is matched against the second query's objects on the
					// property at 3036.
					foreach (ManagementObject managementObject2 in managementObjectCollection)
					{
						if (managementObject2[Hashing.CryptoHelper.GetString(3036)] == null)
						{
							continue;
						}
						string id = managementObject2[Hashing.CryptoHelper.GetString(3036)].ToString();
						if (id != candidate || managementObject2[Hashing.CryptoHelper.GetString(2246)] == null)
						{
							continue;
						}
						object serial = managementObject2[Hashing.CryptoHelper.GetString(2246)];
						// An empty serial, or one whose first character has code 31, ends the scan
						// for this candidate, and the next candidate is tried instead of the next
						// object.
						if (serial == null || serial.ToString() == string.Empty || serial.ToString()[0] == Convert.ToChar(31))
						{
							break;
						}
						// The first usable serial is trimmed, cached and returned at once.
						DiskSerialNumber = serial.ToString().Trim();
						return DiskSerialNumber;
					}
				}
			}
			catch
			{
				DiskSerialNumber = "";
			}
			return "";
		}

		private static string GetDiskSerialFromMap()
		{
			if (IsDiskSerialFromMapRead)
			{
				return DiskSerialFromMap;
			}
			// As in GetDiskSerialNumber, the flag and value are set before querying, so a failure
			// is cached.
			IsDiskSerialFromMapRead = true;
			DiskSerialFromMap = "";
			try
			{
				ArrayList candidates = new ArrayList();
				Dictionary<string, string> serials = new Dictionary<string, string>();
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(Hashing.CryptoHelper.GetString(2832));
				foreach (ManagementObject managementObject in managementObjectSearcher.Get())
				{
					if (managementObject[Hashing.CryptoHelper.GetString(2894)] != null && managementObject[Hashing.CryptoHelper.GetString(2914)] != null && managementObject[Hashing.CryptoHelper.GetString(2914)].ToString() != Hashing.CryptoHelper.GetString(2944) && managementObject[Hashing.CryptoHelper.GetString(2914)].ToString() != Hashing.CryptoHelper.GetString(2954))
					{
						candidates.Add(managementObject[Hashing.CryptoHelper.GetString(2894)].ToString());
						// Here the serial comes from the first query's own property at 2246,
						// stored trimmed under the candidate's ID. A repeated ID overwrites the
						// earlier entry.
						if (managementObject[Hashing.CryptoHelper.GetString(2246)] != null && managementObject[Hashing.CryptoHelper.GetString(2246)].ToString().Trim().Length > 0)
						{
							serials[managementObject[Hashing.CryptoHelper.GetString(2894)].ToString()] = managementObject[Hashing.CryptoHelper.GetString(2246)].ToString().Trim();
						}
					}
				}
				ManagementObjectSearcher managementObjectSearcher2 = new ManagementObjectSearcher(Hashing.CryptoHelper.GetString(2966));
				ManagementObjectCollection managementObjectCollection = managementObjectSearcher2.Get();
				foreach (string candidate in candidates)
				{
					// The second query only confirms and orders the candidates. A candidate is
					// returned when some object's property at 3036 equals it and a serial was
					// stored for it.
					foreach (ManagementObject managementObject2 in managementObjectCollection)
					{
						if (managementObject2[Hashing.CryptoHelper.GetString(3036)] == null)
						{
							continue;
						}
						string id = managementObject2[Hashing.CryptoHelper.GetString(3036)].ToString();
						if (id != candidate || !serials.ContainsKey(id))
						{
							continue;
						}
						DiskSerialFromMap = serials[id];
						return DiskSerialFromMap;
					}
				}
			}
			catch
			{
			}
			return "";
		}

		private static string GetPnpDeviceId()
		{
			if (!IsPnpDeviceIdRead)
			{
				// The flag is set before the query, so a failure is cached.
				IsPnpDeviceIdRead = true;
				try
				{
					string text = string.Empty;
					ManagementClass managementClass = new ManagementClass(Hashing.CryptoHelper.GetString(3046));
					ManagementObjectCollection instances = managementClass.GetInstances();
					foreach (ManagementObject managementObject in instances)
					{
						try
						{
							// The first accepted instance has a value at property 3080 that does
							// not contain the text at 3106, and a property at 2914 that matches
							// neither string at 2944 or 2954. A rejected instance resets text, so
							// the loop goes on to the next one.
							if (text == string.Empty && managementObject.Properties[Hashing.CryptoHelper.GetString(3080)] != null && managementObject.Properties[Hashing.CryptoHelper.GetString(3080)].Value != null)
							{
								text = managementObject.Properties[Hashing.CryptoHelper.GetString(3080)].Value.ToString();
								if (text.Length > 0 && text.IndexOf(Hashing.CryptoHelper.GetString(3106)) >= 0)
								{
									text = "";
								}
								if (managementObject.Properties[Hashing.CryptoHelper.GetString(2914)] != null && managementObject.Properties[Hashing.CryptoHelper.GetString(2914)].Value != null)
								{
									if (managementObject.Properties[Hashing.CryptoHelper.GetString(2914)].Value.ToString() == Hashing.CryptoHelper.GetString(2944))
									{
										text = "";
									}
									if (managementObject.Properties[Hashing.CryptoHelper.GetString(2914)].Value.ToString() == Hashing.CryptoHelper.GetString(2954))
									{
										text = "";
									}
								}
								if (text.Length == 0)
								{
									text = string.Empty;
								}
								else
								{
									break;
								}
							}
						}
						catch
						{
						}
					}
					if (text == string.Empty)
					{
						text = "";
					}
					PnpDeviceId = text;
					if (PnpDeviceId.Length > 0)
					{
						// Only the part after the last backslash is kept. Example: "A\B\C" becomes
						// "C", while a value with no backslash stays whole.
						string[] segments = PnpDeviceId.Split('\\');
						PnpDeviceId = segments[segments.Length - 1];
					}
				}
				catch
				{
					PnpDeviceId = "";
				}
			}
			return PnpDeviceId;
		}

		internal static string GetFirstAdapterAddress()
		{
			string text = string.Empty;
			try
			{
				// The first buffer holds exactly one AdapterInfo record.
				long bufferLength = Marshal.SizeOf(typeof(AdapterInfo));
				IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(bufferLength));
				// GetAdaptersInfo returns 111 when the buffer is too small and writes the size it
				// needs into bufferLength, so the buffer is grown once and the call repeated. Any
				// other nonzero result leaves text empty.
				int result = GetAdaptersInfo(buffer, ref bufferLength);
				if (result == 111)
				{
					buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(bufferLength));
					result = GetAdaptersInfo(buffer, ref bufferLength);
				}
				if (result == 0)
				{
					// Only the first record in the buffer is read. The first AddressLength bytes of
					// Address are appended in order, each using the same format string.
					AdapterInfo adapterInfo = (AdapterInfo)Marshal.PtrToStructure(buffer, typeof(AdapterInfo));
					for (int i = 0; i < adapterInfo.AddressLength; i++)
					{
						text += adapterInfo.Address[i].ToString(Hashing.CryptoHelper.GetString(1882));
					}
					// The buffer is freed on both result paths.
					Marshal.FreeHGlobal(buffer);
				}
				else
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
			catch
			{
			}
			if (text == string.Empty)
			{
				text = "";
			}
			return text;
		}

		/// <summary>
		/// This returns a constant without inspecting anything. The five methods below also each
		/// return a fixed value, so every machine gets the same answers.
		/// </summary>
		internal static bool IsSupportedPlatform()
		{
			return true;
		}

		internal static bool IsDebuggerAttached()
		{
			return false;
		}

		internal static bool IsTrialActive()
		{
			return true;
		}

		internal static bool IsVirtualMachine()
		{
			return false;
		}

		internal static bool IsClockValid()
		{
			return true;
		}

		internal static bool IsCheckDisabled()
		{
			return false;
		}

		/// <summary>
		/// The static strings are filled once by the static constructor from CryptoHelper.GetString
		/// at fixed offsets. They stay null until the type initializer runs on the first use of
		/// Defaults.
		/// </summary>
		internal class Defaults
		{
			internal static string RegistryPath;

			internal static string StringKey02;

			internal static string FallbackRegistryPath;

			internal static string DataFolder;

			internal static string StringKey05;

			internal static string StringKey06;

			internal static string StringKey07;

			internal static string StringKey08;

			internal static string StringKey09;

			internal static string StringKey10;

			internal static string StringKey11;

			internal static string StringKey12;

			internal static string StringKey13;

			internal static string DefaultProductName;

			internal static string StringKey15;

			internal static string StringKey16;

			internal static string StringKey17;

			internal static string StringKey18;

			internal static string StringKey19;

			internal static string StringKey20;

			internal static string StringKey21;

			internal static string StringKey22;

			internal static string StringKey23;

			internal static string StringKey24;

			internal static string StringKey25;

			internal static string StringKey26;

			internal static string FailureCountKey;

			internal static string MaxDevicesKey;

			internal static string MaxSessionsKey;

			internal static string EditionLevelKey;

			internal static string SerialKey;

			internal static string CreatedDateKey;

			internal static string CheckedDateKey;

			internal static string CommentKey;

			internal static string BaseDateKey;

			internal static string IsTrialKey;

			internal static string LabelKey;

			internal static string CodeKey;

			internal static string StringKey39;

			internal static string StringKey40;

			public Defaults()
			{
				Bootstrap.Startup.EnsureLoaded();
			}

			static Defaults()
			{
				// EnsureLoaded runs before every GetString call in this constructor. The instance
				// constructor calls it again each time an object is created.
				Bootstrap.Startup.EnsureLoaded();
				RegistryPath = Hashing.CryptoHelper.GetString(3124);
				StringKey02 = Hashing.CryptoHelper.GetString(3170);
				FallbackRegistryPath = Hashing.CryptoHelper.GetString(3186);
				DataFolder = Hashing.CryptoHelper.GetString(3236);
				StringKey05 = Hashing.CryptoHelper.GetString(3276);
				StringKey06 = Hashing.CryptoHelper.GetString(3314);
				StringKey07 = Hashing.CryptoHelper.GetString(3346);
				StringKey08 = Hashing.CryptoHelper.GetString(3384);
				StringKey09 = Hashing.CryptoHelper.GetString(3426);
				StringKey10 = Hashing.CryptoHelper.GetString(3468);
				StringKey11 = Hashing.CryptoHelper.GetString(3506);
				StringKey12 = Hashing.CryptoHelper.GetString(3544);
				StringKey13 = Hashing.CryptoHelper.GetString(3590);
				DefaultProductName = Hashing.CryptoHelper.GetString(3624);
				StringKey15 = Hashing.CryptoHelper.GetString(3686);
				StringKey16 = Hashing.CryptoHelper.GetString(3718);
				StringKey17 = Hashing.CryptoHelper.GetString(3744);
				StringKey18 = Hashing.CryptoHelper.GetString(3774);
				StringKey19 = Hashing.CryptoHelper.GetString(3798);
				StringKey20 = Hashing.CryptoHelper.GetString(3836);
				StringKey21 = Hashing.CryptoHelper.GetString(3868);
				StringKey22 = Hashing.CryptoHelper.GetString(3910);
				StringKey23 = Hashing.CryptoHelper.GetString(3946);
				StringKey24 = Hashing.CryptoHelper.GetString(3984);
				StringKey25 = Hashing.CryptoHelper.GetString(4018);
				StringKey26 = Hashing.CryptoHelper.GetString(4054);
				FailureCountKey = Hashing.CryptoHelper.GetString(4082);
				MaxDevicesKey = Hashing.CryptoHelper.GetString(4088);
				MaxSessionsKey = Hashing.CryptoHelper.GetString(4094);
				EditionLevelKey = Hashing.CryptoHelper.GetString(4100);
				SerialKey = Hashing.CryptoHelper.GetString(4106);
				CreatedDateKey = Hashing.CryptoHelper.GetString(4112);
				CheckedDateKey = Hashing.CryptoHelper.GetString(4118);
				CommentKey = Hashing.CryptoHelper.GetString(4124);
				BaseDateKey = Hashing.CryptoHelper.GetString(4130);
				IsTrialKey = Hashing.CryptoHelper.GetString(4136);
				LabelKey = Hashing.CryptoHelper.GetString(4142);
				CodeKey = Hashing.CryptoHelper.GetString(4148);
				StringKey39 = Hashing.CryptoHelper.GetString(4154);
				StringKey40 = Hashing.CryptoHelper.GetString(4162);
			}
		}

		internal partial class LicenseData
		{
			internal DateTime CreatedDate;

			internal DateTime CheckedDate;

			internal DateTime BaseDate;

			internal int FailureCount;

			internal int MaxDevices;

			internal int MaxSessions = 1;

			internal ulong Serial;

			internal int EditionLevel;

			internal string Comment = "";

			internal bool IsTrial = true;

			internal string Label = "";

			internal string Code = "";

			private string buffer = "";

			/// <summary>
			/// CreatedDate and CheckedDate are set to today's local date at midnight, and BaseDate
			/// to 1 January 1700. The other fields keep their initializers, such as MaxSessions 1
			/// and IsTrial true.
			/// </summary>
			public LicenseData()
			{
				Bootstrap.Startup.EnsureLoaded();
				CreatedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				CheckedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				BaseDate = new DateTime(1700, 1, 1);
			}
		}
	}
}
