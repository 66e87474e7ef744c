// Stands in for Livet's file selection messages (package not served here): ask the view for file names to open or save.
using System.Windows;

namespace Livet.Messaging.IO;

/// <summary>Base of file selection messages; Response holds the chosen full paths, or null when cancelled.</summary>
public abstract class FileSelectionMessage : InteractionMessage
{
    public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
        nameof(Filter), typeof(string), typeof(FileSelectionMessage), new PropertyMetadata(null));

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(FileSelectionMessage), new PropertyMetadata(null));

    /// <summary>A file dialog filter such as "Videos|*.mp4;*.mov|All files|*.*".</summary>
    public string Filter
    {
        get => (string)GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>The view's answer; a plain property so it can be set on a frozen message.</summary>
    public string[] Response { get; set; }
}

public class OpeningFileSelectionMessage : FileSelectionMessage
{
    public static readonly DependencyProperty MultiSelectProperty = DependencyProperty.Register(
        nameof(MultiSelect), typeof(bool), typeof(OpeningFileSelectionMessage), new PropertyMetadata(false));

    public bool MultiSelect
    {
        get => (bool)GetValue(MultiSelectProperty);
        set => SetValue(MultiSelectProperty, value);
    }
}

public class SavingFileSelectionMessage : FileSelectionMessage
{
}
