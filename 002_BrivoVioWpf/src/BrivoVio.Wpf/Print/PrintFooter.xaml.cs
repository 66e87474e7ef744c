/*
 * Code-behind for the print footer control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Print;

/// <summary>
/// PrintFooter.xaml の相互作用ロジック
/// </summary>
public partial class PrintFooter : UserControl
{
    public PrintFooter()
    {
        InitializeComponent();
    }
}
