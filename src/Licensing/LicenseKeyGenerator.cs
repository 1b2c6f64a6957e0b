/*
 * A .NET LicenseProvider: GetLicense guards against reentry and then runs CheckLicense either
 * inline or, in one case, on a BackgroundWorker. CheckLicense gathers LicenseData from several
 * stores and looks for a license file in the application base directory. It validates that file
 * through LicenseState, stamps the data with a hash of eight hardware strings, and saves it. It
 * then returns a RuntimeLicense or null. All state is static and shared by every instance, and
 * SyncLock serializes the worker path and EnsureInitialized.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Threading;
namespace Licensing
{
    [DesignTimeVisible(false)]
    internal partial class LicenseKeyGenerator : LicenseProvider
    {
        [DllImport("user32.dll")]
        internal static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
        [DllImport("kernel32", SetLastError = true)]
        static extern uint GetFileSize(uint hFile, IntPtr lpFileSizeHigh);
        [DllImport("kernel32", SetLastError = true)]
        static extern uint ReadFile(uint hFile, byte[] lpBuffer, uint nBytesToRead, ref uint nBytesReaded, IntPtr lpOverLapped);
        /// <summary>
        /// Two CreateFile overloads bind the same export. This one returns the handle as uint,
        /// matching the uint handles taken by ReadFile, WriteFile, GetFileSize and CloseHandle; the
        /// IntPtr overload below uses int flag parameters instead.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern uint CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("kernel32.dll")]
        static extern IntPtr CreateFile(string fileName, uint desiredAccess, Int32 shareMode, IntPtr securityAttributes, Int32 creationDisposition, Int32 flagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool WriteFile(uint hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, ref uint lpNumberOfBytesReaded, IntPtr lpOverLapped);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(uint hFile);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr GetCurrentProcess();
        /// <summary>
        /// The caller supplies a buffer and its length; the returned list of adapter records is
        /// walked through AdapterInfo.Next.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Ansi)]
        internal static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref long pBufOutLen);
        /// <summary>
        /// GetLicense takes the background-worker path only when GetValidationToken returns a value
        /// other than this constant.
        /// </summary>
        private const int ValidationToken = 1718264361;
        /// <summary>
        /// Locked around CheckLicense in OnLicenseDoWork and EnsureInitialized, and around the
        /// LicenseState release in OnLicenseWorkCompleted, so those steps never overlap.
        /// </summary>
        internal static object SyncLock;
        internal static object CacheLock;
        private static SortedList ModuleTable;
        private static SortedList TypeCache;
        private static bool IsLicensing;
        private static bool IsInitialized;
        internal static byte[] EmptyKey;
       
        [DllImport("kernel32", SetLastError = true)]
        public static extern uint GetModuleFileName([In] IntPtr hModule, [Out] System.Text.StringBuilder lpFilename, [In, MarshalAs(UnmanagedType.U4)] int nSize);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool TerminateProcess(IntPtr hProcess, int uExitCode);

        private uint stateWordA;
        private uint stateWordB;
        private uint stateWordC;
        private uint stateWordD;
        private uint stateWordE;
        /// <summary>
        /// Equals 1/2^31, so multiplying a signed 32-bit value by it gives a result in [-1, 1); the
        /// unsigned scale below is 1/2^32, mapping a uint into [0, 1).
        /// </summary>
        private const double SignedIntScale = 4.656612873077393E-10;
        private const double UnsignedIntScale = 2.3283064365386963E-10;
        private const uint SeedConstantA = 842502087;
        private const uint SeedConstantB = 3579807591;
        private const uint SeedConstantC = 273326509;
        /// <summary>
        /// These are the Win32 GENERIC_WRITE and GENERIC_READ access bits, 0x40000000 and
        /// 0x80000000, for the dwDesiredAccess argument of CreateFile.
        /// </summary>
        private const uint GenericWrite = 1073741824;
        private const uint GenericRead = 2147483648;
        private const uint StateOne = 1u;
        private const uint StateTwo = 2;
        private const uint ModeOne = 1;
        private const uint ModeTwo = 2;
        private const uint ModeThree = 3;
        private const uint ModeFour = 4;

        internal static byte[] LicenseKey;
        internal static byte[] InitVector;
        internal static string KeyPrefix;
        internal static string ProductVersion;

        private static System.Timers.Timer RefreshTimer;
        private static DateTime LastCheck;
        private static byte[] CachedLicenseData;
        private static bool HasCachedLicense;
        private static string LicenseFilePath;
        private static string LicenseKeyText;
        private static string LicenseOwner;
        private static string LicenseEmail;
        private static bool IsTrial;
        private static bool IsActivated;
        private static object ActivationLock;
        private static bool IsVerified;
        internal static bool HasLicense;
        internal static int ActiveLicenseId;
        private static string LicenseMessage;
        internal static string LastLicenseKey;
        internal static string ActiveLicenseKey;
        /// <summary>
        /// Each hardware string below is paired with an Is...Read flag; the static constructor
        /// starts every pair at "" and false. CheckLicense concatenates the Get... results in a
        /// fixed order, so reordering them changes every computed Code.
        /// </summary>
        private static string CpuId;
        private static bool IsCpuIdRead;
        private static string BaseboardId;
        private static bool IsBaseboardIdRead;
        private static string AdapterAddress;
        private static bool IsAdapterAddressRead;
        private static string MacAddress;
        private static bool IsMacAddressRead;
        private static string BiosId;
        private static bool IsBiosIdRead;
        private static string ChassisSerial;
        private static bool IsChassisSerialRead;
        private static string DiskSerialNumber;
        private static bool IsDiskSerialNumberRead;
        private static string DiskSerialFromMap;
        private static bool IsDiskSerialFromMapRead;
        private static string PnpDeviceId;
        private static bool IsPnpDeviceIdRead;

        /// <summary>
        /// Assigns every static field before first use, so no reference-typed field starts null
        /// except LicenseMessage, which stays null until CheckLicense fails.
        /// </summary>
        static LicenseKeyGenerator()
        {
            SyncLock = new object();
            CacheLock = new object();
            ModuleTable = new SortedList();
            TypeCache = new SortedList();
            IsLicensing = false;
            IsInitialized = false;
            EmptyKey = new byte[0];
            // placeholder key material
            LicenseKey = new byte[32];
            InitVector = new byte[16];
            KeyPrefix = "";
            ProductVersion = "";
            CachedLicenseData = new byte[0];
            HasCachedLicense = false;
            LicenseFilePath = string.Empty;
            LicenseKeyText = string.Empty;
            LicenseOwner = string.Empty;
            LicenseEmail = string.Empty;
            IsTrial = false;
            IsActivated = false;
            ActivationLock = new object();
            IsVerified = false;
            HasLicense = false;
            // Starts at -1 rather than 0.
            ActiveLicenseId = -1;
            LicenseMessage = null;
            LastLicenseKey = "";
            ActiveLicenseKey = "";
            CpuId = "";
            IsCpuIdRead = false;
            BaseboardId = "";
            IsBaseboardIdRead = false;
            AdapterAddress = "";
            IsAdapterAddressRead = false;
            MacAddress = "";
            IsMacAddressRead = false;
            BiosId = "";
            IsBiosIdRead = false;
            ChassisSerial = "";
            IsChassisSerialRead = false;
            DiskSerialNumber = "";
            IsDiskSerialNumberRead = false;
            DiskSerialFromMap = "";
            IsDiskSerialFromMapRead = false;
            PnpDeviceId = "";
            IsPnpDeviceIdRead = false;
        }

        private static int GetValidationToken()
        {
            return ValidationToken;
        }
        /// <summary>
        /// Unpacks the array in the exact order GetLicense packs it: context, type, instance,
        /// allowExceptions. Element 3 is unboxed with a cast, so a non-bool there throws instead of
        /// becoming false.
        /// </summary>
        private void OnLicenseDoWork(object sender, DoWorkEventArgs args)
        {
            object[] arguments = (object[])args.Argument;
            LicenseContext context = arguments[0] as LicenseContext;
            Type type = arguments[1] as Type;
            object instance = arguments[2] as object;
            bool allowExceptions = (bool)arguments[3];
            lock (SyncLock)
            {
                // The result is stored in args.Result.
                args.Result = CheckLicense(context, type, instance, allowExceptions, false, false, false, "", "", null, false, false, false);
            }
        }

        private void OnLicenseWorkCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            lock (SyncLock)
            {
                // Runs once the worker finishes and releases LicenseState under the same lock the
                // worker used.
                LicenseRuntime.LicenseState.Release();
            }
        }

        /// <summary>
        /// Marks LicenseState busy before any check; each path through this method then returns a
        /// license or the CheckLicense result.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            LicenseRuntime.LicenseState.IsBusy = true;
            
            LicenseKeyGenerator.RuntimeLicense license = default(LicenseKeyGenerator.RuntimeLicense);
           
            // A nested call made while a check is running gets a license with an empty key rather
            // than starting a second check. IsLicensing is reset only at the end of the
            // synchronous path.
            if (IsLicensing == true)
            {
                license = new LicenseKeyGenerator.RuntimeLicense(this, "");
                return license;
            }

            IsLicensing = true;

            bool runTimeLR = true;
            // A null context counts as runtime; only an explicit design-time context disables the
            // background path.
            if (context != null && context.UsageMode == LicenseUsageMode.Designtime)
            {
                runTimeLR = false;
            }

            // The background path applies only at runtime. It returns an empty-key license at
            // once, while CheckLicense runs on the worker.
            if (GetValidationToken() != ValidationToken)
            {
                if (runTimeLR)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(this.OnLicenseDoWork);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnLicenseWorkCompleted);

                    BackgroundWorker bW = worker as BackgroundWorker;
                    // The array order here must match the indexes read in OnLicenseDoWork.
                    bW.RunWorkerAsync(new object[] { context, type, instance, allowExceptions });
                    license = new LicenseKeyGenerator.RuntimeLicense(this, "");
                    return license;
                }
            }

            License result;
            // The synchronous path, taken in design mode or when the token matches. A null result
            // makes LicenseManager.Validate throw a LicenseException for the caller.
            result = CheckLicense(context, type, instance, allowExceptions, false, false, false, "", "", null, false, false, false);
            IsLicensing = false;
            LicenseRuntime.LicenseState.Release();
            return result;
        }
        /// <summary>
        /// Runs the check at most once per process. The flag is set before the lock is taken, and
        /// the boxed true passed as instance is an ordinary object argument.
        /// </summary>
        internal static void EnsureInitialized()
        {
            if (!(IsInitialized == true))
            {
                IsInitialized = true;
                lock (SyncLock)
                {
                    LicenseKeyGenerator generator = new LicenseKeyGenerator();
                    generator.CheckLicense(null, Type.GetTypeFromHandle(MetadataAccess.HandleResolver.GetTypeHandle(33554446)), true, true, false, false, false, "", "", null, false, false, false);
                    LicenseRuntime.LicenseState.Release();
                }
            }
        }
        /// <summary>
        /// Fills the GetString(182) format with the license directory and the file name
        /// CheckLicense probes: assembly name, then the GetString(208) text, then fileName.
        /// CheckLicense uses this message when the file is missing.
        /// </summary>
        internal static string FormatLicenseError(string fileName)
        {
            LicenseContext context = LicenseManager.CurrentContext;
            string directory = LicenseKeyGenerator.GetLicenseDirectory(context);
            return String.Format(Hashing.CryptoHelper.GetString(182), directory, typeof(LicenseKeyGenerator).Assembly.GetName().Name + Hashing.CryptoHelper.GetString(208) + fileName);
        }
        /// <summary>
        /// Takes the same arguments as FormatLicenseError but the GetString(214) format.
        /// CheckLicense uses it when the file exists but fails validation.
        /// </summary>
        internal static string FormatLicenseWarning(string fileName)
        {
            LicenseContext context = LicenseManager.CurrentContext;
            string directory = LicenseKeyGenerator.GetLicenseDirectory(context);
            return String.Format(Hashing.CryptoHelper.GetString(214), directory, typeof(LicenseKeyGenerator).Assembly.GetName().Name + Hashing.CryptoHelper.GetString(208) + fileName);
        }
        /// <summary>
        /// Uses the same format and file name as FormatLicenseError, but with the temp folder in
        /// place of the application base directory.
        /// </summary>
        internal static string FormatTempPathMessage(string fileName)
        {
            return String.Format(Hashing.CryptoHelper.GetString(182), Path.GetTempPath(), typeof(LicenseKeyGenerator).Assembly.GetName().Name + Hashing.CryptoHelper.GetString(208) + fileName);
        }
        /// <summary>
        /// Null or empty input returns an empty string without hashing.
        /// </summary>
        internal static string ComputeHexHash(string text)
        {
            if (text == null || text.Length == 0)
            {
                return string.Empty;
            }
            // Encoding.Default is the system code page on .NET Framework, so the same text can
            // hash differently on machines with other code pages.
            Byte[] data = Encoding.Default.GetBytes(text);
            Byte[] hash = Hashing.CryptoHelper.ComputeHash2(data);
            // BitConverter.ToString writes uppercase hex pairs joined by hyphens: the bytes {0xAB,
            // 0x01} become "AB-01". Every occurrence of the GetString(242) text is then removed.
            return BitConverter.ToString(hash).Replace(Hashing.CryptoHelper.GetString(242), "");
        }
        internal static string GetLicenseDirectory(LicenseContext context)
        {
            // The context argument is ignored; the result is always the AppDomain base directory.
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        /// <summary>
        /// Loads or receives LicenseData, validates the license file, records the date, hardware
        /// code and failure count, saves the data, and sets HasLicense. Only the first ten
        /// parameters are read.
        /// </summary>
        private License CheckLicense(LicenseContext context, Type type, object instance, bool allowExceptions, bool useActiveKey, bool reserved1, bool reserved2, string registryKey, string fileName, LicenseData data, bool reserved3, bool reserved4, bool reserved5)
        {
            // A non-empty registryKey overrides the name last stored in LastLicenseKey.
            string name = registryKey.Length > 0 ? registryKey : LastLicenseKey;
            if (data == null)
            {
                // The three loaders run in this order and each receives data by ref, so a later
                // loader sees what an earlier one produced. Data passed in by the caller skips all
                // loading.
                LoadFromRegistry(ref data, null, name);
                LoadFromAssemblyDirectory(ref data, type, name);
                LoadAll(ref data, null, useActiveKey);
                if (data == null)
                {
                    data = new LicenseData();
                }
            }
            // Every call shown passes an empty fileName, so the probed name is the assembly name
            // plus the GetString(208) text.
            string path = Path.Combine(GetLicenseDirectory(context), typeof(LicenseKeyGenerator).Assembly.GetName().Name + Hashing.CryptoHelper.GetString(208) + fileName);
            bool exists = File.Exists(path);
            bool valid = false;
            try
            {
                if (exists)
                {
                    byte[] bytes = ReadAllBytes(path);
                    // The static Validate is tried first, and VerifySignature runs only if it
                    // returns false.
                    valid = LicenseState.Validate(bytes) || new LicenseState().VerifySignature(bytes);
                }
            }
            catch
            {
            }
            data.CheckedDate = DateTime.Today;
            // The eight hardware strings are concatenated before hashing, so a change in any one
            // of them changes the Code.
            data.Code = ComputeHexHash(GetCpuId() + GetBaseboardId() + GetMacAddress() + GetBiosId() + GetChassisSerial() + GetDiskSerialNumber() + GetDiskSerialFromMap() + GetPnpDeviceId());
            if (!valid)
            {
                // Increments on every failed check, and the count is saved together with the other
                // fields.
                data.FailureCount++;
            }
            Save(ref data, type, useActiveKey, name);
            HasLicense = valid;
            if (valid)
            {
                // The hardware code becomes the license's LicenseKey.
                return new RuntimeLicense(this, data.Code);
            }
            LicenseMessage = exists ? FormatLicenseWarning(fileName) : FormatLicenseError(fileName);
            return null;
        }
        /// <summary>
        /// Loads a key from XML but exports only public parameters, so the record gets Modulus and
        /// Exponent, and P, Q, DP, DQ, InverseQ and D stay null. FromXmlString throws on malformed
        /// or mismatched XML.
        /// </summary>
        internal static LicenseRecord CreateRsaKey(string xml, int bits)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(bits))
            {
                rsa.FromXmlString(xml);
                RSAParameters parameters = rsa.ExportParameters(false);
                // The same bit size is stored so Verify can build its provider with it.
                LicenseRecord record = new LicenseRecord(bits);
                record.Modulus = new LicenseField(parameters.Modulus);
                record.Exponent = new LicenseField(parameters.Exponent);
                return record;
            }
        }

        internal class RuntimeLicense : License
        {
            private string key;

            internal RuntimeLicense(LicenseKeyGenerator provider, string key)
            {
                this.key = key;
            }
            public override string LicenseKey
            {
                get { return key; }
            }
            /// <summary>
            /// Holds no resources, so there is nothing to release.
            /// </summary>
            public override void Dispose()
            {
            }
        }

        internal class LicenseField
        {
            internal byte[] Value;

            /// <summary>
            /// Keeps the caller's array reference; RSAParameters byte arrays are big-endian.
            /// </summary>
            internal LicenseField(byte[] bigEndian)
            {
                Value = bigEndian;
            }
        }

        internal class LicenseRecord
        {
            internal LicenseField Modulus, Exponent, P, Q, DP, DQ, InverseQ, D;
            private int keySize;

            internal LicenseRecord(int keySize)
            {
                this.keySize = keySize;
            }
            /// <summary>
            /// Builds a public-only key from Modulus and Exponent and checks a PKCS#1 v1.5 SHA-1
            /// signature over data. It returns false on mismatch and throws a
            /// NullReferenceException if either field is null.
            /// </summary>
            internal bool Verify(byte[] data, byte[] signature)
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize))
                {
                    RSAParameters parameters = new RSAParameters();
                    parameters.Modulus = Modulus.Value;
                    parameters.Exponent = Exponent.Value;
                    rsa.ImportParameters(parameters);
                    return rsa.VerifyData(data, SHA1.Create(), signature);
                }
            }
        }

        /// <summary>
        /// Sequential ANSI layout matching the leading fields of the native IP_ADAPTER_INFO record.
        /// Field order and fixed sizes must stay as declared for marshalling to line up.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct AdapterInfo
        {
            /// <summary>
            /// Points to the next adapter record, so the list is walked until this is IntPtr.Zero.
            /// </summary>
            internal IntPtr Next;
            internal uint ComboIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            internal string AdapterName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            internal string Description;
            /// <summary>
            /// Tells how many of the 8 Address bytes hold the hardware address; an Ethernet MAC
            /// uses 6.
            /// </summary>
            internal uint AddressLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] Address;
        }

    }
}
