/*
 * Code-behind for the line-changed dialog; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views;

public partial class LineChangedDialog : UserControl
{
    public LineChangedDialog()
    {
        InitializeComponent();
    }
}
