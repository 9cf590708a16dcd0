using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;

namespace SolvaVex.Common
{
    /// <summary>
    /// Interaction logic for NetworkAddressEntry.xaml
    /// </summary>
    public partial class NetworkAddressEntry : UserControl
    {
        public NetworkAddressEntry()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event handler rejecting any typed text inside the address entry controls that is not a number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFieldPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the preview event handled keeps the text out of the field, so typing only
            // ever adds digits.
            e.Handled = !IsNumber(e.Text);
        }

        /// <summary>
        /// Event handler for when a user right-clicks and chooses to paste text into the controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // The default paste is always cancelled. Text reaches the fields only through the
            // four-part split below.
            e.CancelCommand();
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedData = (string)e.DataObject.GetData(typeof(string));
                if (pastedData == null || !IsNumber(pastedData.Replace(".", "")))
                {
                    return;
                }

                // Splits on every dot and keeps empty parts: "10..2.3" gives "10", "", "2", "3".
                List<string> split_address = new List<string>();
                split_address.Add("");
                foreach (var element in pastedData)
                {
                    if (element == '.')
                        split_address.Add("");
                    else
                        split_address[split_address.Count - 1] += element.ToString();
                }

                //If we have a net address stored in the clipboard, place each of the octets into
                //its new home
                if (split_address.Count == 4)
                {
                    // Exactly three dots are needed; "1.2.3" or "1.2.3.4.5" leaves the fields as
                    // they were. Parts are set as given, and MaxLength only limits typed input.
                    field_0.Text = split_address[0];
                    field_1.Text = split_address[1];
                    field_2.Text = split_address[2];
                    field_3.Text = split_address[3];
                }
            }
        }

        /// <summary>
        /// Utility function to determine whether the text given is a number with no extraneous symbols or characters
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool IsNumber(string text)
        {
            try
            {
                // The pattern matches any run of non-digits, so no match means all digits. An
                // empty string also counts as a number.
                return !m_digits_only_regex.IsMatch(text);
            }
            catch (Exception)
            {
                // Any failure while matching, such as a null argument, counts as not a number.
                return false;
            }

        }

        /// <summary>
        /// Helper to move the focus from one text field to another, used when the user hits '.' or presses the
        /// period key in order to progress to the next text field visually
        /// </summary>
        /// <param name="current_text_field"></param>
        /// <param name="direction"></param>
        private void moveTextFieldFocus(TextBox current_text_field, FocusNavigationDirection direction)
        {
            // Stops at the outer fields so arrows, '.' and Backspace never move focus out of this
            // control.
            if (direction == FocusNavigationDirection.Next && current_text_field == field_3 ||
                direction == FocusNavigationDirection.Previous && current_text_field == field_0)
                return;

            // Next and Previous follow tab order, which runs field_0 to field_3 as laid out in the
            // panel.
            current_text_field.MoveFocus(new TraversalRequest(direction));
            if (Keyboard.FocusedElement is TextBox)
            {
                current_text_field = Keyboard.FocusedElement as TextBox;
                // The caret goes to the start when moving forward and to the end when moving back,
                // so typing or Backspace carries on in the new field.
                current_text_field.CaretIndex = direction == FocusNavigationDirection.Next ? 0 : current_text_field.Text.Length;
            }

        }

        /// <summary>
        /// Event handler for when a text field gains focus from a user clicking it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFieldFocusGained(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox)
                ((TextBox)sender).Text = "";
        }

        /// <summary>
        /// Getter for the full network address in a string format
        /// </summary>
        /// <returns></returns>
        public String getAddress()
        {
            // Empty fields keep their dots, e.g. "10..2.3".
            return field_0.Text + "." + field_1.Text + "." + field_2.Text + "." + field_3.Text;
        }

        /// <summary>
        /// Setter for the network address 
        /// </summary>
        /// <param name="address"></param>
        public void setAddress(string address)
        {
            // address must not be null. Anything other than four dot-separated parts is ignored,
            // and the fields keep their text.
            string[] fields = address.Split('.');
            if (fields.Length == 4)
            {
                field_0.Text = fields[0];
                field_1.Text = fields[1];
                field_2.Text = fields[2];
                field_3.Text = fields[3];
            }
        }

        /// <summary>
        /// Event handler reacting to the navigation between controls and text-changed logic via keyboard
        /// arrows and the period or numpad decimal keys. The event is intercepted, and navigation is handled
        /// without propgating further into the control parent-chain
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void onFieldKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox tb = (TextBox)sender;
                // '.' moves to the next field instead of being typed. Marking it handled keeps it
                // out of the text.
                if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
                {
                    moveTextFieldFocus(tb, FocusNavigationDirection.Next);
                    e.Handled = true;
                }
                else if (e.Key == Key.Back)
                {
                    // Backspace at the start of a field moves back without deleting. The next
                    // Backspace then deletes at the end of the previous field.
                    if (tb.CaretIndex == 0)
                    {
                        moveTextFieldFocus(tb, FocusNavigationDirection.Previous);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (tb.CaretIndex == 0)
                    {
                        moveTextFieldFocus(tb, FocusNavigationDirection.Previous);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    // Right leaves the field only with the caret at the end; elsewhere it moves
                    // the caret as usual.
                    if (tb.CaretIndex == tb.Text.Length)
                    {
                        moveTextFieldFocus(tb, FocusNavigationDirection.Next);
                        e.Handled = true;
                    }
                }
                else if (tb.CaretIndex == tb.MaxLength && e.Key != Key.Tab)
                {
                    // With the caret at MaxLength (3), any key but Tab advances first and is not
                    // marked handled. Tab is left out because it already moves focus and would
                    // skip a field.
                    moveTextFieldFocus(tb, FocusNavigationDirection.Next);
                }
            }
        }

        /// <summary>
        /// Event handler for when a text field's content changes. Utilised for when we change using keyboard or mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void onFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit pushes the combined text into Address, which feeds its binding (the
            // network panel binds it to the model). onAddressChanged then finds it equal to the
            // fields and leaves them alone.
            Address = readAddressFromFields();
        }

        string readAddressFromFields()
        {
            return field_0.Text + "." + field_1.Text + "." + field_2.Text + "." + field_3.Text;
        }

        public String Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }
        /// <summary>
        /// The default is null. onAddressChanged writes values set from outside back into the four
        /// fields.
        /// </summary>
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(NetworkAddressEntry), new PropertyMetadata(null, onAddressChanged));

        /// <summary>
        /// The XAML sets Address on its own root in attached form, which the markup compiler
        /// resolves through these accessors.
        /// </summary>
        public static string GetAddress(DependencyObject element)
        {
            return (string)element.GetValue(AddressProperty);
        }

        public static void SetAddress(DependencyObject element, string value)
        {
            element.SetValue(AddressProperty, value);
        }

        static void onAddressChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            NetworkAddressEntry instance = (NetworkAddressEntry)dependencyObject;

            // We need to check whether the caller set the value since we also get notified if the text change was caused by
            // our readAddressFromFields call when a user types something.
            if (instance.Address != null && instance.Address != instance.readAddressFromFields())
            {
                string[] fields = instance.Address.Split('.');

                // Only four-part values reach the fields. Other values stay in Address while the
                // fields keep their old text, as they do for null.
                if (fields.Length == 4)
                {
                    instance.field_0.Text = fields[0];
                    instance.field_1.Text = fields[1];
                    instance.field_2.Text = fields[2];
                    instance.field_3.Text = fields[3];
                }
            }
        }

        /// <summary>
        /// Matches one or more characters outside 0-9; one instance serves every IsNumber call on
        /// this control.
        /// </summary>
        private readonly Regex m_digits_only_regex = new Regex(@"[^0-9]+");
    }
}
