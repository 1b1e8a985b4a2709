// Stand-in for the Xceed WPF toolkit's numeric up-down controls (the toolkit is not served by the package registry):
// a text box bound to a nullable number. Typed text is parsed when the box loses focus or Enter is pressed (as hex
// after "0x" when ParsingNumberStyle allows hex), clamped to Minimum..Maximum and shown again through FormatString;
// the Up and Down keys add or take away Increment.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Unlike the toolkit's controls, which have spin buttons and mouse-wheel spinning, this stub
    /// is a bare TextBox, so only the Up and Down keys step the value.
    /// </summary>
    public abstract class NumericUpDown<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(NumericUpDown<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown<T>)d).ShowValue()));

        protected NumericUpDown(T increment)
        {
            Increment = increment;
            ParsingNumberStyle = NumberStyles.Any;
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// These are plain properties in this stub, unlike the toolkit's dependency properties, so
        /// they cannot be bound or styled. Minimum and Maximum start null here, where the toolkit
        /// starts them at the type's range, so Clamp sets no bound until they are assigned.
        /// </summary>
        public T? Minimum { get; set; }
        public T? Maximum { get; set; }
        public T? Increment { get; set; }
        public string FormatString { get; set; }
        public NumberStyles ParsingNumberStyle { get; set; }

        protected abstract bool TryParse(string text, NumberStyles style, out T value);
        protected abstract T Add(T value, T increment, int sign);

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            TakeText();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Enter)
                TakeText();
            else if ((e.Key == Key.Up || e.Key == Key.Down) && Increment != null)
            {
                TakeText();
                Value = Clamp(Add(Value ?? default(T), Increment.Value, e.Key == Key.Up ? 1 : -1));
                e.Handled = true;
            }
        }

        private void TakeText()
        {
            var text = Text.Trim();
            T parsed;
            if (text.Length == 0)
                Value = null;
            else if (Parse(text, out parsed))
                Value = Clamp(parsed);
            ShowValue();
        }

        private bool Parse(string text, out T value)
        {
            var allowsHex = (ParsingNumberStyle & NumberStyles.AllowHexSpecifier) != 0;
            if (allowsHex && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return TryParse(text.Substring(2), NumberStyles.HexNumber, out value);
            return TryParse(text, allowsHex ? NumberStyles.Integer : ParsingNumberStyle, out value);
        }

        private T Clamp(T value)
        {
            if (Minimum != null && value.CompareTo(Minimum.Value) < 0)
                return Minimum.Value;
            if (Maximum != null && value.CompareTo(Maximum.Value) > 0)
                return Maximum.Value;
            return value;
        }

        private void ShowValue()
        {
            var text = Value == null ? "" : string.IsNullOrEmpty(FormatString)
                ? Value.Value.ToString()
                : ((IFormattable)Value.Value).ToString(FormatString, CultureInfo.CurrentCulture);
            if (Text != text)
                SetCurrentValue(TextProperty, text);
        }
    }

    public class ByteUpDown : NumericUpDown<byte>
    {
        public ByteUpDown() : base(1) { }
        protected override bool TryParse(string text, NumberStyles style, out byte value) => byte.TryParse(text, style, CultureInfo.CurrentCulture, out value);
        protected override byte Add(byte value, byte increment, int sign) => (byte)Math.Max(byte.MinValue, Math.Min(byte.MaxValue, value + sign * increment));
    }

    public class ShortUpDown : NumericUpDown<short>
    {
        public ShortUpDown() : base(1) { }
        protected override bool TryParse(string text, NumberStyles style, out short value) => short.TryParse(text, style, CultureInfo.CurrentCulture, out value);
        protected override short Add(short value, short increment, int sign) => (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value + sign * increment));
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        public IntegerUpDown() : base(1) { }
        protected override bool TryParse(string text, NumberStyles style, out int value) => int.TryParse(text, style, CultureInfo.CurrentCulture, out value);
        protected override int Add(int value, int increment, int sign) => (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value + (long)sign * increment));
    }

    public class LongUpDown : NumericUpDown<long>
    {
        public LongUpDown() : base(1) { }
        protected override bool TryParse(string text, NumberStyles style, out long value) => long.TryParse(text, style, CultureInfo.CurrentCulture, out value);
        protected override long Add(long value, long increment, int sign) => sign > 0 ? value + increment : value - increment;
    }

    public class SingleUpDown : NumericUpDown<float>
    {
        public SingleUpDown() : base(1f) { }
        protected override bool TryParse(string text, NumberStyles style, out float value) => float.TryParse(text, style, CultureInfo.CurrentCulture, out value);
        protected override float Add(float value, float increment, int sign) => value + sign * increment;
    }
}
