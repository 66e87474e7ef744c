/*
 * Main window view model that ties the shared container of videos, GPS tracks and course data to
 * the window's bindings, commands and dialogs. In the constructor, read-only properties are
 * derived from the container's observables, and every command's enabled state is a mix of data
 * availability and IsIdle. The video-open methods set IsBusy for the duration of a load, which
 * disables the data-driven commands until it ends. Most dialogs are shown modally through the
 * dialog service and get the container or copies of its course data. The course editor's OK result
 * is written back into the container, which then re-runs both analyses. Subscriptions gathered in
 * Disposable live until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Livet.Messaging;
using Livet.Messaging.IO;
using BrivoVio.Library.Course;
using BrivoVio.Library.Record;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.Properties;
using Prism.Common;
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace BrivoVio.Wpf.ViewModels;

public class MainWindowViewModel : BindableBase, IDisposable
{
	private readonly IDialogService _dialogService;

	private readonly OpenH264Helper _openH264Helper;

	private readonly ConfigService _configService;

	private bool disposedValue;

	/// <summary>
	/// Starts as the localized main window title; the setter raises PropertyChanged through
	/// SetProperty only when the value actually changes.
	/// </summary>
	private string _title = Resources.MainWindowTitle;

	public string Title
	{
		get
		{
			return _title;
		}
		set
		{
			SetProperty(ref _title, value);
		}
	}

	public ReadOnlyReactivePropertySlim<string> CourseName { get; set; }

	public ReadOnlyReactivePropertySlim<int> SectorCount { get; set; }

	public ReadOnlyReactivePropertySlim<string> FormattedData1Date { get; set; }

	public ReadOnlyReactivePropertySlim<string> FormattedData2Date { get; set; }

	/// <summary>
	/// While true, IsIdle is false, so every command gated on IsIdle is disabled, including Config,
	/// course edit, export, graph, clear and print.
	/// </summary>
	public ReactivePropertySlim<bool> IsBusy { get; } = new ReactivePropertySlim<bool>();


	public ReactiveProperty<string> ProgressMessage { get; } = new ReactiveProperty<string>(string.Empty);


	public ReactivePropertySlim<double> Video1HeightRatio { get; }

	public ReactivePropertySlim<double> Video2HeightRatio { get; }

	public BrivoVioContainer BrivoVioContainer { get; }

	public Config Config => _configService.Config;

	public ReactiveCommand OpenCourseEditCommand { get; }

	public ReactiveCommand OpenMovieExportCommand { get; }

	public ReactiveCommand OpenConfigCommand { get; }

	public ReactiveCommand OpenGraphCommand { get; }

	public ReactiveCommand ClearVideo1Command { get; }

	public ReactiveCommand ClearVideo2Command { get; }

	public ReactiveCommand<string> PrintLap1Command { get; }

	public ReactiveCommand<string> PrintLap2Command { get; }

	public ReactiveCommand OpenManualCommand { get; }

	public ReadOnlyReactivePropertySlim<bool> IsIdle { get; }

	/// <summary>
	/// Collects the subscriptions and derived properties made in the constructor so that one
	/// Dispose call releases all of them.
	/// </summary>
	private System.Reactive.Disposables.CompositeDisposable Disposable { get; } = new System.Reactive.Disposables.CompositeDisposable();


	public MainWindowViewModel(BrivoVioContainer brivoVioContainer, IDialogService dialogService, OpenH264Helper openH264Helper, ConfigService configService)
	{
		BrivoVioContainer = brivoVioContainer;
		_configService = configService;
		// Inverts IsBusy so it can be combined directly with the data conditions in the command
		// gates below.
		IsIdle = IsBusy.Select((bool x) => !x).ToReadOnlyReactivePropertySlim();
		Video1HeightRatio = new ReactivePropertySlim<double>(_configService.Config.Video1HeightRate);
		Video2HeightRatio = new ReactivePropertySlim<double>(_configService.Config.Video2HeightRate);
		// CombineLatest emits the pair whenever either ratio changes, and Throttle waits for 500
		// ms with no new change before saving. For example, several rapid splitter moves lead to
		// only one Save with the final pair of ratios.
		Video1HeightRatio.CombineLatest(Video2HeightRatio, (double v1, double v2) => new
		{
			v1,
			v2
		}).Throttle(TimeSpan.FromMilliseconds(500.0)).Subscribe(pair =>
		{
			_configService.Config.Video1HeightRate = pair.v1;
			_configService.Config.Video2HeightRate = pair.v2;
			_configService.Save();
		}).AddTo(Disposable);
		// Blank or whitespace names fall back to the "not selected" text, which is also the value
		// shown before the first push arrives.
		CourseName = (from x in BrivoVioContainer.Course.Value.ObserveProperty((CourseComposite x) => x.DisplayCourseName, isPushCurrentValueAtFirst: true)
			select string.IsNullOrWhiteSpace(x) ? Resources.NotSelected : x).ToReadOnlyReactivePropertySlim(Resources.NotSelected).AddTo(Disposable);
		// A missing sector definition gives 0 rather than throwing.
		SectorCount = (from x in BrivoVioContainer.Course.Value.ObserveProperty((CourseComposite x) => x.CourseSector)
			select x?.IncludeSectorCount ?? 0).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
		// Shows the local short date ("d" format in the current culture) of the first GPS record.
		// An empty track produces a null date, which gives an empty string.
		FormattedData1Date = (from x in BrivoVioContainer.GpsMain
			select x.FirstOrDefault()?.Date.ToLocalTime()).Select((DateTimeOffset? x) => x.HasValue ? x.Value.ToString("d", CultureInfo.CurrentCulture) : "").ToReadOnlyReactivePropertySlim(string.Empty).AddTo(Disposable);
		FormattedData2Date = (from x in BrivoVioContainer.GpsSub
			select x.FirstOrDefault()?.Date.ToLocalTime()).Select((DateTimeOffset? x) => x.HasValue ? x.Value.ToString("d", CultureInfo.CurrentCulture) : "").ToReadOnlyReactivePropertySlim(string.Empty).AddTo(Disposable);
		// Enabled only when the main track has at least one record and no load is running.
		// Starting from false keeps the command disabled until the observables report otherwise.
		OpenCourseEditCommand = new ReactiveCommand(BrivoVioContainer.GpsMain.Select((BrivoVio.Library.Gps.GprmcCollection x) => x.Count >= 1)
			.CombineLatest(IsIdle, (bool x, bool y) => x & y), initialValue: false);
		OpenCourseEditCommand.Subscribe(OpenCourseEdit).AddTo(Disposable);
		// Export and graph both require at least one analyzed lap on the main track, rather than
		// just raw GPS data.
		OpenMovieExportCommand = new ReactiveCommand(BrivoVioContainer.GpsMainAnalyzed.Select((IReadOnlyList<Lap> x) => x.Count >= 1)
			.CombineLatest(IsIdle, (bool x, bool y) => x & y), initialValue: false);
		OpenMovieExportCommand.Subscribe(OpenMovieExport).AddTo(Disposable);
		OpenGraphCommand = new ReactiveCommand(BrivoVioContainer.GpsMainAnalyzed.Select((IReadOnlyList<Lap> x) => x.Count >= 1)
			.CombineLatest(IsIdle, (bool x, bool y) => x & y), initialValue: false);
		OpenGraphCommand.Subscribe(OpenGraph).AddTo(Disposable);
		(OpenConfigCommand = new ReactiveCommand(IsIdle, initialValue: true)).Subscribe(delegate
		{
			// ShowDialog is modal and the result is not inspected. Raising the Config change
			// afterwards makes bindings re-read the settings edited in the dialog.
			IDialogResult result = null;
			_dialogService?.ShowDialog("GlobalConfigDialog", new DialogParameters(), delegate(IDialogResult args)
			{
				result = args;
			});
			RaisePropertyChanged(nameof(Config));
		});
		// The clear and print commands start enabled (initialValue true) until the first track
		// count and IsIdle values arrive.
		ClearVideo1Command = new ReactiveCommand(BrivoVioContainer.GpsMain.Select((BrivoVio.Library.Gps.GprmcCollection x) => x.Count >= 1)
			.CombineLatest(IsIdle, (bool x, bool y) => x & y), initialValue: true);
		ClearVideo1Command.Subscribe(brivoVioContainer.ClearVideo1).AddTo(Disposable);
		ClearVideo2Command = new ReactiveCommand(BrivoVioContainer.GpsSub.Select((BrivoVio.Library.Gps.GprmcCollection x) => x.Count >= 1)
			.CombineLatest(IsIdle, (bool x, bool y) => x & y), initialValue: true);
		ClearVideo2Command.Subscribe(brivoVioContainer.ClearVideo2).AddTo(Disposable);
		// The command parameter is the track index string, which is passed unchanged to OpenPrint.
		PrintLap1Command = new ReactiveCommand<string>(BrivoVioContainer.GpsMain.Select((BrivoVio.Library.Gps.GprmcCollection x) => x.Count >= 1)
			.CombineLatest(IsIdle, (bool x, bool y) => x & y), initialValue: true);
		PrintLap1Command.Subscribe(OpenPrint).AddTo(Disposable);
		PrintLap2Command = new ReactiveCommand<string>(BrivoVioContainer.GpsSub.Select((BrivoVio.Library.Gps.GprmcCollection x) => x.Count >= 1)
			.CombineLatest(IsIdle, (bool x, bool y) => x & y), initialValue: true);
		PrintLap2Command.Subscribe(OpenPrint).AddTo(Disposable);
		OpenManualCommand = new ReactiveCommand();
		OpenManualCommand.Subscribe(delegate
		{
			try
			{
				// UseShellExecute lets the shell open the manual path with its associated
				// application. Any failure to start it is shown in an error message box instead of
				// being propagated.
				System.Diagnostics.Process.Start(new ProcessStartInfo(Resources.ManualFilePath)
				{
					UseShellExecute = true
				});
			}
			catch (Exception ex)
			{
				BrivoVioContainer.MessageBoxMessenger.Raise(new InformationMessage(ex.Message, Resources.MainWindowTitle, MessageBoxImage.Hand, "BasicMessage"));
			}
		});
		_dialogService = dialogService;
		_openH264Helper = openH264Helper;
	}

	/// <summary>
	/// This is async void because it is invoked as a file-selection message handler. A cancelled
	/// picker gives a null or empty Response, and the method returns without touching the busy
	/// state.
	/// </summary>
	public async void OpenVideo1(OpeningFileSelectionMessage message)
	{
		if (message.Response == null || message.Response.Length < 1)
		{
			return;
		}
		IsBusy.Value = true;
		ProgressMessage.Value = string.Format(CultureInfo.InvariantCulture, Resources.Opening__0_____, Path.GetFileName(message.Response[0]));
		// Progress text from the loader replaces the "Opening…" message. The await continues on
		// the captured context so that IsBusy and the dialog below run on the original thread.
		RequestAction action = await BrivoVioContainer.OpenVideo1(message.Response[0], delegate(string x)
		{
			ProgressMessage.Value = x;
		}).ConfigureAwait(continueOnCapturedContext: true);
		IsBusy.Value = false;
		// The loader can ask for the course editor when the newly loaded data needs a course
		// definition.
		if (action == RequestAction.ShowCourseEditDialog)
		{
			OpenCourseEdit();
		}
	}

	public async void OpenVideo2(OpeningFileSelectionMessage message)
	{
		if (message.Response == null || message.Response.Length < 1)
		{
			return;
		}
		IsBusy.Value = true;
		ProgressMessage.Value = string.Format(CultureInfo.InvariantCulture, Resources.Opening__0_____, Path.GetFileName(message.Response[0]));
		// Same flow as OpenVideo1, except that no progress callback is passed, so the "Opening…"
		// text stays until the load ends.
		RequestAction action = await BrivoVioContainer.OpenVideo2(message.Response[0]).ConfigureAwait(continueOnCapturedContext: true);
		IsBusy.Value = false;
		if (action == RequestAction.ShowCourseEditDialog)
		{
			OpenCourseEdit();
		}
	}

	/// <summary>
	/// Line and sector are passed as deep copies, so edits made in the dialog reach the live course
	/// only through the OK branch below.
	/// </summary>
	public void OpenCourseEdit()
	{
		IDialogResult result = null;
		DialogParameters dialogParameters = new DialogParameters();
		dialogParameters.Add("CourseLine", BrivoVioContainer.Course.Value.CourseLine?.DeepCopy());
		dialogParameters.Add("CourseSector", BrivoVioContainer.Course.Value.CourseSector?.DeepCopy());
		dialogParameters.Add("SelectedCoursePreset", BrivoVioContainer.Course.Value.SelectedCoursePreset);
		dialogParameters.Add("NearUserDefinedControlLines", BrivoVioContainer.Course.Value.NearUserDefinedControlLines);
		dialogParameters.Add("NearUserDefinedSectorLines", BrivoVioContainer.Course.Value.NearUserDefinedSectorLines);
		dialogParameters.Add("GpsMain", BrivoVioContainer.GpsMain.Value);
		dialogParameters.Add("GpsSub", BrivoVioContainer.GpsSub.Value);
		// The preview lap is the first analyzed lap of the main track, falling back to the first
		// lap of the sub track, and null when neither track has any laps.
		dialogParameters.Add("Lap", BrivoVioContainer.GpsMainAnalyzed.Value.FirstOrDefault() ?? BrivoVioContainer.GpsSubAnalyzed.Value.FirstOrDefault());
		dialogParameters.Add("Line1Transform", BrivoVioContainer.GpsMainTransform.Value);
		dialogParameters.Add("Line2Transform", BrivoVioContainer.GpsSubTransform.Value);
		_dialogService.ShowDialog("CourseEditDialog", dialogParameters, delegate(IDialogResult args)
		{
			result = args;
		});
		// Closing the dialog any other way than OK leaves the course and transforms untouched.
		if (result == null || result.Result != ButtonResult.OK)
		{
			return;
		}
		// Line, sector and both transforms are all assigned before the two analysis updates run,
		// so both analyses are recomputed with the new course geometry.
		BrivoVioContainer.Course.Value.CourseLine = result.Parameters.GetValue<CourseControlLine>("CourseControlLine");
		BrivoVioContainer.Course.Value.CourseSector = result.Parameters.GetValue<CourseSector>("CourseSector");
		BrivoVioContainer.GpsMainTransform.Value = result.Parameters.GetValue<Point>("Line1Transform");
		BrivoVioContainer.GpsSubTransform.Value = result.Parameters.GetValue<Point>("Line2Transform");
		BrivoVioContainer.UpdateGpsMainAnalyzedData();
		BrivoVioContainer.UpdateSubAnalyzedData();
	}

	public void OpenMovieExport()
	{
		// When the codec is missing, the user is informed and the install runs synchronously here;
		// the export dialog opens only after a successful install.
		if (!_openH264Helper.IsInstalled())
		{
			BrivoVioContainer.MessageBoxMessenger.Raise(new InformationMessage(Resources.Install_the_video_features__Administrator_privileges_and_an_Internet_connection_are_required_ + "\n" + Resources.You_can_uninstall_this_feature_from_the_configuration_ + "\n\nLicense:\nOpenH264 Video Codec provided by Cisco Systems, Inc.", Resources.ExportVideo, MessageBoxImage.Asterisk, "BasicMessage"));
			Task<bool> task = _openH264Helper.InstallAsync();
			task.Wait();
			if (!task.Result)
			{
				ConfirmationMessage confirmationMessage = new ConfirmationMessage(Resources.Failed_to_setup_the_files_required_for_the_video_function_, Resources.ExportVideo, MessageBoxImage.Hand, MessageBoxButton.YesNo, "ConfirmMessage");
				BrivoVioContainer.MessageBoxMessenger.Raise(confirmationMessage);
				// Yes retries the whole method, including the install, while No or a null response
				// abandons the export.
				if (confirmationMessage.Response ?? false)
				{
					OpenMovieExport();
				}
				return;
			}
		}
		IDialogResult result = null;
		DialogParameters dialogParameters = new DialogParameters();
		dialogParameters.Add("BrivoVioContainer", BrivoVioContainer);
		_dialogService.ShowDialog("MovieExportDialog", dialogParameters, delegate(IDialogResult args)
		{
			result = args;
		});
	}

	public void OpenGraph()
	{
		IDialogResult result = null;
		DialogParameters dialogParameters = new DialogParameters();
		dialogParameters.Add("BrivoVioContainer", BrivoVioContainer);
		_dialogService.ShowDialog("GraphDialog", dialogParameters, delegate(IDialogResult args)
		{
			result = args;
		});
	}

	public void OpenPrint(string index)
	{
		// "0" selects the main track's laps, and any other value selects the sub track's. When the
		// chosen track has no laps, nothing is shown.
		IReadOnlyList<Lap> laps = ((index == "0") ? BrivoVioContainer.GpsMainAnalyzed.Value : BrivoVioContainer.GpsSubAnalyzed.Value);
		if (laps.Count <= 0)
		{
			return;
		}
		IDialogResult result = null;
		DialogParameters dialogParameters = new DialogParameters();
		dialogParameters.Add("BrivoVioContainer", BrivoVioContainer);
		// The same string is parsed as an integer for the dialog, so it must be numeric; for
		// example, "1" selects the sub track and passes 1.
		dialogParameters.Add("Index", int.Parse(index, CultureInfo.InvariantCulture));
		_dialogService.ShowDialog("LapPrintDialog", dialogParameters, delegate(IDialogResult args)
		{
			result = args;
		});
	}

	/// <summary>
	/// The disposedValue flag makes repeated calls no-ops. Subscriptions are released only on the
	/// explicit disposing path, not from a finalizer.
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
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
