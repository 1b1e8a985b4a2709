/*
 * Builds WPF editor controls for values held in a string-keyed dictionary, and places elements
 * into grid cells. GetDataBoundControl tests the runtime type of the stored value in a fixed
 * order; the first match wins and picks the control, its range limits, a converter and, for byte
 * sequences, a hex validation rule. The controls bind to the dictionary entry through an indexer
 * path, mostly two-way, so edits are written back into the same dictionary. Values that match no
 * case get a read-only text box plus a label naming the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using common.Utilities;

namespace common.wpf.WpfUtils
{
    public static class WpfExtensionMethods
    {
        /// <summary>
        /// Sets the attached Grid.Column and Grid.Row values before adding the element, so it is
        /// placed in that cell; nothing here checks the indices against the grid's row or column
        /// definitions.
        /// </summary>
        public static void AddChild(this Grid grid, int row, int col, UIElement uiEl)
        {
            Grid.SetColumn(uiEl, col);
            Grid.SetRow(uiEl, row);
            grid.Children.Add(uiEl);
        }

        /// <summary>
        /// The value is read with the indexer directly, so a missing key fails with the
        /// dictionary's exception. A null value fails every cast and type test and falls through to
        /// the read-only display, which then says "No type information!".
        /// </summary>
        public static UIElement GetDataBoundControl(this IDictionary<string, object> dict, string key)
        {
            var testString = dict[key] as string;
            var uint32Type = dict[key] as common.ServicePort.common.uint32_t;
            var uint16Type = dict[key] as common.ServicePort.common.uint16_t;
            var int16Type = dict[key] as common.ServicePort.common.int16_t;
            var uint8Type = dict[key] as common.ServicePort.common.uint8_t;
            var int8Type = dict[key] as common.ServicePort.common.int8_t;
            var byteArray = dict[key] as IEnumerable<common.ServicePort.common.uint8_t>;
            var byteArray2 = dict[key] as IEnumerable<Byte>;
            // The indexer path addresses the entry itself: key "Speed" gives path "[Speed]". This
            // binding is shared by most branches, and the branches add converters or change its
            // mode.
            var binding = new Binding(String.Format("[{0}]", key)) { Source = dict, Mode = BindingMode.TwoWay};
            if (testString != null)
            {
                var tbox = new TextBox {HorizontalAlignment = HorizontalAlignment.Stretch};
                tbox.SetBinding(TextBox.TextProperty, binding);
                return tbox;
            }

            if (uint32Type != null)
            {
                var intup = new LongUpDown();
                intup.ParsingNumberStyle = System.Globalization.NumberStyles.Integer;
                intup.Minimum = 0;
                // 0xffffffff is 4294967295, which is above the int range, so a LongUpDown is used
                // to cover the full unsigned 32-bit range.
                intup.Maximum = 0xffffffff;
                intup.HorizontalAlignment = HorizontalAlignment.Stretch;
                binding.Converter = new UInt32ValueConverter();
                intup.SetBinding(LongUpDown.ValueProperty, binding);

                return intup;
            }

            if (uint16Type != null)
            {
                var intup = new IntegerUpDown { HorizontalAlignment = HorizontalAlignment.Stretch };
                intup.Minimum = 0;
                intup.Maximum = 0xffff;
                binding.Converter = new UInt16ValueConverter();
                intup.SetBinding(IntegerUpDown.ValueProperty, binding);

                // A second binding with its own converter instance feeds a hex text box beside the
                // spinner, and both controls write to the same entry. With "0x{0:X04}", 255 is
                // shown as "0x00FF".
                binding = new Binding(String.Format("[{0}]", key))
                {
                    Source = dict,
                    Mode = BindingMode.TwoWay,
                    StringFormat = "0x{0:X04}"
                };
                var tb_hex = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
                binding.Converter = new UInt16ValueConverter();
                tb_hex.SetBinding(TextBox.TextProperty, binding);

                return new StackPanel { Orientation = Orientation.Horizontal, Children = { intup, tb_hex } };
            }

            if (int16Type != null)
            {
                var intup = new ShortUpDown();
                intup.ParsingNumberStyle = System.Globalization.NumberStyles.Integer;
                intup.Minimum = Int16.MinValue;
                intup.Maximum = Int16.MaxValue;
                intup.HorizontalAlignment = HorizontalAlignment.Stretch;
                binding.Converter = new Int16ValueConverter();
                intup.SetBinding(ShortUpDown.ValueProperty, binding);

                return intup;
            }

            if (uint8Type != null)
            {
                var intup = new ByteUpDown();
                intup.ParsingNumberStyle = System.Globalization.NumberStyles.Integer;
                intup.HorizontalAlignment = HorizontalAlignment.Stretch;
                binding.Converter = new UInt8ValueConverter();
                intup.SetBinding(ByteUpDown.ValueProperty, binding);

                // Same spinner-plus-hex pair as the 16-bit case, with two hex digits: 10 is shown
                // as "0x0A".
                binding = new Binding(String.Format("[{0}]", key))
                {
                    Source = dict,
                    Mode = BindingMode.TwoWay,
                    StringFormat = "0x{0:X02}"
                };
                var tb_hex = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
                binding.Converter = new UInt8ValueConverter();
                tb_hex.SetBinding(TextBox.TextProperty, binding);

                return new StackPanel { Orientation = Orientation.Horizontal, Children = { intup, tb_hex } };
            }

            if (int8Type != null)
            {
                // The signed 8-bit value is edited in a LongUpDown, limited to the bounds taken
                // from int8_t and cast to SByte.
                var intup = new LongUpDown();
                intup.ParsingNumberStyle = System.Globalization.NumberStyles.Integer;
                intup.Minimum = (SByte) common.ServicePort.common.int8_t.MinValue;
                intup.Maximum = (SByte) common.ServicePort.common.int8_t.MaxValue;
                intup.HorizontalAlignment = HorizontalAlignment.Stretch;
                binding.Converter = new Int8ValueConverter();
                intup.SetBinding(LongUpDown.ValueProperty, binding);

                return intup;
            }

            if (byteArray != null)
            {
                var strbox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch, MinWidth = 50, MaxWidth = 400, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true};
                binding.Converter = new HexStringToByteArrayConverter();
                var hexrule = new HexStringValidationRule();
                // The sequence is copied into an array only when it is not one already, so the
                // count below does not enumerate it again.
                var enumerable = byteArray as common.ServicePort.common.uint8_t[] ?? System.Linq.Enumerable.ToArray(byteArray);
                // The expected byte count is set only for a non-empty value; an empty sequence
                // leaves the rule's own default.
                if (enumerable.Any())
                {
                    hexrule.ByteCount = enumerable.Count();
                }
                binding.ValidationRules.Add(hexrule);
                binding.NotifyOnValidationError = true;
                // FindResource throws if no "validationTemplate" resource can be found, so this
                // branch needs that resource and a running Application.
                Validation.SetErrorTemplate(strbox, Application.Current.FindResource("validationTemplate") as ControlTemplate);
                strbox.SetBinding(TextBox.TextProperty, binding);
                return strbox;
            }

            // Plain byte sequences get the same hex text box, converter and validation as the
            // uint8_t sequences above.
            if (byteArray2 != null)
            {
                var strbox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch, MinWidth = 50, MaxWidth = 400, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true};
                binding.Converter = new HexStringToByteArrayConverter();
                var hexrule = new HexStringValidationRule();
                var enumerable = byteArray2 as byte[] ?? System.Linq.Enumerable.ToArray(byteArray2);
                if (enumerable.Any())
                {
                    hexrule.ByteCount = enumerable.Count();
                }
                binding.ValidationRules.Add(hexrule);
                binding.NotifyOnValidationError = true;
                Validation.SetErrorTemplate(strbox, Application.Current.FindResource("validationTemplate") as ControlTemplate);
                strbox.SetBinding(TextBox.TextProperty, binding);
                return strbox;
            }

            // Single values are bound without a converter. The spinner steps by 0.1 and shows the
            // number in general format.
            if (dict[key] is Single)
            {
                var singleUpDown = new SingleUpDown
                {
                    FormatString = "G", 
                    Increment = (float) 0.1,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                
                singleUpDown.SetBinding(SingleUpDown.ValueProperty, binding);
                return singleUpDown;
            }

            // Each array element gets its own spinner, stacked inside a GroupBox that has no
            // header.
            if (dict[key] is float[])
            {
                var arr = dict[key] as float[];
                var gb = new GroupBox();
                var sp = new StackPanel();
                gb.Content = sp;
                for (int i = 0; i < arr.Length; i++)
                {
                    var singleUpDown = new SingleUpDown
                    {
                        FormatString = "G",
                        Increment = (float)0.1,
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    };
                    // The path indexes the dictionary and then the array. For key "Gains" and i =
                    // 2 it is "[Gains][2]", so each spinner edits one element in place.
                    var elementBinding = new Binding(String.Format("[{0}][{1}]", key, i))
                    {
                        Source = dict,
                        Mode = BindingMode.TwoWay
                    };
                    singleUpDown.SetBinding(SingleUpDown.ValueProperty, elementBinding);
                    sp.Children.Add(singleUpDown);
                }
                return gb;
            }

            // The entry is offered as a drop-down whose choices are the enum_t's Values, with the
            // selection bound two-way.
            ServicePort.enum_t enumPtr = dict[key] as ServicePort.enum_t;
            if (enumPtr != null)
            {
                var combobox = new ComboBox() { ItemsSource = enumPtr.Values };
                combobox.SetBinding(Selector.SelectedItemProperty, binding);
                return combobox;
            }

            if (dict[key] is bool)
            {
                // Booleans are shown as a two-item drop-down rather than a check box.
                var combobox = new ComboBox {ItemsSource = new[] {true, false}};
                combobox.SetBinding(Selector.SelectedItemProperty, binding);
                return combobox;
            }

            // The null test comes first because GetType on a null value would throw. For a CLR
            // enum, every defined value of its runtime type becomes a choice.
            if (dict[key] != null && dict[key].GetType().IsEnum)
            {
                var combobox = new ComboBox() {ItemsSource = Enum.GetValues(dict[key].GetType())};
                combobox.SetBinding(Selector.SelectedItemProperty, binding);
                return combobox;
            }
            
            // Fallback for unrecognised types. The binding is switched to one-way and the box is
            // read-only, so the value is shown but never written back.
            var stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            var textBox = new TextBox() { IsReadOnly = true };
            binding.Mode = BindingMode.OneWay;
            textBox.SetBinding(TextBox.TextProperty, binding);
            stackPanel.Children.Add(textBox);
            // The label names the runtime type of the value, or reports that the value is null.
            Label label = new Label()
                              {
                                  Content = dict[key] != null ? common.Utilities.ExtensionMethods.SafeStringFormat("No known editor for {0}", new object[] { dict[key].GetType().Name }) : "No type information!"
                              };
            stackPanel.Children.Add(label);
            return stackPanel;
        }
    }
}
