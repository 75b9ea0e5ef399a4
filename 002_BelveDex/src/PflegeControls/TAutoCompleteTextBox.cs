using System.Windows.Controls;

namespace BelveDex.PflegeControls
{
    /// <summary>
    /// The text box of a TExtendedAutoCompleteBox; the box handles its keys and text changes.
    /// </summary>
    public class TAutoCompleteTextBox : TextBox
    {
    }
}
