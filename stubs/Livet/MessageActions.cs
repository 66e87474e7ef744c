// Stands in for Livet's XAML messaging behaviors (package not served here): the trigger listening to a messenger and the dialog actions.
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Markup;
using Livet.Messaging;
using Microsoft.Xaml.Behaviors;

namespace Livet.Behaviors.Messaging;

/// <summary>
/// Invokes its actions, on the UI thread and before <see cref="InteractionMessenger.Raise{T}"/> returns, with each message
/// raised on <see cref="Messenger"/> whose MessageKey equals <see cref="MessageKey"/> (any message when MessageKey is empty).
/// It stops listening while its element is unloaded, so a closed window does not answer a longer-lived messenger.
/// </summary>
public class InteractionMessageTrigger : TriggerBase<DependencyObject>
{
    public static readonly DependencyProperty MessengerProperty = DependencyProperty.Register(
        nameof(Messenger), typeof(InteractionMessenger), typeof(InteractionMessageTrigger),
        new PropertyMetadata(null, (d, _) => ((InteractionMessageTrigger)d).Subscribe()));

    public static readonly DependencyProperty MessageKeyProperty = DependencyProperty.Register(
        nameof(MessageKey), typeof(string), typeof(InteractionMessageTrigger), new PropertyMetadata(null));

    private InteractionMessenger subscribed;
    private bool unloaded;

    public InteractionMessenger Messenger
    {
        get => (InteractionMessenger)GetValue(MessengerProperty);
        set => SetValue(MessengerProperty, value);
    }

    public string MessageKey
    {
        get => (string)GetValue(MessageKeyProperty);
        set => SetValue(MessageKeyProperty, value);
    }

    protected override void OnAttached()
    {
        if (AssociatedObject is FrameworkElement element)
        {
            element.Loaded += OnLoaded;
            element.Unloaded += OnUnloaded;
        }
        Subscribe();
    }

    protected override void OnDetaching()
    {
        if (AssociatedObject is FrameworkElement element)
        {
            element.Loaded -= OnLoaded;
            element.Unloaded -= OnUnloaded;
        }
        Unsubscribe();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        unloaded = false;
        Subscribe();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        unloaded = true;
        Unsubscribe();
    }

    private void Subscribe()
    {
        Unsubscribe();
        if (AssociatedObject == null || unloaded || Messenger is not InteractionMessenger messenger)
        {
            return;
        }
        subscribed = messenger;
        messenger.Raised += OnMessageRaised;
    }

    private void Unsubscribe()
    {
        if (subscribed != null)
        {
            subscribed.Raised -= OnMessageRaised;
            subscribed = null;
        }
    }

    private void OnMessageRaised(object sender, InteractionMessageRaisedEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => OnMessageRaised(sender, e));
            return;
        }
        var key = MessageKey;
        if (string.IsNullOrEmpty(key) || key == e.Message.MessageKey)
        {
            InvokeActions(e.Message);
        }
    }
}

/// <summary>
/// Lets an action be used without a raised message (e.g. from an EventTrigger on a Button): it supplies the
/// <see cref="Message"/> to answer (a copy each time), and after the action has answered it, calls
/// the method <see cref="CallbackMethodName"/> of <see cref="CallbackMethodTarget"/> with the answered message.
/// </summary>
[ContentProperty(nameof(Message))]
public class DirectInteractionMessage : Freezable
{
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(InteractionMessage), typeof(DirectInteractionMessage), new PropertyMetadata(null));

    public static readonly DependencyProperty CallbackMethodTargetProperty = DependencyProperty.Register(
        nameof(CallbackMethodTarget), typeof(object), typeof(DirectInteractionMessage), new PropertyMetadata(null));

    public static readonly DependencyProperty CallbackMethodNameProperty = DependencyProperty.Register(
        nameof(CallbackMethodName), typeof(string), typeof(DirectInteractionMessage), new PropertyMetadata(null));

    public InteractionMessage Message
    {
        get => (InteractionMessage)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public object CallbackMethodTarget
    {
        get => GetValue(CallbackMethodTargetProperty);
        set => SetValue(CallbackMethodTargetProperty, value);
    }

    public string CallbackMethodName
    {
        get => (string)GetValue(CallbackMethodNameProperty);
        set => SetValue(CallbackMethodNameProperty, value);
    }

    /// <summary>A fresh, unfrozen copy of <see cref="Message"/> holding its current (bound) values.</summary>
    internal InteractionMessage CreateMessage() => (InteractionMessage)Message?.CloneCurrentValue();

    internal void InvokeCallbacks(InteractionMessage message)
    {
        var target = CallbackMethodTarget;
        var name = CallbackMethodName;
        if (target == null || string.IsNullOrEmpty(name))
        {
            return;
        }
        var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == name && m.GetParameters() is { Length: 1 } p && p[0].ParameterType.IsInstanceOfType(message))
            ?? throw new MissingMethodException(target.GetType().FullName, name);
        try
        {
            method.Invoke(target, new object[] { message });
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }
    }

    protected override Freezable CreateInstanceCore() => new DirectInteractionMessage();
}

/// <summary>
/// Base of the actions answering a <typeparamref name="TMessage"/>. The message is the trigger's parameter when it is a
/// <typeparamref name="TMessage"/>; otherwise (an event, or a plain InteractionMessage) a copy of the
/// <see cref="DirectInteractionMessage"/>'s message. After answering, the DirectInteractionMessage's callbacks run.
/// </summary>
[ContentProperty(nameof(DirectInteractionMessage))]
public abstract class InteractionMessageAction<TMessage> : TriggerAction<DependencyObject> where TMessage : InteractionMessage
{
    public static readonly DependencyProperty DirectInteractionMessageProperty = DependencyProperty.Register(
        nameof(DirectInteractionMessage), typeof(DirectInteractionMessage), typeof(InteractionMessageAction<TMessage>), new PropertyMetadata(null));

    public DirectInteractionMessage DirectInteractionMessage
    {
        get => (DirectInteractionMessage)GetValue(DirectInteractionMessageProperty);
        set => SetValue(DirectInteractionMessageProperty, value);
    }

    /// <summary>The window of the associated element, used as the owner of dialogs (null when there is none).</summary>
    protected Window OwnerWindow => AssociatedObject == null ? null : Window.GetWindow(AssociatedObject);

    protected override void Invoke(object parameter)
    {
        var direct = DirectInteractionMessage;
        var message = parameter as TMessage;
        if (message == null && (parameter is not InteractionMessage raised || raised.GetType() == typeof(InteractionMessage)))
        {
            message = direct?.CreateMessage() as TMessage;
        }
        if (message == null)
        {
            return;
        }
        InvokeAction(message);
        direct?.InvokeCallbacks(message);
    }

    /// <summary>Shows the dialog and stores the answer in the message.</summary>
    protected abstract void InvokeAction(TMessage message);

    protected MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image)
    {
        var owner = OwnerWindow;
        return owner != null
            ? MessageBox.Show(owner, text ?? string.Empty, caption ?? string.Empty, button, image)
            : MessageBox.Show(text ?? string.Empty, caption ?? string.Empty, button, image);
    }
}

/// <summary>Shows an <see cref="InformationMessage"/> in a message box with an OK button.</summary>
public class InformationDialogInteractionMessageAction : InteractionMessageAction<InformationMessage>
{
    protected override void InvokeAction(InformationMessage message)
        => ShowMessageBox(message.Text, message.Caption, MessageBoxButton.OK, message.Image);
}

/// <summary>Asks a <see cref="ConfirmationMessage"/> in a message box; Response: Yes/OK true, No false, otherwise null.</summary>
public class ConfirmationDialogInteractionMessageAction : InteractionMessageAction<ConfirmationMessage>
{
    protected override void InvokeAction(ConfirmationMessage message)
    {
        message.Response = ShowMessageBox(message.Text, message.Caption, message.Button, message.Image) switch
        {
            MessageBoxResult.Yes or MessageBoxResult.OK => true,
            MessageBoxResult.No => false,
            _ => null,
        };
    }
}
