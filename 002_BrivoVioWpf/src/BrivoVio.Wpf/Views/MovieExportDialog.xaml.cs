/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views;

public partial class MovieExportDialog : UserControl
{
    public MovieExportDialog()
    {
        InitializeComponent();
    }
}
