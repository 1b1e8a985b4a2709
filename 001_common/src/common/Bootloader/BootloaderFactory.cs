/*
 * Turns a bootloader signature text into a Rev2 or Rev3 bootloader instance from the IoC
 * container. GetBootloader first normalises the text to one of two known signatures, either by
 * substring match or by the version captured by SignaturePattern. It then registers both revisions
 * on demand and resolves a fresh, uncached instance for that key.
 */
using System;
using System.Text.RegularExpressions;
using common.ServicePort;
using common.Utilities;

namespace common.Bootloader
{
    public class BootloaderFactory
    {
        /// <summary>
        /// Captures the version after "GS01 Bootloader", optionally prefixed by v; for "GS01
        /// Bootloader v1.0", group 1 is "1.0".
        /// </summary>
        static readonly Regex SignaturePattern = new Regex(@"GS01 Bootloader.*\sv?(\d+\.\d+)");

        public static bool ContainsBootloaderSignature(string text)
        {
            if (String.IsNullOrEmpty(text)) return false;
            return SignaturePattern.IsMatch(text);
        }

        public static IBootloader GetBootloader(string signature)
        {
            signature = GetWellformedSignature(signature);
            
            return SafelyGetBootloader(signature);
        }

        private static string GetWellformedSignature(string signature)
        {
            // Null or empty text falls back to the Rev2 signature.
            if (string.IsNullOrEmpty(signature) || signature.Contains(SIGNATURE_REV2_RC03))
            {
                signature = SIGNATURE_REV2_RC03;
            }
            else if (signature.Contains(Rev3Bootloader.Signature))
            {
                signature = Rev3Bootloader.Signature;
            }
            else
            {
                signature = GetSignatureFromPattern(signature);
            }
            return signature;
        }

        private const string SIGNATURE_REV2_RC03 = "GS01 Bootloader v0.2";

        private static string GetSignatureFromPattern(string signature)
        {
            var match = SignaturePattern.Match(signature);

            // Versions 0.3, 1.0 and 3.0 map to Rev3 and 0.2 maps to Rev2; any other version, or no
            // match at all, throws ArgumentException.
            if (match.Success) switch (match.Groups[1].Value)
            {
                case "0.3":
                    // Older bootloaders have incomplete signature
                case "1.0":
                case "3.0":
                    return Rev3Bootloader.Signature;
                case "0.2":
                    return SIGNATURE_REV2_RC03;
            }
            throw new ArgumentException(string.Format("Signature '{0}' is not a known bootloader signature", signature));
        }

        private static IBootloader SafelyGetBootloader(string signature)
        {
            // Both revisions are registered together whenever the requested key is missing.
            if (!IoC.IsRegistered<IBootloader>(signature))
            {
                RegisterBootloaders();
            }


            // Note: Avoid cached registrations to get around problems with co-incident death and createion of bootloaders.
            return IoC.GetInstanceWithoutCaching<IBootloader>(signature);
        }

        /// <summary>
        /// Any signature other than Rev3's yields a Rev2 factory.
        /// </summary>
        private static Func<IBootloader> CreateBootloader(string signature)
        {
            return signature == Rev3Bootloader.Signature ? 
                (Func<IBootloader>)(() => new Rev3Bootloader()) : (() => new Rev2Bootloader());
        }

        public static void RegisterBootloaders()
        {
            IoC.Register(CreateBootloader(SIGNATURE_REV2_RC03), SIGNATURE_REV2_RC03);
            IoC.Register(CreateBootloader(Rev3Bootloader.Signature), Rev3Bootloader.Signature);
            
        }
    }
}
