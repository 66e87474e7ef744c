/*
 * Backs the global settings dialog. When the dialog opens, hardware encoding, vertical split and
 * font size are copied from the shared config into reactive properties. OK writes them back and
 * saves, while Cancel closes without touching the config. Other commands open the about and
 * lines-manager dialogs or run the OpenH264 install and uninstall helpers synchronously. Offline
 * course update files chosen in the view are analyzed, listed for confirmation and extracted to a
 * temporary folder, then applied by relaunching this same executable elevated; its exit code
 * reports the result.
 */
using BrivoVio.Library.Course.Patch;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.Properties;
using Livet.Messaging.IO;
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;

namespace BrivoVio.Wpf.ViewModels;

public class GlobalConfigDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    private readonly ConfigService _configService;
    private readonly IDialogService _dialogService;
    private readonly OpenH264Helper _openH264Helper;
    private readonly CourseUpdater _courseUpdater;
    private bool disposedValue;

    /// <summary>
    /// Read through the service on every access, so loads and saves act on whatever Config the
    /// service holds at that moment.
    /// </summary>
    [AllowNull]
    private Config Config => _configService.Config;

    public string Title => Resources.Configuration;

    public DialogCloseListener RequestClose { get; }

    public ReactiveProperty<bool> IsUseHardwareEncode { get; } = new();
    public ReactiveProperty<bool> IsVerticalSplit { get; } = new();
    public ReactiveProperty<CustomFontSize> FontSize { get; } = new(CustomFontSize.Default);
    public ReactiveCommand OkCommand { get; }
    public ReactiveCommand CancelCommand { get; } = new();
    public ReactiveCommand AboutCommand { get; } = new();
    public ReactiveCommand OpenH264InstallCommand { get; } = new();
    public ReactiveCommand OpenH264UninstallCommand { get; } = new();
    public ReactiveCommand OpenLinesManagerCommand { get; } = new();

    /// <summary>
    /// Messages raised here are keyed "ErrorMessage" or "ConfirmationMessage", and the view needs
    /// interaction triggers with those keys for anything to appear.
    /// </summary>
    [AllowNull]
    public Livet.Messaging.InteractionMessenger MessageBoxMessenger { get; set; }

    private CompositeDisposable Disposable { get; } = new();

    public GlobalConfigDialogViewModel(
        ConfigService configService,
        IDialogService dialogService,
        OpenH264Helper openH264Helper,
        CourseUpdater courseUpdater)
    {
        _configService = configService;
        _dialogService = dialogService;
        _openH264Helper = openH264Helper;
        _courseUpdater = courseUpdater;

        MessageBoxMessenger = new();
        // OK is enabled only while every property found by GetValidatableProperties reports no
        // errors. That list is built once, here, so any property whose value is null at this point
        // is not watched.
        OkCommand = GetValidatableProperties()
            .Select(x => x.ObserveHasErrors)
            .CombineLatestValuesAreAllFalse()
            .ToReactiveCommand();

        // A failed save is logged and shown as an error, and the dialog stays open so the user can
        // retry. The dialog closes with OK only after SaveToConfig returns.
        _ = OkCommand.Subscribe(_ =>
        {
            try
            {
                SaveToConfig();
                RequestClose.Invoke(new DialogResult(ButtonResult.OK));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Save config failed.");
                _ = MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                    Resources.Failed_to_save_the_config_ + " " + Resources.Please_try_again_,
                    Title,
                    MessageBoxImage.Error,
                    "ErrorMessage"));
            }
        });

        _ = CancelCommand.Subscribe(_ =>
        {
            RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
        });

        _ = AboutCommand.Subscribe(a =>
        {
            _dialogService.ShowDialog("AboutDialog", new DialogParameters(), _ =>
            {
            });
        });

        _ = OpenH264InstallCommand.Subscribe(_ =>
        {
            // Wait blocks the calling thread until the install task completes.
            openH264Helper.InstallAsync().Wait();
        });

        _ = OpenH264UninstallCommand.Subscribe(_ =>
        {
            openH264Helper.UninstallAsync().Wait();
        });

        _ = OpenLinesManagerCommand.Subscribe(a =>
        {
            _dialogService.ShowDialog("LinesManagerDialog", new DialogParameters(), _ =>
            {
            });
        });
    }

    /// <summary>
    /// Uses reflection over this class's public properties and keeps the values that implement
    /// IHasErrors. Null values are skipped, such as OkCommand while the constructor is still
    /// assigning it.
    /// </summary>
    private IHasErrors[] GetValidatableProperties()
        => typeof(GlobalConfigDialogViewModel).GetProperties()
            .Select(x => x.GetValue(this))
            .Where(x => x != null && x is IHasErrors)
            .Select(x => (IHasErrors)x!)
            .ToArray();

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        // Values are reloaded from config on every open, so edits left from an earlier cancelled
        // session on this instance are discarded.
        LoadFromConfig();
    }

    private void LoadFromConfig()
    {
        IsUseHardwareEncode.Value = Config.IsHardwareEncode;
        IsVerticalSplit.Value = Config.IsVerticalSplit;
        FontSize.Value = Config.FontSize;
    }

    private void SaveToConfig()
    {
        // The shared Config is changed in memory before Save runs, so if Save throws, these values
        // are already changed.
        Config.IsHardwareEncode = IsUseHardwareEncode.Value;
        Config.IsVerticalSplit = IsVerticalSplit.Value;
        Config.FontSize = FontSize.Value;
        _configService.Save();
    }

    /// <summary>
    /// Handles the view's file-open result and does nothing when no file was chosen. Every file
    /// must parse: the first one that throws shows its path and cancels the whole update, so no
    /// partial set is applied.
    /// </summary>
    public void LineUpdateFileSelected(OpeningFileSelectionMessage message)
    {
        if (message.Response != null && message.Response.Length >= 1)
        {
            List<PatchInstruction> instructions = [];
            foreach (string f in message.Response)
            {
                try
                {
                    instructions.AddRange(_courseUpdater.AnalyzeOfflinePackage(f));
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Open offline update package failed.");
                    _ = MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                        Resources.Can_t_open_file_ + " " +
                        Resources.The_file_is_not_a_valid_Update_file_ + $" ({f})",
                        Resources.Update_preset_lines,
                        MessageBoxImage.Error,
                        "ErrorMessage"));
                    return;
                }
            }

            if (!instructions.Any())
            {
                _ = MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                    Resources.No_updates_found_in_the_selected_file_s__ + " " +
                    Resources.The_file_is_not_a_valid_Update_file_,
                    Resources.Update_preset_lines,
                    MessageBoxImage.Error,
                    "ErrorMessage"));
                return;
            }

            // Builds one line per instruction. For example, a new control line named A gives " -
            // A(<ControlLine text>, <New text>)", and an unknown file type gets empty type text.
            var confirmMessage = string.Join(Environment.NewLine, instructions.Select(x =>
            {
                string fileTypeText = x.FileType switch
                {
                    FileType.ControlLine => Resources.ControlLine,
                    FileType.Course => Resources.Course_layout,
                    FileType.Sector => Resources.SectorLine,
                    _ => "",
                };
                string newUpdateText = x.IsOverrwrite ? Resources.Update : Resources.New;
                return $" - {x.Name}({fileTypeText}, {newUpdateText})";
            }));
            var confirm = new Livet.Messaging.ConfirmationMessage(
                Resources.Add_or_update_the_following_data_ + Environment.NewLine + confirmMessage,
                Resources.Update_preset_lines,
                MessageBoxImage.Warning,
                MessageBoxButton.YesNo,
                "ConfirmationMessage");
            _ = MessageBoxMessenger.Raise(confirm);
            // Response is read right after Raise. False, or null when no answer was set, cancels
            // the update.
            if (confirm.Response != true)
            {
                return;
            }

            try
            {
                // A fresh random folder under the temp path keeps separate runs from mixing their
                // extracted patches.
                string tempDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

                _courseUpdater.ExtractPatches(instructions, tempDir);

                // The same executable is started with the RunAs verb, which needs UseShellExecute,
                // so an elevated process applies the patches. This call blocks until that process
                // exits.
                using (Process process = new())
                {
                    process.StartInfo.FileName = Environment.ProcessPath;
                    process.StartInfo.Verb = "RunAs";
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Arguments = $"--apply-course-update \"{tempDir}\"";

                    process.Start();
                    process.WaitForExit();

                    int exitCode = process.ExitCode;
                    // A success code has 1 in its top four bits and the applied count in the rest.
                    // For example, 0x10000003 passes the check, and clearing bit 28 with XOR
                    // leaves 3. Negative codes and any other top nibble count as failure.
                    if (exitCode >= 0 && (exitCode >> 28) == 1)
                    {
                        // The temporary folder is removed only on success.
                        Directory.Delete(tempDir, recursive: true);
                        int numberOfUpdates = exitCode ^ 0x10000000;
                        _ = MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                            string.Format(CultureInfo.InvariantCulture, Resources.Update_succeeded___0__item_s__applied_, numberOfUpdates),
                            Resources.Update_preset_lines,
                            MessageBoxImage.Information,
                            "ErrorMessage"));
                    }
                    else
                    {
                        // The general handler below catches this and shows its text as the error
                        // detail.
                        throw new Exception(Resources.Updater_returned_failure_);
                    }
                }
            }
            catch (Win32Exception ex)
            {
                // Process.Start raises Win32Exception when the executable can't be launched,
                // including when the elevation prompt is declined.
                _ = MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                    Resources.Error_occurred_launching_process_ + " " +
                    Resources.Please_try_again_ + $" ({ex.Message})",
                    Resources.Update_preset_lines,
                    MessageBoxImage.Error,
                    "ErrorMessage"));
            }
            catch (Exception ex)
            {
                // Covers extraction errors and a failure code returned by the updater.
                Log.Warning(ex, "Extract offline update package failed.");
                _ = MessageBoxMessenger.Raise(new Livet.Messaging.InformationMessage(
                    Resources.Can_t_open_file_ + " " +
                    Resources.The_file_is_not_a_valid_Update_file_ + $" ({ex.Message})",
                    Resources.Update_preset_lines,
                    MessageBoxImage.Error,
                    "ErrorMessage"));
            }
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag turns repeated Dispose calls into no-ops.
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
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
