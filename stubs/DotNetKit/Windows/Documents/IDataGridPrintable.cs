/*
 * Declares members only, with no implementation.
 */
using System.Collections.Generic;

namespace DotNetKit.Windows.Documents;

/// <summary>
/// データグリッドとして印刷できる要素
/// </summary>
public interface IDataGridPrintable<TItem>
{
    IEnumerable<TItem> Items { get; }

    object CreatePage(IReadOnlyList<TItem> items, int pageIndex, int pageCount);
}
