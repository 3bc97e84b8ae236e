/*
 * Attached property that turns a TextBox into a masked phone field. Enabling it subscribes the
 * typing and paste handlers, and disabling it removes them. Each handler reduces the text to
 * digits, has FormatPhone lay them out, replaces the whole Text and moves the caret to the end.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrinoZo.Helpers;

public static class PhoneMaskBehavior
{
    public static readonly DependencyProperty EnablePhoneMaskProperty =
    DependencyProperty.RegisterAttached(
        "EnablePhoneMask",
        typeof(bool),
        typeof(PhoneMaskBehavior),
        new UIPropertyMetadata(false, OnEnablePhoneMaskChanged));

    public static bool GetEnablePhoneMask(DependencyObject obj)
    {
        return (bool)obj.GetValue(EnablePhoneMaskProperty);
    }

    public static void SetEnablePhoneMask(DependencyObject obj, bool value)
    {
        obj.SetValue(EnablePhoneMaskProperty, value);
    }

    private static void OnEnablePhoneMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On any element other than a TextBox the property has no effect.
        if (d is TextBox textBox)
        {
            if ((bool)e.NewValue)
            {
                textBox.PreviewTextInput += ApplyPhoneMask;
                DataObject.AddPastingHandler(textBox, OnPaste);
            }
            else
            {
                textBox.PreviewTextInput -= ApplyPhoneMask;
                DataObject.RemovePastingHandler(textBox, OnPaste);
            }
        }
    }

    private static void ApplyPhoneMask(object sender, TextCompositionEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            // Builds the text as it would be after this keystroke, with any selection replaced, so
            // the mask works on the whole result.
            string newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                                  .Insert(textBox.SelectionStart, e.Text);

            // Input containing no digit is blocked here.
            e.Handled = !Regex.IsMatch(e.Text, "[0-9]");

            if (!e.Handled)
            {
                string unmasked = Regex.Replace(newText, @"\D", "");
                string masked = FormatPhone(unmasked);
                textBox.Text = masked;
                textBox.CaretIndex = masked.Length;
                // Marked handled so the TextBox doesn't insert the character again on top of the
                // rewritten text.
                e.Handled = true;
            }
        }
    }

    private static void OnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            string pasteText = (string)e.DataObject.GetData(typeof(string));
            if (sender is TextBox textBox)
            {
                // The pasted digits replace the whole content rather than being inserted at the
                // caret.
                string unmasked = Regex.Replace(pasteText, @"\D", "");
                textBox.Text = FormatPhone(unmasked);
                textBox.CaretIndex = textBox.Text.Length;
            }
        }
        // Cancelled in every case, so the default paste never runs, even when the data isn't text.
        e.CancelCommand();
    }

    private static string FormatPhone(string digits)
    {
        // Digits past the eleventh are dropped. "" gives "(", "119" gives "(11) 9", "11987654321"
        // gives "(11) 98765-4321", and the ten digits "1133334444" give "(11) 33334-444".
        if (digits.Length > 11)
            digits = digits.Substring(0, 11);

        if (digits.Length <= 2)
            return "(" + digits;
        if (digits.Length <= 7)
            return "(" + digits.Substring(0, 2) + ") " + digits.Substring(2);
        if (digits.Length <= 11)
            return $"({digits.Substring(0, 2)}) {digits.Substring(2, 5)}-{digits.Substring(7)}";
        return digits;
    }
}
