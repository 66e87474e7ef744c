/*
 * Code-behind with no logic of its own beyond loading its XAML layout via InitializeComponent.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views
{
    /// <summary>
    /// CommonCourseLoadDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CommonCourseLoadDialog : UserControl
    {
        public CommonCourseLoadDialog()
        {
            InitializeComponent();
        }
    }
}
