/*
 * Supplies the printing library with lap rows and a header for printing. CreatePage builds each
 * page as a new instance that carries the given slice of items and a header updated with that
 * page's index and the total page count.
 */
using DotNetKit.Windows.Documents;
using BrivoVio.Library.Record;

namespace BrivoVio.Wpf.Print;

public class PrintableLapPage : IDataGridPrintable<PrintableLap>
{
    public PrintableLapHeader Header
    {
        get;
        private set;
    }
    public IReadOnlyList<PrintableLap> Items
    {
        get;
    }
    IEnumerable<PrintableLap> IDataGridPrintable<PrintableLap>.Items => Items;
    public object CreatePage(IReadOnlyList<PrintableLap> items, int pageIndex, int pageCount)
    {
        return new PrintableLapPage(Header.UpdatePageIndexCount(pageIndex, pageCount), items);
    }
    public PrintableLapPage(PrintableLapHeader header, IReadOnlyList<PrintableLap> items)
    {
        Header = header;
        Items = items;
    }

    public static PrintableLapPage DesignerInstance { get; } = new PrintableLapPage();
    /// <summary>
    /// Fills twenty sample laps and a sample header, exposed through DesignerInstance. Lap i has a
    /// lap time of 100+i seconds and one sector of i seconds.
    /// </summary>
    public PrintableLapPage()
    {
        Items = [.. Enumerable.Range(1, 20)
            .Select(i => new PrintableLap(new Lap(false, 0, 1, i + 1, DateTimeOffset.Now, TimeSpan.FromSeconds(100 + i), 101.101010101, 1250, [new Sector(1, TimeSpan.FromSeconds(i), 100, 0)])))];
        Header = new PrintableLapHeader("テストデータサーキット", new DateTimeOffset(2017, 1, 15, 12, 0, 0, TimeSpan.Zero), DateTime.Now, 0, 1, false);
    }
}
