using System.Windows.Controls;

namespace BelveDex
{
    public static class DatePickerExtensions
    {
        /// <summary>
        /// Puts the keyboard focus into the date picker's text box (template part PART_TextBox),
        /// or onto the picker itself before its template is applied.
        /// </summary>
        public static void SetFocus(this DatePicker datePicker)
        {
            TextBox textBox = datePicker.Template?.FindName("PART_TextBox", datePicker) as TextBox;
            if (textBox != null)
                textBox.Focus();
            else
                datePicker.Focus();
        }
    }
}
