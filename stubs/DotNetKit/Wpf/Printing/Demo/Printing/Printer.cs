// Stands in for DotNetKit's WPF printing printer (package not served here): prints page contents to a System.Printing queue.
using System.Collections;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace DotNetKit.Wpf.Printing.Demo.Printing;

/// <summary>An output color with the text to show for it.</summary>
public sealed record LocalizedColor(string DisplayName, OutputColor OutputColor)
{
    public override string ToString() => DisplayName;
}

/// <summary>A printer (print queue) that prints pages as an XPS fixed document.</summary>
public class Printer : IPrinter
{
    public Printer(PrintQueue printQueue)
    {
        PrintQueue = printQueue ?? throw new ArgumentNullException(nameof(printQueue));
        Name = printQueue.FullName;
    }

    public PrintQueue PrintQueue { get; }

    public string Name { get; }

    public override string ToString() => Name;

    public IReadOnlyList<PageMediaSize> GetPageMediaSizeCapability() => PrintQueue.GetPrintCapabilities().PageMediaSizeCapability.ToList();

    public IReadOnlyList<OutputColor> GetOutputColorCapability() => PrintQueue.GetPrintCapabilities().OutputColorCapability.ToList();

    /// <summary>
    /// Prints each page (a UIElement, or content shown through its implicit DataTemplate) on a page of
    /// <paramref name="pageSize"/> (device-independent units, already oriented as <paramref name="orientation"/>).
    /// </summary>
    public void Print(IEnumerable pages, Size pageSize, PageOrientation orientation, OutputColor color)
    {
        ArgumentNullException.ThrowIfNull(pages);
        if (pageSize.Width <= 0 || pageSize.Height <= 0)
        {
            throw new ArgumentException("The page size is not set.", nameof(pageSize));
        }
        var document = new FixedDocument();
        document.DocumentPaginator.PageSize = pageSize;
        foreach (var page in pages)
        {
            var element = page as UIElement ?? new ContentPresenter { Content = page };
            if (element is FrameworkElement framework)
            {
                framework.Width = pageSize.Width;
                framework.Height = pageSize.Height;
            }
            var fixedPage = new FixedPage { Width = pageSize.Width, Height = pageSize.Height, Background = Brushes.White };
            fixedPage.Children.Add(element);
            fixedPage.Measure(pageSize);
            fixedPage.Arrange(new Rect(pageSize));
            fixedPage.UpdateLayout();
            var content = new PageContent();
            ((IAddChild)content).AddChild(fixedPage);
            document.Pages.Add(content);
        }

        var ticket = (PrintQueue.UserPrintTicket ?? PrintQueue.DefaultPrintTicket)?.Clone() ?? new PrintTicket();
        ticket.PageOrientation = orientation;
        ticket.OutputColor = color;
        ticket.PageMediaSize = FindMediaSize(pageSize);
        PrintQueue.CreateXpsDocumentWriter(PrintQueue).Write(document, ticket);
    }

    // The paper in portrait: the printer's own size of those dimensions if it has one (keeps its name, e.g. ISO A4).
    private PageMediaSize FindMediaSize(Size pageSize)
    {
        double width = Math.Min(pageSize.Width, pageSize.Height), height = Math.Max(pageSize.Width, pageSize.Height);
        return GetPageMediaSizeCapability().FirstOrDefault(size =>
                Math.Abs((size.Width ?? 0) - width) < 1 && Math.Abs((size.Height ?? 0) - height) < 1)
            ?? new PageMediaSize(width, height);
    }
}
