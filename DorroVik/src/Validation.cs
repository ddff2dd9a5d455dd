/*
 * Implements machine-bound licensing. It builds a machine identifier from the volume serial of the
 * executable's drive, or from a network adapter address, and creates an RSA-encrypted request
 * token that carries that identifier, the serial number and a newly generated key. It later checks
 * activation or demo codes, decrypted with that key, against the same identifier and serial.
 * Licence state lives under HKEY_LOCAL_MACHINE subkeys NS, CC, VK, Q2 or a plugin hash, always
 * through a value named VALUE; a compatibility path reads the same items from application settings
 * and moves them into the registry. Demo periods are kept as three dates masked with three keys
 * split between settings and two files, and each successful check rewrites them. GenerateCIDCode
 * must run before ValidateActivationCode or ValidateDemonstrationCode, and RegisterDemoLIC relies
 * on DemoMinutes set by ValidateDemonstrationCode.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;

using VELLENO.Crypto;
using IMS.Crypto;

using Microsoft.Win32;

using DorroVik.Controls;
using DorroVik.Core.Plugins;
using DorroVik.LicenseSvc;
using DorroVik.StatusServices;

#endregion Namespaces

namespace DorroVik
{
    /// <summary>
    /// Instances carry only DemoMinutes and ErrorMessage; all other state lives in the registry,
    /// application settings and the two demo files.
    /// </summary>
    internal class Validation
    {
        /// <summary>
        /// Set by ValidateDemonstrationCode from the days field of a demo code and read by
        /// RegisterDemoLIC to compute the demo end, so it stays 0 until a demo code has been
        /// validated on this instance.
        /// </summary>
        internal int DemoMinutes { get; set; }
        /// <summary>
        /// Filled only by CheckDemoInformation and CheckAndUpdateDates, with a localized expiry
        /// text when they return false.
        /// </summary>
        internal string ErrorMessage { get; set; }
        /// <summary>
        /// File names, under the Documents folder and ProjectUtils.FolderDefault, where
        /// CreateDemoKeys writes the third (INI_PATH) and second (INIT_PATH) demo masks.
        /// </summary>
        private static string INI_PATH = "pmanager.ini";
        private static string INIT_PATH = "init.ini";
        /// <summary>
        /// Width of each dash-separated group in a request token built by FormatToken.
        /// </summary>
        private const int TOKEN_PART_LENGTH = 11;
        /// <summary>
        /// ValidateSerialNumber accepts only strings of exactly this length.
        /// </summary>
        private const int SERIAL_NUMBER_LENGTH = 9;
        /// <summary>
        /// Required length of an activation or demo code once its dashes are removed and it is
        /// trimmed.
        /// </summary>
        private const int VALIDATION_KEY_LENGTH = 77;
        private const int DEMO_KEY_LENGTH = 77;
        /// <summary>
        /// Length passed to KeyGeneration.GenerateNewKey and to XMLCrypto for the key stored in Q2.
        /// </summary>
        internal const int P2_KEY_LENGTH = 48;
        private const string REGNAME = "ROUTE";
        /// <summary>
        /// Name of the only registry value this class reads or writes inside each subkey.
        /// </summary>
        private const string VALUE = "VALUE";
        private const string REG_DIRECTORY = "OBS";
        internal const string EmailLicencaPowerMANAGER = "suporte@licencas.example";

        internal Validation()
        {
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal string GenerateCIDCode(int psn)
        {
            // The new key is written to Q2 before the token is built, because the validators later
            // decrypt codes with the key read back from Q2; calling this method again replaces it.
            byte[] k = KeyGeneration.GenerateNewKey(P2_KEY_LENGTH, false);

            StoreKeyParameter(k);

            // The serial is embedded as eight uppercase hex digits, e.g. 123456789 becomes
            // "075BCD15", while NS below keeps the decimal "123456789" that the validators compare
            // against.
            string eKey = CreateToken(Validation.GetMacAddress(), psn.ToString("X8"), k);

            // CC keeps the dashed token itself; GenerateUnregisterCode later uses its first group
            // and its bytes as an XMLCrypto key.
            WriteToRegistryKey(RegistryKeyType.CC, eKey);
            WriteToRegistryKey(RegistryKeyType.NS, psn.ToString());

            return eKey;
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal void RegisterLIC(string lic)
        {
            // Stores the code as given, without checking it here.
            WriteToRegistryKey(RegistryKeyType.VK, lic);
            Properties.Settings.Default.Save();
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal void RegisterDemoLIC(string lic, int numSerie)
        {
            WriteToRegistryKey(RegistryKeyType.NS, numSerie.ToString());
            Properties.Settings.Default.DK = lic;
            // Start and last use are both now and the end is now plus DemoMinutes, so DemoMinutes
            // must already hold the period from ValidateDemonstrationCode; with 0 the end equals
            // the start and the next check reports expiry.
            CreateDemoKeys(DateTime.Now, DateTime.Now, DateTime.Now.AddMinutes(DemoMinutes));
            // Empties the stored request token and activation code, leaving the demo data as the
            // only licence state.
            WriteToRegistryKey(RegistryKeyType.CC, string.Empty);
            WriteToRegistryKey(RegistryKeyType.VK, string.Empty);
            Properties.Settings.Default.Save();
        }

        internal static bool CheckPSNValidity(string cid)
        {
            // Asks the remote license service about the CID; binding, network or service failures
            // propagate as exceptions rather than returning false.
            LicenseSvc.LicenseSvcClient license = new LicenseSvc.LicenseSvcClient(Services.CreateWsHttpBinding(65536), Services.CreateEndpointAddress(Services.LicenseSvcAddress, true, "svc"));
            Services.SetCredentialsValidation<ILicenseSvc>(license);
            return license.CheckCIDValidity(cid);
        }

        /// <summary>
        /// Builds a subkey path under HKEY_LOCAL_MACHINE: CC on a pro theme in debug mode with
        /// Is64BitsCPU true gives "SOFTWARE\Wow6432Node\CCPROdbg", and NS with none of these gives
        /// "SOFTWARE\NS", so pro and debug builds keep separate state.
        /// </summary>
        private static string AcquireRegistryAddress(RegistryKeyType Type, bool Is64BitsCPU = false, string keyName = null)
        {
            string envAddress = Services.ServicesDebug ? "dbg" : string.Empty;
            string Is64Bits = Is64BitsCPU ? "\\Wow6432Node" : string.Empty;
            string ProModifier = Themes.ThemeLoader.IsProTheme ? "PRO" : string.Empty;
            var regKey = "";

            switch (Type)
            {
                case RegistryKeyType.NS:
                    regKey = "NS";
                    break;

                case RegistryKeyType.CC:
                    regKey = "CC";
                    break;

                case RegistryKeyType.VK:
                    regKey = "VK";
                    break;

                case RegistryKeyType.Q2:
                    regKey = "Q2";
                    break;
                // KeyName lets callers use any subkey name, such as the MD5 hash of a plugin name,
                // and throws if no name was passed.
                case RegistryKeyType.KeyName:
                    {
                        if (keyName != null)
                        {
                            regKey = keyName;
                        }
                        else
                        {
                            throw new Exception("Invalid registry type.");
                        }

                        break;
                    }
                default:
                    throw new Exception("Invalid registry type.");
            }
            return string.Format(@"SOFTWARE{0}\{1}{2}{3}", Is64Bits, regKey, ProModifier, envAddress);       // dá acesso à pasta Computer\HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\XXXX
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static void WriteToRegistryKey(RegistryKeyType RegType, string Value, string keyName = null)
        {
            // Writes always target the plain SOFTWARE path, never Wow6432Node; CreateSubKey
            // creates missing keys, and without rights to HKEY_LOCAL_MACHINE it throws
            // UnauthorizedAccessException, which IsUserAdmin relies on.
            RegistryKey localMachine = Registry.LocalMachine;

            // utilizando o key base, cria a subkey com o endereço definido
            RegistryKey rkTrial = localMachine.CreateSubKey(Validation.AcquireRegistryAddress(RegType, false, keyName));
            rkTrial.SetValue(Validation.VALUE, Value);
            rkTrial.Close();
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static string RetrieveFromRegistryKey(RegistryKeyType RegType, string keyName = null)
        {
            RegistryKey localMachine = Registry.LocalMachine;
            // Tries the plain path first, then the Wow6432Node path; returns an empty string when
            // neither subkey exists, and null when a subkey exists without a VALUE entry.
            RegistryKey rkTrial = localMachine.OpenSubKey(Validation.AcquireRegistryAddress(RegType, false, keyName));

            if (rkTrial is null)
            {
                rkTrial = localMachine.OpenSubKey(Validation.AcquireRegistryAddress(RegType, true, keyName));

                if (rkTrial is null)
                {
                    return string.Empty;
                }
            }

            // The cast throws InvalidCastException if VALUE holds a non-string type.
            string eKey = (string)(rkTrial.GetValue(Validation.VALUE));
            return eKey;
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static string GetMacAddress()
        {
            // Prefers the volume serial of the drive holding the executable; an empty result or
            // any exception falls back to a network adapter address, so the identifier changes if
            // the program runs from another drive.
            string physUserkAddress = string.Empty;
            try
            {
                // recupera os números de série dos HDs
                physUserkAddress = GetHDAddress();
                return string.IsNullOrEmpty(physUserkAddress) ? Validation.GetNetworkAddress() : physUserkAddress;
            }
            catch
            {
                // recupera o número MAC adress
                return Validation.GetNetworkAddress();
            }
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        private static string GetNetworkAddress()
        {
            string physUserkAddress = string.Empty;
            // Keeps interfaces that report a hardware address, then prefers Ethernet ones; the
            // first in GetAllNetworkInterfaces order wins, and PhysicalAddress.ToString gives hex
            // digits without separators, e.g. "001A2B3C4D5E".
            IEnumerable<NetworkInterface> query1 = from x in NetworkInterface.GetAllNetworkInterfaces()
                                                   where x.GetPhysicalAddress() != PhysicalAddress.None
                                                   select x;

            IEnumerable<NetworkInterface> query2 = from x in query1
                                                   where x.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                                                   select x;

            if (query2.Count() is 0)
            {
                physUserkAddress = query1.Select(x => x.GetPhysicalAddress()).FirstOrDefault().ToString();
            }
            else
            {
                physUserkAddress = query2.Select(x => x.GetPhysicalAddress()).FirstOrDefault().ToString();
            }

            return physUserkAddress;
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        private static string GetHDAddress()
        {
            // Takes the drive letter from the executing assembly's path, e.g. "C" for a program
            // under C:\, and queries the Win32_LogicalDisk WMI object for that drive.
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + Assembly.GetExecutingAssembly().Location.Substring(0, 1) + ":\"");
            disk.Get();
            // Keeps the first 8 characters of the volume serial and appends a fixed suffix; a
            // shorter serial throws, which GetMacAddress catches.
            return disk["VolumeSerialNumber"].ToString().Substring(0, 8) + "513A";
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal void StoreKeyParameter(byte[] k)
        {
            // Each byte becomes two uppercase hex digits, e.g. 0xA7 gives "A7"; the hex text is
            // then Base32-encoded, and RetrieveKeyParameter undoes both steps through EvKey.
            string hexKey = string.Join<string>("", k.Select(x => string.Format("{0}{1}", ((x & 240) >> 4).ToString("X1"), (x & 15).ToString("X1"))));

            WriteToRegistryKey(RegistryKeyType.Q2, Base32.ToBase32String(Encoding.Default.GetBytes(hexKey)));
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal byte[] RetrieveKeyParameter()
        {
            // Reverses StoreKeyParameter: Base32 decode, text decode, then EvKey turns each pair
            // of hex digits back into one byte.
            return EvKey(Encoding.Default.GetString(Base32.FromBase32String(Validation.RetrieveFromRegistryKey(RegistryKeyType.Q2))));
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal byte[] RetrieveCompatibleKeyParameter()
        {
            // Same decoding as RetrieveKeyParameter, but from the Q2 application setting used by
            // the compatibility path.
            return EvKey(Encoding.Default.GetString(Base32.FromBase32String(DorroVik.Properties.Settings.Default.Q2)));
        }

        internal static bool IsApplicationValidated(string VK, bool IsCompatibilityModeOn = false)
        {
            // A fresh instance is used, so DemoMinutes and ErrorMessage on other instances are
            // untouched.
            Validation v = new Validation();
            if (IsCompatibilityModeOn)
            {
                return v.ValidateCompatibilityActivationCode(VK);
            }
            return v.ValidateActivationCode(VK);
        }

        internal static bool AskForValidationKey()
        {
                return false;
        }

        internal bool ValidateSerialNumber(string p)
        {
            // "123456789" passes, "12345678" fails on length and "12345678A" fails parsing;
            // 999999999 still fits in an int.
            if (p.Length != SERIAL_NUMBER_LENGTH)
            {
                return false;
            }

            return int.TryParse(p, out _);
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        private byte[] RetrieveN()
        {
            // módulo RSA (placeholder)
            return new byte[] { 0x00, 0x00, 0x00, 0x00 };
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        private byte[] RetrieveE()
        {
            return new byte[3] { 1, 0, 1 };
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal string CreateToken(string mac, string ns, byte[] k)
        {
            // No private key is imported, so this provider can only encrypt.
            RSAParameters parms = new RSAParameters
            {
                Modulus = RetrieveN(),
                Exponent = RetrieveE()
            };

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parms);

            // formata as palavras de 4 bits em uma string hexadecimal de 2 caracteres, justificando em zeros a esquerda
            string strK = string.Join<string>("", k.Select(x => string.Format("{0}{1}", ((x & 240) >> 4).ToString("X1"), (x & 15).ToString("X1"))));
            // Concatenates machine identifier, hex serial and hex key with no separators between
            // them.
            string conc = string.Format("{0}{1}{2}", mac, ns, strK);

            // cifra concatenção, ou seja: o Token
            return FormatToken(rsa.Encrypt(Encoding.Default.GetBytes(conc), false));
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        private string FormatToken(byte[] p)
        {
            // The Base32 ciphertext is cut into TOKEN_PART_LENGTH groups joined by dashes, e.g.
            // "ABCDEFGHIJKLMNOPQRSTUV" becomes "ABCDEFGHIJK-LMNOPQRSTUV".
            string enc = Base32.ToBase32String(p);
            string[] strs = new string[enc.Length / TOKEN_PART_LENGTH];

            for (int i = 0; i < enc.Length; i += TOKEN_PART_LENGTH)
            {
                strs[i / TOKEN_PART_LENGTH] = enc.Substring(i, TOKEN_PART_LENGTH);
            }

            return string.Join("-", strs);
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal bool ValidateDemonstrationCode(string p)
        {
            // Dashes are removed before the length check, so "AAAA-BBBB" and "AAAABBBB" count the
            // same; a null argument throws here, outside the try.
            string key = string.Join("", p.Split('-')).Trim();
            if (key.Length != DEMO_KEY_LENGTH)
            {
                return false;
            }

            try
            {
                // Decrypts with the key from Q2, so only codes encrypted with the key
                // GenerateCIDCode stored on this machine decode.
                XMLCrypto xmlCrypto = new XMLCrypto(RetrieveKeyParameter(), P2_KEY_LENGTH);
                string msg = xmlCrypto.DecData(key);

                // recupera campos máscara da mensagem
                // 0-4   -> salt
                // 5-8   -> Tempo de duração da demonstração em dias (hexadecimal)
                // 9-23  -> Número de série
                // 24-43 -> Endereço MAC adress
                string salt = msg.Substring(0, 5);
                string demoTime = StringEncryption.RemoveSalt(msg.Substring(5, 4), salt);
                string psn = StringEncryption.RemoveSalt(msg.Substring(9, 15), salt);
                string macCod = StringEncryption.RemoveSalt(msg.Substring(24, 20), salt);

                // Both the machine identifier and the serial in NS must match; a code for another
                // machine or serial returns false without an error status.
                if (macCod == GetMacAddress() && psn == Validation.RetrieveFromRegistryKey(RegistryKeyType.NS))
                {
                    // The days field is hex: "001E" is 30 days, giving 30 × 24 × 60 = 43200
                    // minutes.
                    DemoMinutes = Convert.ToInt32(demoTime, 16) * 24 * 60;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only cryptographic failures publish an error status; others, such as a decrypted
                // message too short for the Substring calls, just return false.
                if (ex is CryptographicException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_CryptographicError",
                        Description = "ERROR_CryptographicError",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation, ErrorCodes.Operations.Cryptograph, ErrorCodes.Error.CryptographicError, ErrorStatus.ErrorSeverity.Expected)
                    };
                }

                return false;
            }
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal void CreateDemoKeys(DateTime dtBegin, DateTime dtLast, DateTime dtMax)
        {
            // CheckAndUpdateDates reads the dates back as 7-byte slices at offsets 0, 7 and 14, so
            // this layout depends on ToByteArray giving 7 bytes per date.
            byte[] dts = dtBegin.ToByteArray().Concat(dtLast.ToByteArray()).Concat(dtMax.ToByteArray()).ToArray();
            // One generated block is cut into three masks, each as long as the date bytes; the
            // requested size is dts.Length × 8 × 3, e.g. 504 for 21 bytes.
            byte[] XORData = KeyGeneration.GenerateNewKey(dts.Length * 8 * 3, true);

            byte[] K1 = Utils.SubArray(XORData, 0, dts.Length);
            byte[] K2 = Utils.SubArray(XORData, dts.Length, dts.Length);
            byte[] K3 = Utils.SubArray(XORData, 2 * dts.Length, dts.Length);

            // The masked dates need all three masks to be read back, and these are kept apart: K1
            // and the result in settings, K2 and K3 in two files.
            byte[] T = VTools.XORByte(dts, K1, K2, K3);

            Properties.Settings.Default.R = Base32.ToBase32String(K1);
            CreateINIFile(K2, INIT_PATH);
            CreateINIFile(K3, INI_PATH);
            Properties.Settings.Default.U = Base32.ToBase32String(T);

            // DS is whole days left, rounded half away from zero: 2.5 days between last use and
            // end gives 3.
            Properties.Settings.Default.DS = (int)Math.Round(dtMax.Subtract(dtLast).TotalDays, MidpointRounding.AwayFromZero);
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        private byte[] RetrieveDataFromImage(int sizeInBytes, string iniPath)
        {
            // Reads only the first line and uppercases it, undoing the lowercasing in
            // CreateINIFile; a missing file throws, which CheckDemoInformation reports as an
            // expired demo.
            StreamReader stream = new StreamReader($"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\\{ProjectUtils.FolderDefault}\\{iniPath}");

            byte[] result = Base32.FromBase32String(stream.ReadLine().ToUpper());

            stream.Close();

            return result;
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        private void CreateINIFile(byte[] T, string iniPath)
        {
            // Overwrites any earlier file of that name; if the folder under Documents does not
            // exist the StreamWriter throws.
            StreamWriter stream = new StreamWriter($"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\\{ProjectUtils.FolderDefault}\\{iniPath}");
            stream.Write(Base32.ToBase32String(T).ToLower());
            stream.Close();
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal bool ValidateCompatibilityActivationCode(string p)
        {
            // Same length rule as ValidateActivationCode, but the key and serial come from
            // application settings instead of the registry.
            string key = string.Join("", p.Split('-')).Trim();

            if (key.Length != VALIDATION_KEY_LENGTH)
            {
                return false;
            }

            try
            {
                XMLCrypto xmlCrypto = new XMLCrypto(RetrieveCompatibleKeyParameter(), P2_KEY_LENGTH);

                string msg = xmlCrypto.DecData(key);

                // recupera campos máscara da mensagem
                string salt = msg.Substring(0, 5);
                // Characters 0–4 are the salt, 5–19 the salted serial and 20–39 the salted machine
                // identifier.
                string psnCod = StringEncryption.RemoveSalt(msg.Substring(5, 15), salt);
                string macCod = StringEncryption.RemoveSalt(msg.Substring(20, 20), salt);

                if (macCod == GetMacAddress() && psnCod == DorroVik.Properties.Settings.Default.NS)
                {
                    // Settings values are copied into the registry before being cleared, so if a
                    // write throws the catch returns false and the settings keep them; the cleared
                    // settings are not saved here.
                    Validation.WriteToRegistryKey(RegistryKeyType.NS, DorroVik.Properties.Settings.Default.NS);
                    Validation.WriteToRegistryKey(RegistryKeyType.CC, DorroVik.Properties.Settings.Default.CC);
                    Validation.WriteToRegistryKey(RegistryKeyType.VK, DorroVik.Properties.Settings.Default.VK);
                    Validation.WriteToRegistryKey(RegistryKeyType.Q2, DorroVik.Properties.Settings.Default.Q2);

                    DorroVik.Properties.Settings.Default.NS = string.Empty;
                    DorroVik.Properties.Settings.Default.CC = string.Empty;
                    DorroVik.Properties.Settings.Default.VK = string.Empty;
                    DorroVik.Properties.Settings.Default.Q2 = string.Empty;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (ex is CryptographicException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_CryptographicError",
                        Description = "ERROR_CryptographicError",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation, ErrorCodes.Operations.Cryptograph, ErrorCodes.Error.CryptographicError, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                return false;
            }
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static void ReleasePluginLicense(Lazy<IPlugin, IDictionary<string, object>> plugin)
        {
            // Disables and closes the plugin, clears its panel only when UsesMainGrid is true,
            // hides its contextual tab group and empties its registry value; the bool cast throws
            // if UsesMainGrid is missing.
            plugin.Value.IsEnabled = false;
            plugin.Value.Button.IsEnabled = false;
            plugin.Value.ClosePlugin();

            if ((bool)plugin.Metadata["UsesMainGrid"] && plugin.Value.Panel != null)
            {
                plugin.Value.Panel.Children.RemoveRange(0, plugin.Value.Panel.Children.Count);
            }

            plugin.Value.PluginContextualTabGroup.Visibility = Visibility.Collapsed;
            // The subkey name is the MD5 hex of the plugin's Name metadata, the same name
            // GeneratePluginUnregisterCode reads.
            WriteToRegistryKey(RegistryKeyType.KeyName, string.Empty, GetMd5Hash(plugin.Metadata["Name"] as string));
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal bool ValidateActivationCode(string p)
        {
            string key = string.Join("", p.Split('-')).Trim();

            if (key.Length != VALIDATION_KEY_LENGTH)
            {
                return false;
            }

            try
            {
                // Uses the Q2 key and NS serial from the registry; IsApplicationValidated calls
                // this outside compatibility mode.
                XMLCrypto xmlCrypto = new XMLCrypto(RetrieveKeyParameter(), P2_KEY_LENGTH);

                string msg = xmlCrypto.DecData(key);

                // recupera campos máscara da mensagem
                string salt = msg.Substring(0, 5);
                // Same field layout as the compatibility check: 5 characters of salt, then 15 of
                // serial, then 20 of machine identifier.
                string psnCod = StringEncryption.RemoveSalt(msg.Substring(5, 15), salt);
                string macCod = StringEncryption.RemoveSalt(msg.Substring(20, 20), salt);

                return macCod == GetMacAddress() && psnCod == Validation.RetrieveFromRegistryKey(RegistryKeyType.NS);
            }
            catch (Exception ex)
            {
                if (ex is CryptographicException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_CryptographicError",
                        Description = "ERROR_CryptographicError",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation, ErrorCodes.Operations.Cryptograph, ErrorCodes.Error.CryptographicError, ErrorStatus.ErrorSeverity.Expected)
                    };
                }

                return false;
            }
        }

        private byte[] EvKey(string p)
        {
            // "A7FF" gives {167, 255}; an odd trailing character is ignored and a non-hex pair
            // throws FormatException.
            byte[] bytes = new byte[p.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)Convert.ToInt32(p.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        internal static object MontarCorpoMensagem(string ns, string vk)
        {
            // Fills placeholders {0} and {1} of the localized e-mail template with serial and
            // code; the string is returned typed as object.
            return string.Format(Utils.StringLocalizavel("LICENCA_CorpoMensagemEmail"), ns, vk);
        }

        internal static object MontarCorpoMensagemDemonstracao(string ns, string vk)
        {
            return string.Format(Utils.StringLocalizavel("LICENCA_CorpoEmailDemonstracao"), ns, vk);
        }

        internal static Grid CriarGridBotaoOK()
        {
            // Column 0 is a fixed 20-pixel slot where the 16×16 icon stays by default; column 1
            // takes the rest for the localized text.
            Grid g = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition()
                }
            };

            // adicionando informação gráfica
            Image imgOk = new Image()
            {
                Source = SmartStatusBar.IMG_Success,
                Width = 16.0,
                Height = 16.0
            };
            g.Children.Add(imgOk);

            // adicionando informação textual
            TextBlock tbOk = new TextBlock()
            {
                Text = Utils.StringLocalizavel("LICENCA_OK"),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(tbOk, 1);
            g.Children.Add(tbOk);
            return g;
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal string SuccessMessage(int minutes)
        {
            // Converts minutes to whole days, truncating: 43200 minutes gives 30, 2000 gives 1.
            TimeSpan tm = new TimeSpan(0, minutes, 0);
            return string.Format(Utils.StringLocalizavel("LICENCA_VersaoDemonstracaoValidada"), (int)tm.TotalDays, Utils.StringLocalizavel("EXCECAO_Aviso"));
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal bool CheckDemoInformation()
        {
            try
            {
                // Any failure loading or decoding the masks, or inside CheckAndUpdateDates, is
                // reported as an expired demo.
                byte[] K1 = Base32.FromBase32String(Properties.Settings.Default.R);
                byte[] K2 = RetrieveDataFromImage(K1.Length, INIT_PATH);
                byte[] K3 = RetrieveDataFromImage(K1.Length, INI_PATH);

                // Applies XORByte with the same three masks to U, mirroring CreateDemoKeys, to
                // recover the date bytes.
                byte[] M = VTools.XORByte(Base32.FromBase32String(Properties.Settings.Default.U), K1, K2, K3);

                return CheckAndUpdateDates(M);
            }
            catch
            {
                ErrorMessage = Utils.StringLocalizavel("LICENCA_DemoExpirou");
                return false;
            }
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal bool CheckAndUpdateDates(byte[] M)
        {
            DateTime dtBegin = VTools.ToDateTime(Utils.SubArray(M, 0, 7));
            DateTime dtLast = VTools.ToDateTime(Utils.SubArray(M, 7, 7));
            DateTime dtMax = VTools.ToDateTime(Utils.SubArray(M, 14, 7));
            DateTime now = DateTime.Now;

            // Rejects impossible orderings: now before the start or before the last recorded use,
            // as with a clock set back, last use before start, or end before last use.
            if (now < dtBegin || dtLast < dtBegin || now < dtLast || dtMax < dtLast)
            {
                ErrorMessage = Utils.StringLocalizavel("LICENCA_DemoExpirou");
                return false;
            }

            if (dtMax < now)
            {
                // Past the end date, the message includes that date.
                ErrorMessage = string.Format(Utils.StringLocalizavel("LICENCA_DemoExpirouEm"), dtMax.ToString());
                return false;
            }

            // On success DS is refreshed and saved, then the dates are masked again with new keys
            // and last use set to now, so the next check measures from this run.
            Properties.Settings.Default.DS = (int)Math.Round(dtMax.Subtract(dtLast).TotalDays, MidpointRounding.AwayFromZero);
            Properties.Settings.Default.Save();
            CreateDemoKeys(dtBegin, DateTime.Now, dtMax);

            return true;
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static string GetMd5Hash(string input)
        {
            // 16 hash bytes become 32 lowercase hex characters, e.g. 0x0F gives "0f"; the input is
            // read as UTF-8 and a null input throws.
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static bool ValidatePlugin(Lazy<IPlugin, IDictionary<string, object>> plugin)
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static string GenerateUnregisterCode()
        {
            // The result is the token's first dash group followed by the VK value encrypted with
            // the token's bytes as key.
            string strCC = Validation.RetrieveFromRegistryKey(RegistryKeyType.CC);
            string strNS = Validation.RetrieveFromRegistryKey(RegistryKeyType.VK);

            XMLCrypto xmlCrypto = new XMLCrypto(Encoding.Default.GetBytes(strCC));

            return strCC.Split('-')[0] + xmlCrypto.EncData(strNS);
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static string GeneratePluginUnregisterCode(Lazy<IPlugin, IDictionary<string, object>> plugin)
        {
            string strCC = Validation.RetrieveFromRegistryKey(RegistryKeyType.CC);
            string pluginMd5Hash = GetMd5Hash(plugin.Metadata["Name"] as string);
            // Encrypts the plugin's stored registry value and its ID joined by ';', prefixed by
            // the first token group.
            string strPluginID = Validation.RetrieveFromRegistryKey(RegistryKeyType.KeyName, pluginMd5Hash);

            XMLCrypto xmlCrypto = new XMLCrypto(Encoding.Default.GetBytes(strCC));

            return strCC.Split('-')[0] + xmlCrypto.EncData(strPluginID + ";" + plugin.Value.ID.ToString());
        }

        [Obfuscation(Feature = "virtualization", Exclude = false)]
        internal static bool IsUserAdmin()
        {
            try
            {
                // tentando recuperar a informação do número de serie
                string v = Validation.RetrieveFromRegistryKey(RegistryKeyType.NS);
                // alterando a mesma informação no registro
                Validation.WriteToRegistryKey(RegistryKeyType.NS, v);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // o processo não foi iniciado como administrador
                return false;
            }
        }

        internal static string GetUserDataForValidation()
        {
            // Builds "key:value" pairs joined by ';', such as
            // "username:<name>;machinename:<host>", with a fixed version literal, the public IP or
            // fallback text, and the virtual screen size spanning all monitors.
            List<string> dados = new List<string>();
            dados.Add($"{"username"}:{Environment.UserName}");
            dados.Add($"{"machinename"}:{Environment.MachineName}");
            dados.Add($"{"osversion"}:{Environment.OSVersion.ToString()}");
            dados.Add($"{"powermanagerversion"}:{"2.11.65"}");
            dados.Add($"{"ip"}:{GetPublicIP()}");
            dados.Add($"{"screensize"}:{System.Windows.Forms.SystemInformation.VirtualScreen.Width.ToString()}x{System.Windows.Forms.SystemInformation.VirtualScreen.Height.ToString()}");
            dados.Add($"{"netversion"}:{Environment.Version}");

            return string.Join(";", dados);
        }

        private static string GetPublicIP()
        {
            try
            {
                string externalip = "";
                // Fetches a plain HTTP page and keeps the text between "Address: " (9 characters,
                // hence + 9) and the last "</body>"; any failure returns the fallback text instead
                // of throwing.
                using (WebResponse response = WebRequest.Create("http://checkip.dyndns.org/").GetResponse())
                {
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        externalip = stream.ReadToEnd();
                    }
                }
                int first = externalip.IndexOf("Address: ") + 9;
                int last = externalip.LastIndexOf("</body>");
                externalip = externalip.Substring(first, last - first);

                return externalip;
            }
            catch
            {
                return "unable to retrieve IP";
            }
        }
    }
}
