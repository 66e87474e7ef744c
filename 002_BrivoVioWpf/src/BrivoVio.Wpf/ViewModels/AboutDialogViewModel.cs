/*
 * Backs the About dialog: it shows the file version of the running assembly and closes with an OK
 * result when OkCommand runs.
 */
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reflection;

namespace BrivoVio.Wpf.ViewModels;
public class AboutDialogViewModel : BindableBase, IDialogAware,IDisposable
{
	private bool disposedValue;

	public string Title => Properties.Resources.About;
	public DialogCloseListener RequestClose { get; }

	public ReactiveCommand OkCommand { get; } = new();
	public ReactivePropertySlim<string> VersionText { get; } = new(string.Empty);
	CompositeDisposable Disposable { get; } = new();

	public AboutDialogViewModel()
	{
		OkCommand.Subscribe(_ => RequestClose.Invoke(new DialogResult(ButtonResult.OK)));
		// Reads the version resource of the assembly file on disk; when it carries no file
		// version, "(Unknown)" is shown instead.
		var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
		VersionText.Value = versionInfo.FileVersion ?? "(Unknown)";
	}

	public bool CanCloseDialog() => true;

	public void OnDialogClosed()
	{
	}
	public void OnDialogOpened(IDialogParameters parameters)
	{
	}
	/// <summary>
	/// The standard dispose pattern: the guard flag makes repeated calls harmless, and the owned
	/// subscriptions are released only on an explicit Dispose.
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
