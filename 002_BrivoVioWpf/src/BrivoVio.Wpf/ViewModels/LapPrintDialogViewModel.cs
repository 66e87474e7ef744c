/*
 * Backs the lap print dialog: OnDialogOpened picks the default print queue, A4 media and the main
 * or sub analyzed laps from the passed container, builds a PrintableLapPage and renders preview
 * pages. PrintConfigCommand opens the PrintConfigDialog and, on OK, copies media size, printer,
 * orientation and color into the reactive properties before rebuilding the preview. PrintCommand
 * paginates the page again with the current PageSize and sends it to the selected printer, with
 * IsPrinting disabling the command meanwhile. PageSize is derived from PageMediaSize and
 * IsLandscape, so preview and print both follow those settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

using DotNetKit.Wpf.Printing.Demo.PrintPreviewers;
using DotNetKit.Wpf.Printing.Demo.Printing;
using DotNetKit.Windows.Documents;

using Livet.Messaging;

using BrivoVio.Library.Record;
using BrivoVio.Wpf.Print;

using Prism.Dialogs;
using Prism.Mvvm;
using Prism.Navigation;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using Serilog;

namespace BrivoVio.Wpf.ViewModels;

public class LapPrintDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    public LapPrintDialogViewModel(IDialogService dialogService)
    {
        _dialogService = dialogService;
        MessageBoxMessenger = new InteractionMessenger();
        // The command can execute only while IsPrinting is false; the second argument makes it
        // enabled from the start, before IsPrinting emits anything.
        PrintCommand = new(IsPrinting.Select(x => !x), true);

        PrintConfigCommand.Subscribe(_ =>
        {
            IDialogResult? dialogResult = null;
            var parameters = new DialogParameters();
            // The result is read right after ShowDialog returns, so this relies on the modal
            // dialog having run the callback by then; any result other than OK leaves every
            // setting unchanged.
            _dialogService.ShowDialog("PrintConfigDialog", parameters, args => { dialogResult = args; });
            if (dialogResult?.Result == ButtonResult.OK)
            {
                PageMediaSize.Value = dialogResult.Parameters.GetValue<PageMediaSize>("MediaSize");
                Printer.Value = dialogResult.Parameters.GetValue<Printer>("SelectedPrinter");
                IsLandscape.Value = dialogResult.Parameters.GetValue<bool>("IsLandscape");
                SelectedOutputColor.Value = dialogResult.Parameters.GetValue<LocalizedColor>("SelectedOutputColor");
                UpdatePreview();
            }
        });

        PrintCommand.Subscribe(async _ =>
        {
            // Nothing is printed without a printer or a built page, and IsPrinting is left
            // untouched in that case.
            if (Printer.Value is null || PrintableLapPage is null)
            {
                return;
            }
            IsPrinting.Value = true;
            // Yields once after IsPrinting is set, giving the UI a chance to show the disabled
            // state before printing starts.
            await Task.Delay(100);
            try
            {
                // Pagination is redone here with the current PageSize instead of reusing Pages, so
                // the output matches the latest settings.
                Printer.Value.Print(
                    new DataGridPrintablePaginator<PrintableLap>().Paginate(PrintableLapPage, PageSize),
                    PageSize,
                    IsLandscape.Value ? PageOrientation.Landscape : PageOrientation.Portrait,
                    SelectedOutputColor.Value.OutputColor);
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported with the full exception text; IsPrinting is
                // still reset below.
                Log.Warning(ex, "Print failed.");
                MessageBoxMessenger.Raise(new InformationMessage(
                Properties.Resources.Error_from_printer_ + ex.ToString(),
                Properties.Resources.Print_operation_failure,
                "ErrorMessage"));
            }
            IsPrinting.Value = false;
        });

        // Placeholder content until OnDialogOpened replaces it with the real lap page.
        PrintableLapPage = PrintableLapPage.DesignerInstance;
    }

    public string Title => Properties.Resources.Print;

    public DialogCloseListener RequestClose { get; }

    private readonly IDialogService _dialogService;

    public ReactivePropertySlim<PageMediaSize?> PageMediaSize { get; } = new();
    public ReactivePropertySlim<Printer?> Printer { get; } = new();
    public ReactivePropertySlim<bool> IsLandscape { get; } = new();
    public ReactivePropertySlim<LocalizedColor> SelectedOutputColor { get; } = new(new(OutputColor.Color.ToString(), OutputColor.Color));
    public ReactivePropertySlim<bool> IsPrinting { get; } = new();

    /// <summary>
    /// One shared empty list keeps Pages non-null before the first preview.
    /// </summary>
    private static readonly IReadOnlyList<PrintPreviewPage> emptyPages = Array.Empty<PrintPreviewPage>();
    public IReadOnlyList<PrintPreviewPage> Pages
    {
        get => pages;
        set => SetProperty(ref pages, value);
    }
    private IReadOnlyList<PrintPreviewPage> pages = emptyPages;

    private Size PageSize
    {
        get
        {
            // A missing media size or either missing dimension yields a 0 by 0 size.
            if (PageMediaSize.Value is not PageMediaSize pageMediaSize || !pageMediaSize.Height.HasValue || !pageMediaSize.Width.HasValue)
            {
                return new(0, 0);
            }
            // Landscape swaps width and height: the A4 size set in OnDialogOpened is about 793.7
            // by 1122.5 in portrait and 1122.5 by 793.7 in landscape.
            return IsLandscape.Value
                ? new(pageMediaSize.Height.Value, pageMediaSize.Width.Value)
                : new(pageMediaSize.Width.Value, pageMediaSize.Height.Value);
        }
    }

    public ReactiveCommand PrintCommand { get; }
    public ReactiveCommand PrintConfigCommand { get; } = new();

    public InteractionMessenger MessageBoxMessenger { get; set; }

    private PrintableLapPage PrintableLapPage { get; set; }

    /// <summary>
    /// IDisposable を実装するクラスの共通のDisposable
    /// </summary>
    private CompositeDisposable Disposable { get; } = new CompositeDisposable();

    private bool disposedValue;

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        using LocalPrintServer localPrintServer = new();
        Printer.Value = new Printer(localPrintServer.DefaultPrintQueue);
        // Millimetres converted to 1/96-inch units: 210 / 25.4 * 96 ≈ 793.7 and 297 / 25.4 * 96 ≈
        // 1122.5.
        PageMediaSize.Value = new(PageMediaSizeName.ISOA4, 210 / 25.4 * 96, 297 / 25.4 * 96);
        var master = parameters.GetValue<BrivoVioContainer>("BrivoVioContainer");
        // Index 0 selects the main GPS laps and any other value the sub ones; the header and
        // orientation below read laps[0], so at least one lap is needed.
        var laps = parameters.GetValue<int>("Index") == 0 ? master.GpsMainAnalyzed.Value : master.GpsSubAnalyzed.Value;

        var header = new PrintableLapHeader(master.Course.Value.SelectedCoursePreset?.DisplayLocalizedCourseName ?? string.Empty, laps[0].StartDateToLocal, DateTime.Now, 0, 1, SelectedOutputColor.Value.OutputColor != OutputColor.Color);
        // Five or more sectors in the first lap switch to landscape, e.g. 4 sectors print portrait
        // and 5 print landscape.
        IsLandscape.Value = laps[0].Sectors.Count >= 5;
        PrintableLapPage = new PrintableLapPage(header, laps.Select(x => new PrintableLap(x)).ToList());
        UpdatePreview();
    }

    public void UpdatePreview()
    {
        // Refreshed on every update because the output color can change in the config dialog.
        PrintableLapPage.Header.IsGrayscale = SelectedOutputColor.Value.OutputColor != OutputColor.Color;
        var pageSize = PageSize;
        // The size is read once, so every preview page carries the same size.
        Pages = new DataGridPrintablePaginator<PrintableLap>().Paginate(PrintableLapPage, PageSize).Cast<object>().Select(content => new PrintPreviewPage(content, pageSize)).ToArray();
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing.
        if (!disposedValue)
        {
            if (disposing)
            {
                Disposable.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
