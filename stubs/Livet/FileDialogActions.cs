// Stands in for Livet's file dialog actions (package not served here): answer file selection messages with the common dialogs.
using Livet.Behaviors.Messaging;
using Livet.Messaging.IO;
using Microsoft.Win32;

namespace Livet.Behaviors.Messaging.IO;

/// <summary>Shows a file dialog for a <typeparamref name="TMessage"/>; Response gets the chosen paths, or null when cancelled.</summary>
public abstract class FileDialogInteractionMessageAction<TMessage> : InteractionMessageAction<TMessage> where TMessage : FileSelectionMessage
{
    protected abstract FileDialog CreateDialog(TMessage message);

    protected override void InvokeAction(TMessage message)
    {
        var dialog = CreateDialog(message);
        dialog.Title = message.Title ?? string.Empty;
        dialog.Filter = message.Filter ?? string.Empty;
        var owner = OwnerWindow;
        var accepted = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
        message.Response = accepted == true ? dialog.FileNames : null;
    }
}

public class OpenFileDialogInteractionMessageAction : FileDialogInteractionMessageAction<OpeningFileSelectionMessage>
{
    protected override FileDialog CreateDialog(OpeningFileSelectionMessage message)
        => new OpenFileDialog { Multiselect = message.MultiSelect };
}

public class SaveFileDialogInteractionMessageAction : FileDialogInteractionMessageAction<SavingFileSelectionMessage>
{
    protected override FileDialog CreateDialog(SavingFileSelectionMessage message) => new SaveFileDialog();
}
