using System.Windows;

namespace FensaRex.Dialoge
{
	/// <summary>
	/// Interaktionslogik für TestDialog.xaml
	/// </summary>
	public partial class TestDialog : Window
	{
		/// <summary>
		/// Empty window with no logic of its own.
		/// </summary>
		public TestDialog()
		{
			InitializeComponent();
		}
	}
}
