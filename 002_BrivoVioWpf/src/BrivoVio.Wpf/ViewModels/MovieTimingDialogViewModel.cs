/*
 * Drives a dialog that plays two videos side by side so the user can pick a start time in each.
 * Opening the dialog and every playback command send open or control messages through the event
 * aggregator, each tagged with player index 0 or 1. Closing takes two steps. OK or Cancel stores a
 * pending result and publishes a region-closing event. The dialog then closes only after a
 * MediaPlayerDisposedEvent arrives, which replays the stored result. CanCloseRequest disables both
 * buttons while either video is playing or loading, or while the player is being disposed.
 */
using System.Globalization;
using BrivoVio.Wpf.Message;
using Prism.Events;
using Prism.Mvvm;
using Prism.Dialogs;
using Microsoft.Win32;
using System.Windows;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace BrivoVio.Wpf.ViewModels;
public class MovieTimingDialogViewModel : BindableBase, IDialogAware,IDisposable
{
	private readonly IEventAggregator _eventAggregator;
	private bool disposedValue;

	public string Title => Properties.Resources.Adjust_start_line;
	public DialogCloseListener RequestClose { get; }

	public ReactivePropertySlim<string> Video1Path { get; set; } = new(string.Empty);
	public ReactivePropertySlim<string> Video2Path { get; set; } = new(string.Empty);

	public ReadOnlyReactivePropertySlim<bool> Video2Loaded { get; set; }

	public ReactivePropertySlim<bool> IsMediaPlayerDisposed { get; } = new(false);
	public ReactivePropertySlim<bool> IsMediaPlayerDisposing { get; } = new(false);

	public ReactivePropertySlim<long> Video1CurrentTime { get; set; } = new(0);
	public ReactivePropertySlim<long> Video2CurrentTime { get; set; } = new(0);

	public ReadOnlyReactivePropertySlim<string> Video1CurrentTimeDisplayValue { get; }
	public ReadOnlyReactivePropertySlim<string> Video2CurrentTimeDisplayValue { get; }


	public ReactivePropertySlim<bool> IsVideo1Playing { get; set; } = new(false);
	public ReactivePropertySlim<bool> IsVideo2Playing { get; set; } = new(false);
	public ReactivePropertySlim<bool> IsVideo1Loading { get; set; } = new(false);
	public ReactivePropertySlim<bool> IsVideo2Loading { get; set; } = new(false);

	/// <summary>
	/// VideoPanelが左右に表示されるかどうかのフラグ
	/// </summary>
	public ReadOnlyReactivePropertySlim<double> Video2PanelWidth { get; set; }

	public ReadOnlyReactivePropertySlim<bool> CanCloseRequest { get; set; }

	// Controls
	public ReactiveCommand OkCommand { get; private set; }
	public ReactiveCommand CancelCommand { get; private set; }
	public ReactiveCommand<string> PlayPauseCommand { get; private set; } = new();
	public ReactiveCommand<string> NextFrameCommand { get; private set; } = new();
	public ReactiveCommand<string> ReverseCommand { get; private set; } = new();
	public ReactiveCommand<string> ForwardCommand { get; private set; } = new();
	public ReactiveCommand<string> ReverseFrameCommand { get; private set; } = new();
	public ReactiveCommand Video1PlayCommand { get; private set; } = new();
	public ReactiveCommand Video1StopCommand { get; private set; } = new();
	public ReactiveCommand Video2PlayCommand { get; private set; } = new();
	public ReactiveCommand Video2StopCommand { get; private set; } = new();
	/// <summary>Viewの非表示時にDisposeする</summary>
	CompositeDisposable Disposable { get; } = new();
	ReactivePropertySlim<DialogResult> PendingDialogResult { get; } = new();

	public MovieTimingDialogViewModel(IEventAggregator eventAggregator)
	{
		_eventAggregator = eventAggregator;
		// The command parameter is the player index, parsed with the invariant culture, so "1"
		// targets the second video; a non-numeric parameter makes int.Parse throw.
		PlayPauseCommand.Subscribe(x => _eventAggregator.GetEvent<VlcMediaControlEvent>().Publish(new VlcMediaControl(int.Parse(x, CultureInfo.InvariantCulture), Message.VlcMediaControl.Control.PlayPause)));
		NextFrameCommand.Subscribe(x => _eventAggregator.GetEvent<VlcMediaControlEvent>().Publish(new VlcMediaControl(int.Parse(x, CultureInfo.InvariantCulture), Message.VlcMediaControl.Control.ForwardFrame)));
		ReverseCommand.Subscribe(x => _eventAggregator.GetEvent<VlcMediaControlEvent>().Publish(new VlcMediaControl(int.Parse(x, CultureInfo.InvariantCulture), Message.VlcMediaControl.Control.FastReverse)));
		ForwardCommand.Subscribe(x => _eventAggregator.GetEvent<VlcMediaControlEvent>().Publish(new VlcMediaControl(int.Parse(x, CultureInfo.InvariantCulture), Message.VlcMediaControl.Control.FastForward)));
		ReverseFrameCommand.Subscribe(x => _eventAggregator.GetEvent<VlcMediaControlEvent>().Publish(new VlcMediaControl(int.Parse(x, CultureInfo.InvariantCulture), Message.VlcMediaControl.Control.ReverseFrame)));

		// The second video counts as loaded when its path is not blank, and its panel width
		// follows as 1.0 or 0.0.
		Video2Loaded = Video2Path.Select(x => !string.IsNullOrWhiteSpace(x)).ToReadOnlyReactivePropertySlim().AddTo(Disposable);
		Video2PanelWidth = Video2Loaded.Select(x => x ? 1.0 : 0.0).ToReadOnlyReactivePropertySlim().AddTo(Disposable);

		// Merge serves only as a trigger: any change of the five flags reruns Select, which reads
		// every current value again and recomputes the whole conjunction.
		CanCloseRequest = IsVideo1Playing
			.Merge(IsVideo2Playing)
			.Merge(IsVideo1Loading)
			.Merge(IsVideo2Loading)
			.Merge(IsMediaPlayerDisposing)
			.Select(_ => !IsVideo1Playing.Value && !IsVideo2Playing.Value && !IsVideo1Loading.Value && !IsVideo2Loading.Value && !IsMediaPlayerDisposing.Value)
			.ToReadOnlyReactivePropertySlim().AddTo(Disposable);

		OkCommand = new(CanCloseRequest);
		// Player positions in milliseconds become TimeSpans, e.g. 83500 becomes 00:01:23.5. They
		// are returned under the same keys that OnDialogOpened reads the start times from.
		OkCommand.Subscribe(_ =>
		{
			var d = new DialogParameters{
				{ "MainVideoStartTime", TimeSpan.FromMilliseconds(Video1CurrentTime.Value) },
				{ "SubVideoStartTime", TimeSpan.FromMilliseconds(Video2CurrentTime.Value) }
			};
			RequestSafetyClose(new(ButtonResult.OK){ Parameters = d });
		}).AddTo(Disposable);

		// Cancel returns empty parameters but still goes through RequestSafetyClose, so the player
		// is disposed before the dialog closes.
		CancelCommand = new(CanCloseRequest);
		CancelCommand.Subscribe(_ =>
		{
			var d = new DialogParameters();
			RequestSafetyClose(new(ButtonResult.Cancel) { Parameters = d });
		}).AddTo(Disposable);


		// Sample passes on the latest position at most once every 200 ms, and only if it changed,
		// which keeps frequent updates from flooding the display. For example, 3723045 ms is
		// formatted as "01:02:03.045".
		Video1CurrentTimeDisplayValue = Video1CurrentTime.Sample(TimeSpan.FromMilliseconds(200)).Select(x => TimeSpan.FromMilliseconds(x).ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture)).ToReadOnlyReactivePropertySlim("00:00:00.000");
		Video2CurrentTimeDisplayValue = Video2CurrentTime.Sample(TimeSpan.FromMilliseconds(200)).Select(x => TimeSpan.FromMilliseconds(x).ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture)).ToReadOnlyReactivePropertySlim("00:00:00.000");

		// When the player reports it is disposed, the flags are updated. Any result stored by
		// RequestSafetyClose is then replayed, and this time it closes at once because
		// IsMediaPlayerDisposed is now true.
		_eventAggregator.GetEvent<MediaPlayerDisposedEvent>().Subscribe(() =>
		{
			IsMediaPlayerDisposed.Value = true;
			IsMediaPlayerDisposing.Value = false;
			if (PendingDialogResult.Value is not null)
			{
				RequestSafetyClose(PendingDialogResult.Value);
			}
		});
	}

	/// <summary>
	/// The host may close the dialog only after the media player has reported its disposal.
	/// </summary>
	public bool CanCloseDialog() => IsMediaPlayerDisposed.Value;

	public void OnDialogClosed()
	{
		_eventAggregator.GetEvent<VlcRegionClosingEvent>().Publish(0);
	}

	/// <summary>
	/// Async void, so the dialog host does not wait for it. The second open message is published
	/// 500 ms after the first.
	/// </summary>
	public async void OnDialogOpened(IDialogParameters parameters)
	{
		Video1Path.Value = parameters.GetValue<string>("MainVideoPath");
		Video2Path.Value = parameters.GetValue<string>("SubVideoPath");
		_eventAggregator.GetEvent<VlcMediaOpenEvent>().Publish(new VlcMediaOpen(0, Video1Path.Value, parameters.GetValue<TimeSpan>("MainVideoStartTime")));
		await Task.Delay(500);
		_eventAggregator.GetEvent<VlcMediaOpenEvent>().Publish(new VlcMediaOpen(1, Video2Path.Value, parameters.GetValue<TimeSpan>("SubVideoStartTime")));
	}

	/// <summary>
	/// Stores the result first, so the disposed-event handler can find it later. If the player is
	/// already gone, the dialog closes now. Otherwise the dialog marks disposing, which disables OK
	/// and Cancel, and asks the region to close.
	/// </summary>
	private void RequestSafetyClose(DialogResult dialogResult)
	{
		PendingDialogResult.Value = dialogResult;
		if (IsMediaPlayerDisposed.Value)
		{
			RequestClose.Invoke(PendingDialogResult.Value);
		}
		else
		{
			IsMediaPlayerDisposing.Value = true;
			_eventAggregator.GetEvent<VlcRegionClosingEvent>().Publish(0);
		}
	}

	/// <summary>
	/// Disposing releases the reactive properties and command subscriptions gathered in Disposable;
	/// the guard flag makes repeated calls harmless.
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
