/*
 * Code-behind for a user control whose list items run their own click command: the preview
 * mouse-down handler reads the clicked element's DataContext as a LinesManagerItem and runs that
 * item's ClickCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVio.Wpf.ViewModels;

namespace BrivoVio.Wpf.Views;

public partial class LinesManagerDialog : UserControl
{
    public LinesManagerDialog()
    {
        InitializeComponent();
    }

    private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender != null)
        {
            var owner = (sender as FrameworkElement);
            if (owner is not null)
            {
                if (owner.DataContext is not null)
                {
                    var item = owner.DataContext as LinesManagerItem;
                    if (item is not null)
                    {
                        // A missing ClickCommand makes this test false, so items without a command
                        // ignore the click. Execute gets null as its parameter.
                        if (item.ClickCommand?.CanExecute() ?? false)
                        {
                            item.ClickCommand?.Execute(null);
                        }
                    }
                }
            }
        }
    }
}
