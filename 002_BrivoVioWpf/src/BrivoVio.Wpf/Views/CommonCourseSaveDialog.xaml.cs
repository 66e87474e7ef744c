/*
 * Code-behind with no logic of its own beyond loading its XAML layout via InitializeComponent.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views
{
    /// <summary>
    /// CommonCourseSaveDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CommonCourseSaveDialog : UserControl
    {
        public CommonCourseSaveDialog()
        {
            InitializeComponent();
        }
    }
}
