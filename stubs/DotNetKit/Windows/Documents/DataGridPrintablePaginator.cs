// Stands in for DotNetKit's WPF printing paginator (package not served here): splits a data-grid printable into pages that fit.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DotNetKit.Windows.Controls;

namespace DotNetKit.Windows.Documents;

/// <summary>
/// Splits an <see cref="IDataGridPrintable{TItem}"/> into pages. Each page is the object returned by
/// <see cref="IDataGridPrintable{TItem}.CreatePage"/> for its rows: either a UIElement, or data shown through
/// an implicit DataTemplate (from Application resources when measuring). The page must contain an
/// <see cref="IPrintableDataGridContainer"/> or <see cref="IPrintableDataGrid"/>; each page gets as many
/// rows as that grid shows within the page size. Must run on the UI (STA) thread.
/// </summary>
public class DataGridPrintablePaginator<TItem>
{
    // More rows than ever fit on one page; bounds the cost of measuring a page.
    private const int MaxRowsMeasured = 500;

    public IReadOnlyList<object> Paginate(IDataGridPrintable<TItem> printable, Size pageSize)
    {
        ArgumentNullException.ThrowIfNull(printable);
        var items = printable.Items?.ToList() ?? new List<TItem>();
        var pages = new List<List<TItem>>();
        var start = 0;
        do
        {
            var rest = items.Skip(start).Take(MaxRowsMeasured).ToList();
            var fit = rest.Count == 0 ? 0 : Math.Clamp(CountRowsThatFit(printable.CreatePage(rest, pages.Count, pages.Count + 1), rest.Count, pageSize), 1, rest.Count);
            pages.Add(rest.GetRange(0, fit));
            start += fit;
        }
        while (start < items.Count);
        return pages.Select((rows, index) => printable.CreatePage(rows, index, pages.Count)).ToList();
    }

    private static int CountRowsThatFit(object page, int rowCount, Size pageSize)
    {
        if (pageSize.Width <= 0 || pageSize.Height <= 0 || double.IsInfinity(pageSize.Width) || double.IsInfinity(pageSize.Height))
        {
            return rowCount;
        }
        var host = page as FrameworkElement ?? new ContentPresenter { Content = page };
        host.Width = pageSize.Width;
        host.Height = pageSize.Height;
        host.Measure(pageSize);
        host.Arrange(new Rect(pageSize));
        host.UpdateLayout();
        if (FindGrid(host) is not IPrintableDataGrid grid)
        {
            return rowCount;
        }
        var available = grid.ActualMeasure;
        var used = 0.0;
        for (var i = 0; i < rowCount; i++)
        {
            used += grid.ItemMeasure(i);
            if (used > available + 0.5)
            {
                return i;
            }
        }
        return rowCount;
    }

    private static IPrintableDataGrid FindGrid(DependencyObject element)
    {
        if (element is IPrintableDataGridContainer { DataGrid: IPrintableDataGrid contained })
        {
            return contained;
        }
        if (element is IPrintableDataGrid grid)
        {
            return grid;
        }
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
        {
            if (FindGrid(VisualTreeHelper.GetChild(element, i)) is IPrintableDataGrid found)
            {
                return found;
            }
        }
        return null;
    }
}
