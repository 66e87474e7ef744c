/*
 * Code-behind for the global configuration dialog; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views;

public partial class GlobalConfigDialog : UserControl
{
    public GlobalConfigDialog()
    {
        InitializeComponent();
    }
}
