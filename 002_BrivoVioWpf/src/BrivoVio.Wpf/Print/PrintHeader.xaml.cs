/*
 * Code-behind for the print header control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Print;

/// <summary>
/// PrintHeader.xaml の相互作用ロジック
/// </summary>
public partial class PrintHeader : UserControl
{
    public PrintHeader()
    {
        InitializeComponent();
    }
}
