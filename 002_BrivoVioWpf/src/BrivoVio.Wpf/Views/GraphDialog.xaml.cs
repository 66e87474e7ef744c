/*
 * Code-behind for the graph dialog; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views;

public partial class GraphDialog : UserControl
{
    public GraphDialog()
    {
        InitializeComponent();
    }
}
