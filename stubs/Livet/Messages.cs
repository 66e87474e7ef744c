// Stands in for Livet's messaging (package not served here): the messenger and the messages view models raise to views.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.livet-mvvm.net/2011/wpf", "Livet.Messaging")]
[assembly: XmlnsDefinition("http://schemas.livet-mvvm.net/2011/wpf", "Livet.Messaging.IO")]
[assembly: XmlnsDefinition("http://schemas.livet-mvvm.net/2011/wpf", "Livet.Behaviors.Messaging")]
[assembly: XmlnsDefinition("http://schemas.livet-mvvm.net/2011/wpf", "Livet.Behaviors.Messaging.IO")]
[assembly: XmlnsPrefix("http://schemas.livet-mvvm.net/2011/wpf", "l")]

namespace Livet.Messaging;

/// <summary>
/// A message from a view model to its view. A Freezable so it can be written in XAML with bindings;
/// <see cref="InteractionMessenger.Raise{T}"/> freezes it, so the view may read it from its own thread.
/// </summary>
public class InteractionMessage : Freezable
{
    public static readonly DependencyProperty MessageKeyProperty = DependencyProperty.Register(
        nameof(MessageKey), typeof(string), typeof(InteractionMessage), new PropertyMetadata(null));

    public InteractionMessage() { }

    public InteractionMessage(string messageKey) => MessageKey = messageKey;

    /// <summary>Selects the <c>InteractionMessageTrigger</c>s (by their MessageKey) that handle this message.</summary>
    public string MessageKey
    {
        get => (string)GetValue(MessageKeyProperty);
        set => SetValue(MessageKeyProperty, value);
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
}

/// <summary>Asks the view to show a message box with an OK button.</summary>
public class InformationMessage : InteractionMessage
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(InformationMessage), new PropertyMetadata(null));

    public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
        nameof(Caption), typeof(string), typeof(InformationMessage), new PropertyMetadata(null));

    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
        nameof(Image), typeof(MessageBoxImage), typeof(InformationMessage), new PropertyMetadata(MessageBoxImage.Information));

    public InformationMessage() { }

    public InformationMessage(string text, string caption, string messageKey)
        : this(text, caption, MessageBoxImage.Information, messageKey) { }

    public InformationMessage(string text, string caption, MessageBoxImage image, string messageKey) : base(messageKey)
    {
        Text = text;
        Caption = caption;
        Image = image;
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public MessageBoxImage Image
    {
        get => (MessageBoxImage)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }
}

/// <summary>Asks the view a question; Response is true (Yes/OK), false (No) or null (Cancel/closed).</summary>
public class ConfirmationMessage : InformationMessage
{
    public static readonly DependencyProperty ButtonProperty = DependencyProperty.Register(
        nameof(Button), typeof(MessageBoxButton), typeof(ConfirmationMessage), new PropertyMetadata(MessageBoxButton.OKCancel));

    static ConfirmationMessage() => ImageProperty.OverrideMetadata(typeof(ConfirmationMessage), new PropertyMetadata(MessageBoxImage.Question));

    public ConfirmationMessage() { }

    public ConfirmationMessage(string text, string caption, MessageBoxImage image, MessageBoxButton button, string messageKey)
        : base(text, caption, image, messageKey) => Button = button;

    public MessageBoxButton Button
    {
        get => (MessageBoxButton)GetValue(ButtonProperty);
        set => SetValue(ButtonProperty, value);
    }

    /// <summary>The view's answer; a plain property so it can be set on a frozen message.</summary>
    public bool? Response { get; set; }
}

public class InteractionMessageRaisedEventArgs : EventArgs
{
    public InteractionMessageRaisedEventArgs(InteractionMessage message) => Message = message;

    public InteractionMessage Message { get; }
}

/// <summary>The channel a view model raises messages on; views listen through <c>InteractionMessageTrigger</c>.</summary>
public class InteractionMessenger
{
    /// <summary>Raised synchronously by <see cref="Raise{T}"/>, on the raising thread.</summary>
    public event EventHandler<InteractionMessageRaisedEventArgs> Raised;

    /// <summary>
    /// Sends <paramref name="message"/> to the listening views and returns when they have handled it,
    /// so a responsive message carries its Response on return. Returns the same message.
    /// </summary>
    public T Raise<T>(T message) where T : InteractionMessage
    {
        ArgumentNullException.ThrowIfNull(message);
        if (!message.IsFrozen && message.CheckAccess() && message.CanFreeze)
        {
            message.Freeze();
        }
        Raised?.Invoke(this, new InteractionMessageRaisedEventArgs(message));
        return message;
    }
}
