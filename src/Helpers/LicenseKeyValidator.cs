/*
 * Decides whether the configured license allows the service to run. A non-empty key is copied into
 * a fixed 25-byte buffer and checked by a native library chosen by process bitness. If the key
 * fails, an encrypted demo start date from the configuration grants a 90-day trial.
 * GenerateDemoKey produces the encrypted value that GetDemoStartDate later decrypts and parses, so
 * both must keep the "MMddyyyy" format.
 */
using ExchangeCloudConnector.Config;
using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace ExchangeCloudConnector.Helpers
{
    public class LicenseKeyValidator
    {
        private readonly SiteConfiguration siteConfiguration;
        private readonly EncryptionHelper encryptionHelper;
        /// <summary>
        /// Length of the demo period in days.
        /// </summary>
        public const int DEMO_PERIOD = 90;
        public LicenseKeyValidator(SiteConfiguration siteConfiguration, EncryptionHelper encryptionHelper)
        {
            this.siteConfiguration = siteConfiguration;
            this.encryptionHelper = encryptionHelper;
        }

        [System.Runtime.InteropServices.DllImport("KeyValidator_64bit.dll", EntryPoint = "IsValidLicenseKey",
             CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        extern static bool IsValidLicenseKey_64bit(byte[] lpBuffer);

        [System.Runtime.InteropServices.DllImport("KeyValidator_32bit.dll", EntryPoint = "IsValidLicenseKey",
             CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        extern static bool IsValidLicenseKey_32bit(byte[] lpBuffer);

        /// <summary>
        /// A 64-bit process loads the 64-bit library and a 32-bit process loads the 32-bit one,
        /// since a process can only load a native library of its own bitness.
        /// </summary>
        private static bool IsValidLicenseKey(byte[] lpBuffer)
        {
            if (Environment.Is64BitProcess)
            {
                return IsValidLicenseKey_64bit(lpBuffer);
            }
            else
            {
                return IsValidLicenseKey_32bit(lpBuffer);
            }
        }

        public virtual bool ValidateLicenseKey(string licenseKey)
        {
            return ValidateKey(licenseKey);
        }

        /// <summary>
        /// A valid real key wins even if a demo key is also configured. With no usable demo date
        /// the result is Invalid, not DemoExpired.
        /// </summary>
        public virtual LicenseKeyValidation ValidateLicenseConfiguration()
        {

            if (ValidateKey(siteConfiguration.LicenseKey))
            {
                return LicenseKeyValidation.Valid;
            }

            DateTime? demoPeriodStart = GetDemoStartDate();
            if (demoPeriodStart.HasValue)
            {

                // The demo start parses to midnight, and it is compared against the current time
                // minus 90 days. A start 30 days ago gives ValidDemo. A start exactly 90 days ago
                // is already earlier than now minus 90 days, so it gives DemoExpired. The demo is
                // therefore valid from its start day through day 89.
                var demoExpired = DateTime.Now.AddDays(-1 * DEMO_PERIOD);

                if (demoExpired <= demoPeriodStart)
                {
                    return LicenseKeyValidation.ValidDemo;
                }

                return LicenseKeyValidation.DemoExpired;
            }

            return LicenseKeyValidation.Invalid;

        }

        /// <summary>
        /// Returns null when no demo key is configured, and also when decryption or date parsing
        /// throws.
        /// </summary>
        public virtual DateTime? GetDemoStartDate()
        {
            var encryptedDemoKey = siteConfiguration.DemoKey;

            if (!string.IsNullOrEmpty(encryptedDemoKey))
            {
                try
                {
                    return DateTime.ParseExact(encryptionHelper.TryDecrypt(encryptedDemoKey), "MMddyyyy", CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return default(DateTime?);
                }

            }
            else
            {
                return default(DateTime?);
            }
        }

        private static bool ValidateKey(string proposedKey)
        {
            if (!string.IsNullOrEmpty(proposedKey) && proposedKey.Trim().Length > 0)
            {
                // The key's UTF-8 bytes are written into a zeroed 25-byte buffer, so a shorter key
                // is padded with zero bytes before the native check.
                byte[] buffer = new byte[25];
                var stream = new MemoryStream(buffer);
                stream.Write(Encoding.UTF8.GetBytes(proposedKey), 0, proposedKey.Length);
                return IsValidLicenseKey(buffer);
            }

            return false;
        }

        /// <summary>
        /// The result is meant for the configuration's DemoKey, which makes today the start of the
        /// demo.
        /// </summary>
        public virtual string GenerateDemoKey()
        {
            return encryptionHelper.Encrypt(DateTime.Today.ToString("MMddyyyy"));
        }
    }
}
