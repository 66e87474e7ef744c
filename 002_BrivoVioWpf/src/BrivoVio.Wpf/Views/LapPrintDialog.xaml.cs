/*
 * Code-behind for the lap print dialog; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views;

public partial class LapPrintDialog : UserControl
{
    public LapPrintDialog()
    {
        InitializeComponent();
    }
}
