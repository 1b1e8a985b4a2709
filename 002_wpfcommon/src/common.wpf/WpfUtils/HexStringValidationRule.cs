/*
 * Validation rule for hex text in a binding. It requires non-empty, even-length text that AsBytes
 * can parse and, when ByteCount is set, exactly that many bytes.
 */
using System.Globalization;
using System.Windows.Controls;
using common.Utilities;

namespace common.wpf.WpfUtils
{
    public class HexStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var s = value as string;
            if (string.IsNullOrEmpty(s))
                return new ValidationResult(false, "Array must have {0} bytes".SafeStringFormat(ByteCount));
            if ((s.Length%2) != 0)
                return new ValidationResult(false, "Hex array string must be even length");
            // Each byte takes two hex characters. For example, with ByteCount 4 the text must have
            // 8 characters; "ABCDEF" fails with "currently has 3".
            if (ByteCount != null && s.Length != (2*ByteCount))
                return new ValidationResult(false, "Array must have {0} bytes, currently has {1}".SafeStringFormat(ByteCount, s.Length/2));
            try
            {
                s.AsBytes();
            }
            catch (System.Exception ex)
            {
                // The parse exception's message becomes the validation error shown to the user.
                return new ValidationResult(false, ex.Message);
            }

            return new ValidationResult(true, null);
        }

        public int? ByteCount { get; set; }
    }
}
