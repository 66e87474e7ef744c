/*
 * Code-behind that only calls InitializeComponent to build its XAML-defined content.
 */
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views
{
    /// <summary>
    /// CourseSectorEditDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CourseSectorEditDialog : UserControl
    {
        public CourseSectorEditDialog()
        {
            InitializeComponent();
        }
    }
}
