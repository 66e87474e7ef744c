/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrivoVio.Wpf.Views;

public partial class MovieLayoutEditor : UserControl
{
    public MovieLayoutEditor()
    {
        InitializeComponent();
    }
}
