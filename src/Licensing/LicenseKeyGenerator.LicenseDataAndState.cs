/*
 * Converts license fields to and from an encrypted text form, and checks signed byte blobs.
 * LicenseData.SerializeEncrypted builds a delimited key/value string in the shared buffer field
 * through AppendKey and AppendValue. It then encrypts that string in CBC mode with the given key
 * and IV and returns Base64. TryLoadEncrypted reverses those steps and parses each value back with
 * the Parse helpers, so both calls need the same key and IV. LicenseState holds configuration
 * defaults set in its constructor and verifies length-prefixed RSA signatures.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using System.ComponentModel;

namespace Licensing
{
					partial class LicenseKeyGenerator: LicenseProvider
					{
						internal partial class LicenseData
						{
							/// <summary>
							/// Decodes Base64, decrypts with the caller's key and IV, reads the
							/// plaintext as UTF-16 and assigns each recognized field. Only the
							/// parsing sits inside the try, so bad Base64 or a failed decryption
							/// throws instead of returning false.
							/// </summary>
							internal  Boolean TryLoadEncrypted (String data,Byte[] key,Byte[] iv)
							{
								Byte[] cipherBytes=Convert.FromBase64String(data);
								SymmetricAlgorithm algorithm= Hashing.CryptoHelper.CreateSymmetricAlgorithm();
								algorithm.Mode=CipherMode.CBC;
								ICryptoTransform decryptor=algorithm.CreateDecryptor(key,iv);
								MemoryStream output=new MemoryStream();
								CryptoStream cryptoStream=new CryptoStream(output,decryptor,CryptoStreamMode.Write);
								cryptoStream.Write(cipherBytes,0,cipherBytes.Length);
								// FlushFinalBlock processes the last padded block; without it the
								// output would lack the final block's plaintext.
								cryptoStream.FlushFinalBlock();
								Byte[] plainBytes=output.ToArray();
								output.Close();
								cryptoStream.Close();
								// The parameter is reused to hold the plaintext, and
								// Encoding.Unicode matches the encoding SerializeEncrypted uses.
								data=Encoding.Unicode.GetString(plainBytes,0,plainBytes.Length);
								try 
								{ 
									String[] parts=data.Split('|');
									Int32 index;
									// Parts are read as key, value pairs, so the loop runs
									// Length/2 times: five parts give pairs 0 and 1, and the fifth
									// part is ignored. Keys that match no constant are skipped,
									// and a repeated key leaves the later value in place.
									for (index=0;index<parts.Length/2;index++)
									{
										if (parts[index*2]== LicenseKeyGenerator.Defaults.FailureCountKey) 
										{
											// A parse exception from any value jumps to the catch
											// and returns false, but fields assigned on earlier
											// iterations keep their new values.
											FailureCount= ParseInt(parts[index*2+1]);
										}
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.MaxDevicesKey) 
										{
											MaxDevices = ParseInt(parts[index*2+1]);
										} 
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.MaxSessionsKey) 
										{
											MaxSessions= ParseInt(parts[index*2+1]);
										}
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.EditionLevelKey) 
										{
											EditionLevel= ParseInt(parts[index*2+1]);
										}
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.SerialKey) 
										{
											Serial = ParseULong(parts[index*2+1]);
										} 
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.CreatedDateKey) 
										{
											CreatedDate= ParseDate(parts[index*2+1]);
										}
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.CheckedDateKey) 
										{
											CheckedDate = ParseDate(parts[index*2+1]);
										} 
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.BaseDateKey) 
										{
											BaseDate= ParseDate(parts[index*2+1]);
										}
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.IsTrialKey) 
										{
											IsTrial= ParseBool(parts[index*2+1]);
										}
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.CommentKey) 
										{
											Comment= parts[index*2+1];
										} 
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.LabelKey) 
										{
											Label = parts[index*2+1];
										}
										else if (parts[index*2]== LicenseKeyGenerator.Defaults.CodeKey) 
										{
											Code= parts[index*2+1];
										}
									} 
								}
								catch { return false; }

								// Also reached when no key matched, in which case every field is
								// left unchanged.
								return true;
							}

							internal  Boolean ParseBool (String value)
							{
								// Only an exact match with the string AppendValue writes for true
								// gives true; any other text gives false.
								if (value== Hashing.CryptoHelper.GetString(472)) return true;
								return false;
							}

							internal  Int32 ParseInt (String value)
							{
								// Convert.ToInt32 throws FormatException for non-numeric text and
								// OverflowException outside Int32 range; a null string yields 0.
								return Convert.ToInt32(value);
							}

							internal  UInt64 ParseULong (String value)
							{
								return Convert.ToUInt64(value);
							}

							/// <summary>
							/// Expects at least eight characters: four digits of year, then two of
							/// month, then two of day. Any characters after those are ignored.
							/// </summary>
							internal  DateTime ParseDate (String value)
							{
								String year=value.Substring(0,4);
								String month=value.Substring(4,2);
								String day=value.Substring(6,2);
								// Shorter input throws from Substring, and an impossible month or
								// day throws from the DateTime constructor. The result is at
								// midnight with Kind Unspecified.
								return new DateTime(Convert.ToInt32(year),Convert.ToInt32(month),Convert.ToInt32(day));
							}

							/// <summary>
							/// Writes twelve pairs in a fixed order, then encrypts the UTF-16 bytes
							/// and returns Base64. The order does not matter to TryLoadEncrypted,
							/// which matches by key.
							/// </summary>
							internal  String SerializeEncrypted (Byte[] key,Byte[] iv)
							{
								// Clearing first is required because AppendKey and AppendValue
								// only append; content left from an earlier call would otherwise
								// be encrypted too.
								buffer="";
								AppendKey(LicenseKeyGenerator.Defaults.FailureCountKey);
								AppendValue(FailureCount);
								AppendKey(LicenseKeyGenerator.Defaults.MaxDevicesKey);
								AppendValue(MaxDevices);
								AppendKey(LicenseKeyGenerator.Defaults.MaxSessionsKey);
								AppendValue(MaxSessions);
								AppendKey(LicenseKeyGenerator.Defaults.EditionLevelKey);
								AppendValue(EditionLevel);
								AppendKey(LicenseKeyGenerator.Defaults.SerialKey);
								AppendValue(Serial);
								AppendKey(LicenseKeyGenerator.Defaults.CreatedDateKey);
								AppendValue(CreatedDate);
								AppendKey(LicenseKeyGenerator.Defaults.CheckedDateKey);
								AppendValue(CheckedDate);
								AppendKey(LicenseKeyGenerator.Defaults.BaseDateKey);
								AppendValue(BaseDate);
								AppendKey(LicenseKeyGenerator.Defaults.IsTrialKey);
								AppendValue(IsTrial);
								AppendKey(LicenseKeyGenerator.Defaults.CommentKey);
								AppendValue(Comment);
								AppendKey(LicenseKeyGenerator.Defaults.LabelKey);
								AppendValue(Label);
								AppendKey(LicenseKeyGenerator.Defaults.CodeKey);
								AppendValue(Code);
                                Byte[] plainBytes= System.Text.Encoding.Unicode.GetBytes(buffer);
								SymmetricAlgorithm algorithm= Hashing.CryptoHelper.CreateSymmetricAlgorithm();
								algorithm.Mode=CipherMode.CBC;
								ICryptoTransform encryptor=algorithm.CreateEncryptor(key,iv);
								MemoryStream output=new MemoryStream();
								CryptoStream cryptoStream=new CryptoStream(output,encryptor,CryptoStreamMode.Write);
								cryptoStream.Write(plainBytes,0,plainBytes.Length);
								cryptoStream.FlushFinalBlock();
								Byte[] cipherBytes=output.ToArray();
								output.Close();
								cryptoStream.Close();
								// buffer is left holding the Base64 result rather than the
								// plaintext.
								buffer=Convert.ToBase64String(cipherBytes);

								return buffer;
							}

							internal  void AppendKey (String name)
							{
								// The separator goes before every key except the first, so the
								// output runs key, separator, value, separator, key, with nothing
								// leading or trailing. TryLoadEncrypted splits on '|', so loading
								// depends on this string matching that character.
								if (buffer.Length>0) {buffer +=Hashing.CryptoHelper.GetString(4168);}
								buffer +=name;
							}

							internal  void AppendValue (Object value)
							{
								// Every value is preceded by the separator, which places it
								// between a key and its value.
								buffer +=Hashing.CryptoHelper.GetString(4168);
								// Only Int32, DateTime, UInt64, String and Boolean are written. A
								// null value matches none of the is tests and reaches the throw,
								// so a null Comment, Label or Code makes SerializeEncrypted fail.
								// Dates are written as year, month and day through format strings,
								// and ParseDate reads them back with widths of four, two and two.
								if (value is Int32) {buffer += ((Int32)value).ToString();}
								else if (value is DateTime) {buffer = buffer + (((DateTime)value).Year).ToString(Hashing.CryptoHelper.GetString(4174)) + (((DateTime)value).Month).ToString(Hashing.CryptoHelper.GetString(4182)) + (((DateTime)value).Day).ToString(Hashing.CryptoHelper.GetString(4182));}
								else if (value is UInt64) {buffer += ((UInt64)value).ToString();}
								else if (value is String) {buffer += value.ToString();}
								else if (value is Boolean) 
								{
									// Booleans become one of two fixed strings, and the true one
									// is what ParseBool compares against.
									if (((Boolean)value)==true) {buffer +=Hashing.CryptoHelper.GetString(472);} 
									else {buffer +=Hashing.CryptoHelper.GetString(4190);}
								}
								else throw new Exception(Hashing.CryptoHelper.GetString(4196));
							}
						}

						internal partial class LicenseState
						{
							/// <summary>
							/// Fields the constructor does not assign keep their defaults of false,
							/// 0 or null, for example ShowReminder and TimeoutSeconds.
							/// </summary>
							internal  String ProductKey;
							internal  ArrayList AllowedHosts;
							internal  Boolean CheckOnStartup;
							internal  Boolean AllowOffline;
							internal  Boolean ShowReminder;
							internal  Boolean EnableLogging;
							internal  Boolean ValidateSignature;
							internal  String ServerUrl;
							internal  String FallbackUrl;
							internal  Boolean AutoRenew;
							internal  Boolean AllowTrialExtension;
							internal  Boolean UseCache;
							internal  Boolean NotifyByEmail;
							internal  Boolean ShowSplash;
							internal  Boolean StrictMode;
							internal  Boolean CheckClock;
							internal  Boolean AllowProxy;
							internal  Boolean CompressRequests;
							internal  String ProxyAddress;
							internal  Boolean UseSsl;
							internal  Boolean RetryOnFailure;
							internal  Boolean LogErrors;
							internal  String StatusText;
							internal  Boolean IsActivated;
							internal  Int32 RenewalWindowDays;
							internal  String DefaultProductName;
							internal  Int32 MaxRetries;
							internal  Int32 TimeoutSeconds;
							internal  Boolean AllowDevelopmentMode;
							internal  Boolean ShowDialog;

							internal  Int32 TrialDays;
							internal  Boolean AllowRoaming;
							internal  DateTime NextCheckDate;
							internal  Boolean RequireNetwork;
							internal  Int32 WarningThreshold;
							internal  Boolean ShowExpiryWarning;

							internal  Int32 RetryDelaySeconds;
							internal  Boolean AllowReset;
							internal  Int32 CacheMinutes;
							internal  Boolean EnableTelemetry;

							internal  Int32 MinimumLevel;
							internal  Boolean AllowOverride;

							internal  Boolean CheckHardware;
							internal  Boolean ValidateHost;
							internal  Boolean VerifyChecksum;
							internal  Boolean ShowTrayIcon;
							internal  Boolean ProtectMemory;
							internal  Boolean DetectDebugger;
							internal  Boolean DetectVirtualMachine;
							internal  Boolean EncryptStorage;
							internal  Boolean UseMachineKey;
							internal  Boolean UseUserKey;
							internal  Boolean AllowMultipleMachines;
							internal  Boolean LogToFile;
							internal  Boolean ShowDetails;
							internal  Boolean AutoActivate;
							internal  Boolean AllowOfflineActivation;
							internal  Boolean EnableCallbacks;

							internal  String ActivationUrl;
							internal  String DeactivationUrl;
							internal  String RenewalUrl;
							internal  String ValidationUrl;
							internal  String PurchaseUrl;
							internal  String SupportUrl;
							internal  String HelpUrl;
							internal  String FeedbackUrl;
							internal  String UpdateUrl;
							internal  String ReportUrl;
							internal  String StatusUrl;

							internal  Boolean IsEnabled;
							internal  Int32 LicenseLifetimeDays;
							internal  String LastError;

							internal  String PublicKeyXml;
							internal  Hashtable ValueTable;

							/// <summary>
							/// Static, so one value is shared by all LicenseState objects; the
							/// constructor does not assign it.
							/// </summary>
							internal static  LicenseRecord Instance;

							public LicenseState ()
							{
								// Runs before any field is set, so every GetString call below
								// comes after it.
								Bootstrap.Startup.EnsureLoaded();
								ProductKey="";
								AllowedHosts = new ArrayList();
								CheckOnStartup = true;
								AllowOffline = true;
								ServerUrl="";
								FallbackUrl="";
								UseCache = true;
								StrictMode = true;
								ProxyAddress="";
								UseSsl=true;
								StatusText=Hashing.CryptoHelper.GetString(4232);
								RenewalWindowDays = 28;
								DefaultProductName = LicenseKeyGenerator.Defaults.DefaultProductName;
								MaxRetries = 5;
								TrialDays = 31;
								// Computed from the local clock at construction, one day ahead.
								NextCheckDate = DateTime.Now.AddDays(1);
								WarningThreshold = 20;
								RetryDelaySeconds = 10;
								CacheMinutes = 60;
								MinimumLevel = 1;


								CheckHardware = true;
								ValidateHost = true;
								VerifyChecksum = true;
								ShowTrayIcon = true;
								ProtectMemory = true;
								DetectDebugger = true;
								DetectVirtualMachine = true;
								EncryptStorage = true;
								UseMachineKey = true;
								UseUserKey = true;
								AllowMultipleMachines = true;
								LogToFile = true;
								AutoActivate = true;
								AllowOfflineActivation = true;
								EnableCallbacks = true;

								// Endpoint strings come from CryptoHelper.GetString by numeric id.
								ActivationUrl=Hashing.CryptoHelper.GetString(4250);
								DeactivationUrl=Hashing.CryptoHelper.GetString(4562);
								RenewalUrl=Hashing.CryptoHelper.GetString(4784);
								ValidationUrl=Hashing.CryptoHelper.GetString(5212);
								PurchaseUrl=Hashing.CryptoHelper.GetString(5482);
								SupportUrl=Hashing.CryptoHelper.GetString(5656);
								HelpUrl=Hashing.CryptoHelper.GetString(5990);
								FeedbackUrl=Hashing.CryptoHelper.GetString(6044);
								UpdateUrl=Hashing.CryptoHelper.GetString(6206);
								ReportUrl=Hashing.CryptoHelper.GetString(6398);
								StatusUrl=Hashing.CryptoHelper.GetString(6584);

								IsEnabled=true;
								LicenseLifetimeDays=90;
								LastError="";

								PublicKeyXml=Hashing.CryptoHelper.GetString(6694);
								ValueTable = new Hashtable();
							}
							/// <summary>
							/// Expects a 4-byte little-endian Int32 length, then that many
							/// signature bytes, then content to the end. With 300 bytes and a
							/// prefix of 256, the signature is 256 bytes and the content is 300 - 4
							/// - 256 = 40 bytes.
							/// </summary>
							internal  Boolean VerifySignature (Byte[] data)
							{
								try
								{
									MemoryStream stream=new MemoryStream(data);
									BinaryReader reader=new BinaryReader(stream);
									stream.Position=0;
									Byte[] signature=reader.ReadBytes(reader.ReadInt32());
									// Using signature.Length rather than the prefix keeps the
									// arithmetic consistent when ReadBytes returns fewer bytes
									// than requested at the end of the stream.
									Byte[] content=reader.ReadBytes((Int32)(stream.Length-4-signature.Length));
									reader.Close();
									// The RSA key is built from a CryptoHelper string with a size
									// of 2048; PublicKeyXml is not consulted here.
									if (true==LicenseKeyGenerator.VerifySignature(LicenseKeyGenerator.CreateRsaKey(Hashing.CryptoHelper.GetString(502),2048),content,signature)) {return true;} 
								}
								catch 
								{
									// A null array, fewer than four bytes, a negative length
									// prefix or any failure inside the verifier ends here as
									// false.
									return false;
								}

								return false;
							}
							/// <summary>
							/// Reads a one-byte length, then that many bytes, and moves offset past
							/// both. With offset 3 and buffer[3] equal to 5, bytes 4 through 8 are
							/// copied and offset becomes 9. Lengths range from 0 to 255, and too
							/// few remaining bytes makes Array.Copy throw.
							/// </summary>
							private static Byte[] ReadLengthPrefixed (ref Int32 offset,Byte[] buffer)
							{
								Byte[] result=new Byte[(Int32)(buffer[offset])];
								Array.Copy(buffer,offset+1,result,0,result.Length);
								offset=offset+1+result.Length;

								return result;
							}
						}
					}
}
