// Stands in for DotNetKit's WPF printing DataGrid (package not served here): a DataGrid that reports row heights for pagination.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DotNetKit.Windows.Controls;

/// <summary>
/// Marks a row type whose enumerable property <see cref="EnumerablePropertyName"/> becomes one column per element
/// in a <see cref="PrintableDataGrid"/> (as many columns as the longest such list among the rows).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class HasDynamicColumnAttribute : Attribute
{
    public string EnumerablePropertyName { get; set; }
}

/// <summary>
/// A read-only DataGrid for printed pages. It does not virtualize, so every row is laid out and measurable,
/// and it adds the dynamic columns described by <see cref="HasDynamicColumnAttribute"/> on the row type.
/// For pagination it must get a bounded height from its page (e.g. a star-sized Grid row).
/// </summary>
public class PrintableDataGrid : DataGrid, IPrintableDataGrid
{
    private readonly List<DataGridColumn> dynamicColumns = new();

    public PrintableDataGrid()
    {
        VirtualizingPanel.SetIsVirtualizing(this, false);
        IsReadOnly = true;
        AutoGenerateColumns = false;
        CanUserSortColumns = false;
        HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
    }

    /// <summary>Header of dynamic column i: string.Format(format, i + 1). Default "{0}".</summary>
    public string DynamicColumnHeaderFormat { get; set; } = "{0}";

    /// <summary>Dynamic columns are template columns showing each element through this template.</summary>
    public DataTemplate DynamicCellTemplate { get; set; }

    /// <summary>Index among the declared columns where the dynamic columns go; negative appends them.</summary>
    public int DynamicColumnIndex { get; set; } = -1;

    /// <summary>Height available to the rows: the scrolling area, below the column headers.</summary>
    public double ActualMeasure
    {
        get
        {
            if (FindDescendant<ScrollContentPresenter>(this) is ScrollContentPresenter presenter)
            {
                return presenter.ActualHeight;
            }
            var headers = FindDescendant<System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter>(this);
            return Math.Max(0, ActualHeight - (headers?.ActualHeight ?? 0));
        }
    }

    /// <summary>Laid-out height of row <paramref name="index"/> (an estimate if it has no container).</summary>
    public double ItemMeasure(int index)
    {
        if (ItemContainerGenerator.ContainerFromIndex(index) is FrameworkElement row && row.IsArrangeValid)
        {
            return row.ActualHeight;
        }
        return double.IsNaN(RowHeight) ? Math.Max(MinRowHeight, FontSize * 1.5) : RowHeight;
    }

    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        base.OnItemsSourceChanged(oldValue, newValue);
        foreach (var column in dynamicColumns)
        {
            Columns.Remove(column);
        }
        dynamicColumns.Clear();

        var items = newValue?.Cast<object>().Where(item => item != null).ToList();
        var rowType = items?.FirstOrDefault()?.GetType();
        if (rowType?.GetCustomAttribute<HasDynamicColumnAttribute>(true) is not HasDynamicColumnAttribute attribute)
        {
            return;
        }
        var property = rowType.GetProperty(attribute.EnumerablePropertyName)
            ?? throw new InvalidOperationException($"{rowType.Name} has no property '{attribute.EnumerablePropertyName}'.");
        var count = items.Max(item => (property.GetValue(item) as IEnumerable)?.Cast<object>().Count() ?? 0);
        var index = DynamicColumnIndex < 0 || DynamicColumnIndex > Columns.Count ? Columns.Count : DynamicColumnIndex;
        for (var i = 0; i < count; i++)
        {
            var column = CreateDynamicColumn($"{property.Name}[{i}]");
            column.Header = string.Format(CultureInfo.CurrentCulture, DynamicColumnHeaderFormat ?? "{0}", i + 1);
            Columns.Insert(index + i, column);
            dynamicColumns.Add(column);
        }
    }

    private DataGridColumn CreateDynamicColumn(string elementPath)
    {
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(elementPath));
        presenter.SetValue(ContentPresenter.ContentTemplateProperty, DynamicCellTemplate);
        return new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = presenter } };
    }

    private static T FindDescendant<T>(DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if ((child as T ?? FindDescendant<T>(child)) is T found)
            {
                return found;
            }
        }
        return null;
    }
}
