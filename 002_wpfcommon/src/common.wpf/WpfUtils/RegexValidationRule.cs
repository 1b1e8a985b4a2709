/*
 * Validation rule for text bound in WPF that checks, in order, emptiness (allowed only when
 * AllowEmpty is set), an optional maximum length and an optional regular expression.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace common.wpf.WpfUtils
{
    public class RegexValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var s = value as string;
            if (string.IsNullOrEmpty(s))
            {
                if (!AllowEmpty)
                    return new ValidationResult(false, "Cannot be empty");
                return new ValidationResult(true, null);
            }
            // With MaxLength null, the lifted comparison is false, so there is no length limit.
            if (s.Length > MaxLength)
                return new ValidationResult(false, string.Format("Must be less than {0} characters", MaxLength));
            // Regex.IsMatch succeeds when the pattern matches anywhere in the text. For example,
            // "[a-z]" accepts "A1b", so patterns must be anchored with ^ and $ to check the whole
            // string.
            if (!string.IsNullOrEmpty(RegexPattern))
                if (!Regex.IsMatch(s, RegexPattern))
                    return new ValidationResult(false, string.Format("Contains invalid characters. Allowed characters are {0}", RegexPattern));

            return new ValidationResult(true, null);
        }

        public bool AllowEmpty { get; set; }
        public int? MaxLength { get; set; }
        public string RegexPattern { get; set; }
    }
}
