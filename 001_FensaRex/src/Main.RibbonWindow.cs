using BLL;
using DAL;
using DAL.ViewKlassen;
using Ribbon.Ribbon;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FensaRex
{
    /// <summary>
    /// Logik für MainWindow.xaml
    /// </summary>
    public partial class Main : RibbonWindow
    {
    }
}
