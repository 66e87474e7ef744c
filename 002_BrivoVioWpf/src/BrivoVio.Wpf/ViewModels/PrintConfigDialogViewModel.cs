/*
 * Lets the user choose a printer, paper size, orientation and output color. On opening, it lists
 * the local print queues and selects the default one. Each printer selection then queries that
 * printer's capabilities, preselects ISO A4 and the first color mode, and shows a connecting flag
 * meanwhile. OK, which is enabled only while a media size is set, returns all four choices as
 * dialog parameters.
 */
using System.Printing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DotNetKit.Wpf.Printing.Demo.Printing;
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;

namespace BrivoVio.Wpf.ViewModels;
public class PrintConfigDialogViewModel : BindableBase, IDialogAware,IDisposable
{
	private bool disposedValue;

	public string Title => Properties.Resources.Print_options;
	public DialogCloseListener RequestClose { get; }

	public ReactiveCommand OkCommand { get; }

	public ReactivePropertySlim<IReadOnlyList<Printer>> Printers { get; } = new(Array.Empty<Printer>());
	public ReactivePropertySlim<Printer?> SelectedPrinter { get; } = new();
	public ReactivePropertySlim<IReadOnlyList<PageMediaSize>> MediaSizeSuggests { get; } = new(Array.Empty<PageMediaSize>());
	public ReactivePropertySlim<PageMediaSize?> MediaSize { get; } = new();
	public ReactivePropertySlim<bool> IsPrinterConnecting { get; } = new(false);

	public ReactivePropertySlim<bool> IsLandscape { get; } = new(false);

	public ReactivePropertySlim<IReadOnlyList<LocalizedColor>> OutputColorSuggests { get; } = new([]);
	public ReactivePropertySlim<LocalizedColor?> SelectedOutputColor { get; } = new();
	CompositeDisposable Disposable { get; } = new();

	public PrintConfigDialogViewModel()
	{
		// Selecting a printer clears MediaSize first, so OK stays disabled during the capability
		// query. It also stays disabled when the printer offers no ISO A4 size, until the user
		// picks a size.
		OkCommand = MediaSize.Select(x => x is not null).ToReactiveCommand();
		OkCommand.Subscribe(_ => {
			RequestClose.Invoke(new DialogResult(ButtonResult.OK) {
				Parameters = new DialogParameters {
					{ "SelectedPrinter", SelectedPrinter.Value },
					{ "MediaSize", MediaSize.Value },
					{ "IsLandscape", IsLandscape.Value },
					{ "SelectedOutputColor", SelectedOutputColor.Value },
				}
			});
		});
		// The old suggestions are cleared before the query, so sizes from the previously selected
		// printer are never offered with the new one. A null selection stops there.
		SelectedPrinter.Subscribe(async (Printer? x) =>
		{
			MediaSize.Value = null;
			MediaSizeSuggests.Value = Array.Empty<PageMediaSize>();
			if (x == null)
			{
				return;
			}
			IsPrinterConnecting.Value = true;
			//「接続中…」の表示が見えるように0.1秒待機
			await Task.Delay(100).ConfigureAwait(true);
			try
			{
				MediaSizeSuggests.Value = x!.GetPageMediaSizeCapability();
				MediaSize.Value = MediaSizeSuggests.Value.FirstOrDefault(a => a.PageMediaSizeName == PageMediaSizeName.ISOA4);

				OutputColorSuggests.Value = x.GetOutputColorCapability().Select(d => new LocalizedColor(d.ToString(), d)).ToList();
				// If the printer reports no color modes, indexing [0] throws, and the catch
				// empties both suggestion lists.
				SelectedOutputColor.Value = OutputColorSuggests.Value[0];
			}
			catch (Exception)
			{
				MediaSizeSuggests.Value = Array.Empty<PageMediaSize>();
				OutputColorSuggests.Value = Array.Empty<LocalizedColor>();
			}
			IsPrinterConnecting.Value = false;
		});
	}

	public bool CanCloseDialog() => true;

	public void OnDialogClosed()
	{
	}
	/// <summary>
	/// Finds the default queue by name. For example, with queues [A, B, C] and default B it returns
	/// 1. With no default, or no match, it falls back to 0, and with no queues it returns -1.
	/// </summary>
	private static int DefaultIndex(PrintQueue[] queues, PrintQueue? defaultPrintQueue)
	{
		if (defaultPrintQueue is not null)
		{
			for (int i = 0; i < queues.Length; ++i)
			{
				if (queues[i].Name == defaultPrintQueue.Name)
				{
					return i;
				}
			}
		}
		return queues.Length == 0 ? -1 : 0;
	}

	public void OnDialogOpened(IDialogParameters parameters)
	{
		SetDefaultPrinter();
	}

	void SetDefaultPrinter()
	{
		// Printers is built from the same queues collection as the array, so defaultIndex picks
		// the matching entry. Setting SelectedPrinter starts the capability query above.
		using var ps = new LocalPrintServer();
		using var queues = ps.GetPrintQueues();
		var defaultIndex = DefaultIndex(queues.Cast<PrintQueue>().ToArray(), ps.DefaultPrintQueue);
		Printers.Value = queues.Select(x => new Printer(x)).ToList();
		if (defaultIndex >= 0)
		{
			SelectedPrinter.Value = Printers.Value[defaultIndex];
		}
	}
	/// <summary>
	/// Standard dispose pattern; the flag makes a second call do nothing.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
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
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
