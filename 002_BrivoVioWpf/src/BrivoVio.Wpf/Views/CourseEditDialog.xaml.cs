/*
 * Hosts an editor view whose constructor subscribes to FitMapScaleRequestEvent on the UI thread.
 * The handler shrinks the view model's MapScale so the requested size fits the scroll viewer
 * viewport; it never enlarges the map.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrivoVio.Wpf.Message;
using BrivoVio.Wpf.ViewModels;
using Prism.Events;

namespace BrivoVio.Wpf.Views
{
    public partial class CourseEditDialog
    {
        public CourseEditDialog(IEventAggregator eventAggregator)
        {
            InitializeComponent();

            eventAggregator.GetEvent<FitMapScaleRequestEvent>().Subscribe(x =>
            {
                // Requests are ignored unless the DataContext implements IScalable.
                if (DataContext is not IScalable scalable) return;
                var scaleX = courseScrollViewer.ViewportWidth / x.Width;
                var scaleY = courseScrollViewer.ViewportHeight / x.Height;
                // Nothing changes when the content already fits both ways; for a 1600×900 request
                // in an 800×600 viewport the scales are 0.5 and 0.667, so MapScale becomes 0.5.
                if (!(scaleX <= 1) && !(scaleY <= 1)) return;
                scalable.MapScale.Value = Math.Min(scaleX, scaleY);
            }
            , ThreadOption.UIThread);
        }
    }
}
