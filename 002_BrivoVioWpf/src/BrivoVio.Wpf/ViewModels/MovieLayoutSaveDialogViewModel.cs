/*
 * Backs the dialog that saves the current HUD layout as a named preset. The caller passes the
 * layout to OnDialogOpened under "HudPersistentContainer", and the list of suggested names leaves
 * out the reserved initial presets. SaveCommand runs Save, which checks the name, asks before
 * overwriting, writes through LayoutConfigHelper and closes with OK. A rejected name or a failed
 * write leaves the dialog open with a message. CancelCommand closes with Cancel, and closing
 * disposes the command subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using BrivoVio.Library.Movie.Hud;
using BrivoVio.Wpf.Helper;
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace BrivoVio.Wpf.ViewModels;

public class MovieLayoutSaveDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    private readonly LayoutConfigHelper _layoutConfigHelper;
    private HudPersistentContainer? _container;

    public MovieLayoutSaveDialogViewModel(LayoutConfigHelper layoutConfigHelper)
    {
        MessageBoxMessenger = new global::Livet.Messaging.InteractionMessenger();
        // Starts with an empty container so the field is set before the dialog opens.
        // OnDialogOpened replaces it with the one the caller passes in.
        _container = new HudPersistentContainer();

        _layoutConfigHelper = layoutConfigHelper;

        SaveName = new ReactiveProperty<string>(string.Empty);
        SuggestNames = new ReactivePropertySlim<IReadOnlyList<string>>(new List<string>(0));

        SaveCommand.Subscribe(Save)
            .AddTo(Disposable);
        CancelCommand.Subscribe(() =>
            {
                RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
            })
            .AddTo(Disposable);
    }

    public string Title => Wpf.Properties.Resources.SaveLayout;

    public DialogCloseListener RequestClose { get; }

    public ReactiveCommand SaveCommand { get; } = new();
    public ReactiveCommand CancelCommand { get; } = new();

    /// <summary>
    /// レイアウト名
    /// </summary>
    [MinLength(1)]
    public ReactiveProperty<string> SaveName { get; set; }

    /// <summary>
    /// レイアウト名の候補
    /// </summary>
    public ReactivePropertySlim<IReadOnlyList<string>> SuggestNames { get; set; }

    public global::Livet.Messaging.InteractionMessenger MessageBoxMessenger { get; set; }

    private CompositeDisposable Disposable { get; } = [];

    #region IDialogAware メソッド

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
        // Closing releases the two command subscriptions. Every Dispose call after the first does
        // nothing.
        Dispose();
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        _container = parameters.GetValue<HudPersistentContainer>("HudPersistentContainer");

        // Reserved initial preset names are left out so they are not offered as names to save
        // under.
        SuggestNames.Value = _layoutConfigHelper.GetLayoutPresetNames()
            .Where(x => !_layoutConfigHelper.InitialConfigNames.Contains(x))
            .ToList();
    }
    #endregion

    /// <summary>
    /// レイアウト保存
    /// </summary>
    private void Save()
    {
        // With no container there is nothing to write, so the dialog closes with OK and no preset
        // is saved.
        if (_container is null)
        {
            RequestClose.Invoke(new DialogResult(ButtonResult.OK));
            return;
        }

        // A blank name is checked first, then reserved names, then existing names. Each check that
        // fails returns early and leaves the dialog open.
        if (string.IsNullOrEmpty(SaveName.Value))
        {
            var confirmation = new global::Livet.Messaging.InformationMessage(
                text: string.Format(CultureInfo.InvariantCulture, Properties.Resources.Cannot_be_blank_),
                caption: Title,
                image: MessageBoxImage.Error,
                messageKey: "ErrorMessage"
            );

            MessageBoxMessenger.Raise(confirmation);
            return;
        }

        //以下の名前はNG
        if (_layoutConfigHelper.InitialConfigNames.Any(x =>
                SaveName.Value.Equals(x, StringComparison.InvariantCultureIgnoreCase)))
        {
            // Reserved names are compared ignoring case under the invariant culture, so a name
            // that differs from a reserved one only in letter case is refused too.
            var confirmation = new global::Livet.Messaging.InformationMessage(
                text: string.Format(CultureInfo.InvariantCulture, Properties.Resources.The_name_that_you_have_entered_is_not_valid__The_reserved_word_may_not_be_used_),
                caption: Title,
                image: MessageBoxImage.Error,
                messageKey: "ErrorMessage"
            );

            MessageBoxMessenger.Raise(confirmation);
            return;
        }

        if (_layoutConfigHelper.LayoutExists(SaveName.Value))
        {
            var confirmation = new global::Livet.Messaging.ConfirmationMessage(
                text: string.Format(CultureInfo.InvariantCulture, Properties.Resources._0__exists_already__Overwrite_, SaveName.Value),
                caption: Title,
                button: MessageBoxButton.YesNo,
                image: MessageBoxImage.Warning,
                messageKey: "ConfirmationMessage"
            );

            MessageBoxMessenger.Raise(confirmation);

            // Response is a nullable bool. Only an explicit Yes goes on to overwrite; No or a
            // closed box returns without saving.
            if (confirmation.Response != true)
            {
                return;
            }
        }

        //上書き
        try
        {
            // The same call both creates a new preset and overwrites an existing one.
            _layoutConfigHelper.SaveLayoutPreset(SaveName.Value, _container);
        }
        catch (Exception ex) when (ex is ArgumentException or IOException)
        {
            // Only ArgumentException and IOException are caught and shown, with the exception text
            // added to the message. Any other exception passes out of this method.
            var confirmation = new global::Livet.Messaging.InformationMessage(
                text: Properties.Resources.Failed_to_save_ + "(" + ex.Message + ")",
                caption: Title,
                image: MessageBoxImage.Error,
                messageKey: "ErrorMessage"
            );

            MessageBoxMessenger.Raise(confirmation);
            return;
        }

        // Success closes with OK and no parameters, since the layout has already been written.
        RequestClose.Invoke(new DialogResult(ButtonResult.OK));
    }


    #region IDispose

    private bool disposedValue;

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
        // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
