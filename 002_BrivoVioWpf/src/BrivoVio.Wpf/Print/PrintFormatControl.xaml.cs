/*
 * Loads the print layout XAML and exposes its dataGrid element through the explicitly implemented
 * printable-grid container interface.
 */
using DotNetKit.Windows.Controls;
using System.Windows.Controls;

namespace BrivoVio.Wpf.Print;

public partial class PrintFormatControl : UserControl, IPrintableDataGridContainer
{
    public PrintFormatControl()
    {
        InitializeComponent();
    }
    IPrintableDataGrid? IPrintableDataGridContainer.DataGrid => dataGrid;
}
