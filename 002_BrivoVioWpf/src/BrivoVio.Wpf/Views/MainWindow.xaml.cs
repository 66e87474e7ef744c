/*
 * Code-behind for the main window. It handles the custom title-bar buttons and the padding used
 * while maximized. It also rebuilds the sector columns of two lap-data grid views whenever a
 * LapDataBindingUpdateEvent arrives through the Prism event aggregator. The subscription is made
 * before InitializeComponent runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Prism.Events;

namespace BrivoVio.Wpf.Views;

public partial class MainWindow : Window
{
    private readonly IEventAggregator _eventAggregator;

    public MainWindow(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
        _eventAggregator.GetEvent<PubSubEvent<Message.LapDataBindingUpdateEvent>>().Subscribe(UpdateLapDataBinding);
        InitializeComponent();
    }

    private void Window_StateChanged(object sender, EventArgs e)
    {
        // A maximized window gets a 9-pixel inset on the root border; any other state sets it back
        // to zero.
        RootBorder.Margin = WindowState == WindowState.Maximized ? new Thickness(9) : new Thickness(0);
    }

    private void WindowClose_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void WindowMinimize_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// Sector count last applied to both grid views. It starts at zero, so a first event with zero
    /// sectors changes nothing.
    /// </summary>
    private int bindingSectorCount = 0;

    private void UpdateLapDataBinding(Message.LapDataBindingUpdateEvent e)
    {
        // Columns are rebuilt only when the sector count differs from the last one applied;
        // repeated events with the same count return here.
        if (bindingSectorCount == e.SectorCount)
        {
            return;
        }
        UpdateLapDataBinding(Data1LapGridView, data1ListView, e.SectorCount);
        UpdateLapDataBinding(Data2LapGridView, data2ListView, e.SectorCount);
        bindingSectorCount = e.SectorCount;
    }

    private void UpdateLapDataBinding(GridView gridView, ListView listView, int count)
    {
        // Keeps the first six columns and removes every later one, so each call replaces the old
        // sector columns instead of adding to them.
        gridView.Columns.Skip(6).ToList().ForEach(x => gridView.Columns.Remove(x));
        // Looked up once per rebuild and shared by every new sector cell.
        var lapMarkStyle = listView.FindResource("LapMarkStyle");
        for (int i = 0; i < count; ++i)
        {
            DataTemplate dt = new()
            {
            };

            FrameworkElementFactory fef = new(typeof(TextBlock));
            // Each cell's DataContext is the row's Sectors[i] element, and its text is that
            // element's FormattedTime. For example, a count of 3 gives columns bound to
            // Sectors[0], Sectors[1] and Sectors[2], and their headers format the resource string
            // with (0,1), (1,2) and (2,3).
            fef.SetBinding(DataContextProperty, new Binding($"Sectors[{i}]"));
            fef.SetBinding(TextBlock.TextProperty, new Binding($"FormattedTime"));
            fef.SetValue(StyleProperty, lapMarkStyle);
            dt.VisualTree = fef;
            GridViewColumn c = new()
            {
                Header = "  " + string.Format(CultureInfo.InvariantCulture, Properties.Resources.Sector_1_, i, i+1) + "  ",
                CellTemplate = dt
            };
            gridView.Columns.Add(c);
        }
    }

    private void WindowMaximize_Click(object sender, RoutedEventArgs e)
    {
        // Any state other than Maximized switches to Maximized; Maximized goes back to Normal.
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }
}
