/*
 * Backs the dialog that picks a saved HUD layout preset and hands it back to the code that opened
 * it. OnDialogOpened fills the name list from LayoutConfigHelper and selects the first entry.
 * LoadCommand runs Load, which either reports a missing selection through MessageBoxMessenger or
 * loads the preset and closes with OK; CancelCommand closes with Cancel. Closing the dialog
 * disposes the view model and with it both command subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using BrivoVio.Wpf.Helper;
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace BrivoVio.Wpf.ViewModels;

public class MovieLayoutLoadDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    private readonly LayoutConfigHelper _layoutConfigHelper;

    public MovieLayoutLoadDialogViewModel(LayoutConfigHelper layoutConfigHelper)
    {
        MessageBoxMessenger = new global::Livet.Messaging.InteractionMessenger();
        _layoutConfigHelper = layoutConfigHelper;

        SelectedName = new ReactivePropertySlim<string>(string.Empty);
        SuggestNames = new ReactivePropertySlim<IReadOnlyList<string>>(new List<string>(0));

        LoadCommand.Subscribe(Load)
            .AddTo(Disposable);
        CancelCommand.Subscribe(() =>
            {
                RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
            })
            .AddTo(Disposable);
    }

    /// <summary>
    /// タイトル
    /// </summary>
    public string Title => Wpf.Properties.Resources.LoadLayout;

    public DialogCloseListener RequestClose { get; }

    public ReactiveCommand LoadCommand { get; } = new();
    public ReactiveCommand CancelCommand { get; } = new();

    /// <summary>
    /// 読み込みレイアウト名
    /// </summary>
    public ReactivePropertySlim<string> SelectedName { get; set; }

    public ReactivePropertySlim<IReadOnlyList<string>> SuggestNames { get; set; }

    public global::Livet.Messaging.InteractionMessenger MessageBoxMessenger { get; set; }

    private CompositeDisposable Disposable { get; } = [];

    #region IDialogAware メソッド

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
        // Releases the command subscriptions when the dialog closes. disposedValue makes a second
        // Dispose call do nothing.
        Dispose();
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        //レイアウト名を読み込み
        SuggestNames.Value = _layoutConfigHelper.GetLayoutPresetNames();
        // With no presets the selection becomes an empty string, which Load rejects with an error
        // message instead of reading a preset.
        SelectedName.Value = SuggestNames.Value.FirstOrDefault() ?? string.Empty;
    }

    #endregion

    /// <summary>
    /// レイアウトを読み込む
    /// </summary>
    public void Load()
    {
        if (string.IsNullOrEmpty(SelectedName.Value))
        {
            var confirmation = new global::Livet.Messaging.InformationMessage(
                text: Properties.Resources.Please_select_a_layout_,
                caption: Title,
                image: MessageBoxImage.Error,
                messageKey: "ErrorMessage"
            );

            // The message is raised under the key "ErrorMessage", and the return keeps the dialog
            // open so a name can still be chosen.
            MessageBoxMessenger.Raise(confirmation);
            return;
        }

        var container = _layoutConfigHelper.LoadLayoutPreset(SelectedName.Value);
        // The loaded container goes back under the key "HudPersistentContainer" in the dialog
        // result's parameters.
        var parameters = new DialogParameters
        {
            { "HudPersistentContainer", container }
        };

        RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = parameters });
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
