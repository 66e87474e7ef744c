/*
 * Code-behind whose only work is loading its XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views
{
    /// <summary>
    /// AboutDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutDialog : UserControl
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
