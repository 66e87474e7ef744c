/*
 * Custom-chrome window that Prism's dialog service can host as an IDialogWindow. The interface
 * members are implemented explicitly, and each one forwards to the matching Window member. Content
 * is sent to an inner content control, so dialog views appear inside the window's own frame
 * instead of replacing it. Result is a plain settable property for the dialog result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Prism.Dialogs;

namespace BrivoVio.Wpf.Views;

public partial class ModernDialogWindow : Window, IDialogWindow
{
    public IDialogResult Result { get; set; }

    /// <summary>
    /// Hides Window.Content with new. Only access through ModernDialogWindow or the interface
    /// reaches contentControl; setting Content through a plain Window reference replaces the whole
    /// visual tree.
    /// </summary>
    public new object? Content
    {
        get => this.contentControl.Content;
        set => this.contentControl.Content = value;
    }

    public ModernDialogWindow()
    {
        InitializeComponent();
    }

    private void Window_StateChanged(object sender, EventArgs e)
    {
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

    void IDialogWindow.Close()
    {
        this.Close();
    }

    Window? IDialogWindow.Owner
    {
        get => this.Owner;
        set => this.Owner = value;
    }

    void IDialogWindow.Show()
    {
        this.Show();
    }

    bool? IDialogWindow.ShowDialog()
    {
        return this.ShowDialog();
    }

    object? IDialogWindow.DataContext
    {
        get => this.DataContext;
        set => this.DataContext = value;
    }

    /// <summary>
    /// Event add and remove forward to the window's own events, so handlers attached through the
    /// interface fire on the ordinary Loaded, Closing and Closed events.
    /// </summary>
    event RoutedEventHandler IDialogWindow.Loaded
    {
        add { this.Loaded += value; }
        remove { this.Loaded -= value; }
    }

    event EventHandler IDialogWindow.Closed
    {
        add { this.Closed += value; }
        remove { this.Closed -= value; }
    }

    event CancelEventHandler IDialogWindow.Closing
    {
        add { this.Closing += value; }
        remove { this.Closing -= value; }
    }

    Style IDialogWindow.Style
    {
        get => this.Style;
        set => this.Style = value;
    }
}
