using System.Windows;
using System.Windows.Media;
using Ribbon;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Asks for one value: title, explanation, the image resource named by sImageKey and a labelled
    /// input box. ShowDialog is true on OK; Result holds the entered text.
    /// </summary>
    public partial class InputBox : TDialogWindow
    {
        public InputBox(string sTitle, string sText, ValueType valueType, string sDefault, string sImageKey, string sLabel)
        {
            InitializeComponent();
            gridRoot.LayoutTransform = LayoutTransform;

            Title = sTitle;
            topTitle.Text = sTitle;
            topDescription.Text = sText;
            lblEingabe.Text = sLabel;
            txtEingabe.Text = sDefault ?? "";
            topImage.Fill = TryFindResource(sImageKey) as Brush;

            Loaded += (s, e) =>
            {
                txtEingabe.Focus();
                txtEingabe.SelectAll();
            };
        }

        public string Result { get; private set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = txtEingabe.Text;
            DialogResult = true;
        }

        private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
