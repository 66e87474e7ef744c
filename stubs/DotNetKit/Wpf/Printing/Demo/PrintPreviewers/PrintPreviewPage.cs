// Stands in for DotNetKit's WPF print preview page (package not served here): one page of a preview, as an element.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DotNetKit.Wpf.Printing.Demo.PrintPreviewers;

/// <summary>
/// A white sheet of the page size showing one page's content (a UIElement, or data shown through an implicit
/// DataTemplate found from where the sheet is placed). Put the pages in e.g. an ItemsControl to preview them.
/// </summary>
public class PrintPreviewPage : Border
{
    public PrintPreviewPage(object content, Size pageSize)
    {
        Width = pageSize.Width;
        Height = pageSize.Height;
        Background = Brushes.White;
        ClipToBounds = true;
        Child = new ContentPresenter { Content = content };
    }
}
