/*
 * User control holding two media players, Vlc1 and Vlc2, which are driven through Prism events.
 * Control events and seek events go to a player. Open events load media into the player chosen by
 * VideoIndex. A closing event tears both players down. Teardown first replaces the players with a
 * disposing message, then destroys them in order, then publishes MediaPlayerDisposedEvent. The
 * parameterless constructor leaves the aggregator null and subscribes to nothing, so only the
 * two-argument constructor produces a view that responds to events.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using Prism.Navigation;
using BrivoVio.Library.Common;

namespace BrivoVio.Wpf.Views;

public partial class MovieTimingDialog : UserControl, IDestructible
{
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Checked and set before the first await in the closing handler, so a later closing event
    /// returns at once instead of starting teardown again.
    /// </summary>
    private bool isDisposing = false;

    public MovieTimingDialog()
    {
        _eventAggregator = null;
        InitializeComponent();
    }

    public MovieTimingDialog(MediaFileHelperOption? options, IEventAggregator eventAggregator) : this()
    {
        _eventAggregator = eventAggregator;
        _eventAggregator.GetEvent<Message.VlcMediaControlEvent>().Subscribe(async x => await Operate(x).ConfigureAwait(false));
        _eventAggregator.GetEvent<Message.VlcMediaSeekControlEvent>().Subscribe(Seek1);
        _eventAggregator.GetEvent<Message.VlcRegionClosingEvent>().Subscribe(async _ =>
        {
            if (isDisposing == true)
            {
                return;
            }
            isDisposing = true;
            ShowDisposingMessage();
            await DestroyAsync();
            _eventAggregator?.GetEvent<Message.MediaPlayerDisposedEvent>().Publish();
        });
        _eventAggregator.GetEvent<Message.VlcMediaOpenEvent>().Subscribe(async x =>
        {
            // Index 0 loads into Vlc1 and index 1 into Vlc2; any other index loads nothing.
            if (x.VideoIndex == 0)
            {
                await Vlc1.LoadMedia(x.Path, x.Position, true).ConfigureAwait(false);
            }
            if (x.VideoIndex == 1)
            {
                await Vlc2.LoadMedia(x.Path, x.Position, true).ConfigureAwait(false);
            }
        });
    }

    private async Task Operate(Message.VlcMediaControl control)
    {
        // Any index other than 0 selects Vlc2. An operation matching none of the branches below
        // does nothing.
        var player = (control.Index == 0) ? Vlc1 : Vlc2;
        if (control.Operation == Message.VlcMediaControl.Control.PlayPause)
        {
            await player.PlayPause().ConfigureAwait(false);
        }
        else if (control.Operation == Message.VlcMediaControl.Control.ForwardFrame)
        {
            await player.NextFrame().ConfigureAwait(false);
        }
        else if (control.Operation == Message.VlcMediaControl.Control.FastReverse)
        {
            player.Reverse();
        }
        else if (control.Operation == Message.VlcMediaControl.Control.FastForward)
        {
            player.Forward();
        }
        else if (control.Operation == Message.VlcMediaControl.Control.ReverseFrame)
        {
            await player.PrevFrame().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Seek events act only on the first player.
    /// </summary>
    private void Seek1(TimeSpan time)
    {
        Vlc1?.Seek(time);
    }

    public async Task DestroyAsync()
    {
        // The players are destroyed one after the other, with a 100 ms pause between them. The
        // first two awaits resume on the captured context.
        await Vlc1.SafeDestroyAsync().ConfigureAwait(true);
        await Task.Delay(100).ConfigureAwait(true);
        await Vlc2.SafeDestroyAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Synchronous IDestructible entry point. It starts the async teardown and returns without
    /// waiting for it to finish.
    /// </summary>
    public void Destroy()
    {
        _ = DestroyAsync();
    }

    private void ShowDisposingMessage()
    {
        // Invoke blocks until the UI thread has hidden both players and shown the message, so it
        // works when called from a thread other than the UI thread.
        Dispatcher.Invoke(() =>

        {
            this.Vlc1.Visibility = Visibility.Collapsed;
            this.Vlc2.Visibility = Visibility.Collapsed;
            this.disposingMessageText.Visibility = Visibility.Visible;
        });
    }
}
