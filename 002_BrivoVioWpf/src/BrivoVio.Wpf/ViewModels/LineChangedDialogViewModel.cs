/*
 * Lets the user name and save a control line and, optionally, a sector line. OnDialogOpened loads
 * the lines, saving flags, target course package and name suggestions from the dialog parameters,
 * and the watermarks are recomputed from each name, saving flag and line. Save runs the blank
 * check, the file-name check and the overwrite prompt in that order, then writes renamed deep
 * copies through ICourseExporter, into the selected course package or else the user-defined store,
 * and closes with OK carrying those copies. ContinueCommand closes with OK and no parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using Livet.Messaging;

using BrivoVio.Library.Course;

using Prism.Dialogs;
using Prism.Mvvm;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using Serilog;

using static BrivoVio.Library.Extension.IOExtension;

namespace BrivoVio.Wpf.ViewModels;

public class LineChangedDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    public LineChangedDialogViewModel(ICourseExporter courseExporter)
    {
        _courseExporter = courseExporter;
        MessageBoxMessenger = new InteractionMessenger();
        // CombineLatest recomputes whenever the name, the saving flag or the line changes. Saving
        // with an empty name shows the prompt, saving with any text shows nothing, and when not
        // saving the text is the no-changes label followed by the line's name, with nothing after
        // the label if the line is null.
        ControlLineWatermark = SelectedControlLineName.CombineLatest(IsControlLineSaving, SavingControlLine, (inputName, isEnable, line) =>
        {
            if (isEnable && string.IsNullOrEmpty(inputName))
            {
                // Showing watermark only if nothing is typed.
                return Properties.Resources.Type_a_name_here;
            }
            else if (isEnable)
            {
                // Watermark is hidden when something is written.
                return string.Empty;
            }
            else
            {
                return $"({Properties.Resources.No_changes}) {line?.Name}";
            }
        }).ToReadOnlyReactivePropertySlim(string.Empty);
        // Same rules as the control line watermark, applied to the sector line.
        SectorLineWatermark = SelectedSectorLineName.CombineLatest(IsSectorLineSaving, SavingSectorLine, (inputName, isEnable, line) =>
        {
            if (isEnable && string.IsNullOrEmpty(inputName))
            {
                // Showing watermark only if nothing is typed.
                return Properties.Resources.Type_a_name_here;
            }
            else if (isEnable)
            {
                // Watermark is hidden when something is written.
                return string.Empty;
            }
            else
            {
                return $"({Properties.Resources.No_changes}) {line?.Name}";
            }
        }).ToReadOnlyReactivePropertySlim(string.Empty);

        // Both command subscriptions go into Disposable, which OnDialogClosed releases.
        SaveCommand.Subscribe(Save).AddTo(Disposable);
        // Closing this way returns OK with no parameters, so the caller receives no saved lines.
        ContinueCommand.Subscribe(() => RequestClose.Invoke(new DialogResult(ButtonResult.OK))).AddTo(Disposable);
    }

    public string Title => Properties.Resources.Save_lines;
    public DialogCloseListener RequestClose { get; }
    public ReactivePropertySlim<string> SelectedControlLineName { get; } = new(string.Empty);
    public ReactivePropertySlim<string> SelectedSectorLineName { get; } = new(string.Empty);
    public ReactivePropertySlim<IReadOnlyList<string>> SuggestControlLineNames { get; } = new(Array.Empty<string>());
    public ReactivePropertySlim<IReadOnlyList<string>> SuggestSectorLineNames { get; } = new(Array.Empty<string>());
    public ReactivePropertySlim<bool> IsControlLineSaving { get; } = new();
    public ReactivePropertySlim<bool> IsSectorLineSaving { get; } = new();
    public ReactiveCommand SaveCommand { get; } = new();
    public ReactiveCommand ContinueCommand { get; } = new();
    public ReadOnlyReactivePropertySlim<string> ControlLineWatermark { get; }
    public ReadOnlyReactivePropertySlim<string> SectorLineWatermark { get; }

    /// <summary>
    /// Kept reactive so the watermarks update when OnDialogOpened sets the lines.
    /// </summary>
    private ReactivePropertySlim<CourseControlLine?> SavingControlLine { get; } = new();
    private ReactivePropertySlim<CourseSector?> SavingSectorLine { get; } = new();
    /// <summary>
    /// Null means lines are saved to the user-defined store instead of into a course package.
    /// </summary>
    private CoursePackage? SelectedCoursePreset { get; set; }

    public InteractionMessenger MessageBoxMessenger { get; set; }

    /// <summary>
    /// IDisposable を実装するクラスの共通のDisposable
    /// </summary>
    private CompositeDisposable Disposable { get; } = new();

    private readonly ICourseExporter _courseExporter;
    private bool disposedValue;

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
        // Releases the command subscriptions, so the commands stop responding once the dialog has
        // closed.
        Dispose();
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        SavingControlLine.Value = parameters.GetValue<CourseControlLine?>("CourseControlLine");
        // A control line is required, while the sector line may be null; it is only needed when
        // IsSectorLineSaving is true, which Save checks.
        if (SavingControlLine.Value is null)
        {
            throw new ArgumentNullException("CourseControlLine");
        }
        SavingSectorLine.Value = parameters.GetValue<CourseSector?>("CourseSector");
        SelectedCoursePreset = parameters.GetValue<CoursePackage?>("SelectedCoursePreset");
        IsControlLineSaving.Value = parameters.GetValue<bool>("IsControlLineSaving");
        IsSectorLineSaving.Value = parameters.GetValue<bool>("IsSectorLineSaving");
        // A name is prefilled only when saving a non-preset line, so a preset line starts blank
        // and must be given a new name.
        SelectedControlLineName.Value = IsControlLineSaving.Value && !SavingControlLine.Value.IsPreset ? SavingControlLine.Value.Name : string.Empty;
        SelectedSectorLineName.Value = IsSectorLineSaving.Value && SavingSectorLine.Value != null && !SavingSectorLine.Value.IsPreset ? SavingSectorLine.Value.Name : string.Empty;
        // Suggestions skip presets and drop duplicate names, e.g. user lines named A, A, B give A,
        // B.
        SuggestControlLineNames.Value = parameters.GetValue<IEnumerable<CourseControlLine>>("SuggestControlLines").Where(x => !x.IsPreset).Select(x => x.Name).Distinct().ToList();
        SuggestSectorLineNames.Value = parameters.GetValue<IEnumerable<CourseSector>>("SuggestSectorLines").Where(x => !x.IsPreset).Select(x => x.Name).Distinct().ToList();
    }

    private async void Save()
    {
        // The sector line is only required when it is being saved; a missing line ends Save
        // without any message.
        if (SavingControlLine.Value is null || (IsSectorLineSaving.Value && SavingSectorLine.Value is null))
        {
            return;
        }
        // The checks short-circuit in this order, so the overwrite prompt only appears for names
        // that are non-blank and pass the file-name check.
        if (!ValidateEmptyInputs() || !ValidateInvalidCharInputs() || !ConfirmOverwrite())
        {
            return;
        }

        try
        {
            var parameters = new DialogParameters();
            if (IsControlLineSaving.Value)
            {
                // 新規名で保存
                CourseControlLine line = SavingControlLine.Value.DeepCopy();
                line.Name = SelectedControlLineName.Value;
                line.IsPreset = false;

                // The store chosen here is the same one ConfirmOverwrite checked.
                if (SelectedCoursePreset != null)
                {
                    await _courseExporter.SaveCourseControlLineAsync(SelectedCoursePreset, line);
                }
                else
                {
                    await _courseExporter.SaveUserDefinedControlLineAsync(line);
                }
                // The caller gets the saved copy back under the same key it passed in.
                parameters.Add("CourseControlLine", line);
            }

            if (IsSectorLineSaving.Value)
            {
                // 新規名で保存
                CourseSector sector = SavingSectorLine.Value!.DeepCopy();
                sector.Name = SelectedSectorLineName.Value;
                sector.IsPreset = false;

                if (SelectedCoursePreset != null)
                {
                    await _courseExporter.SaveSectorLineAsync(SelectedCoursePreset, sector);
                }
                else
                {
                    await _courseExporter.SaveUserDefinedSectorLineAsync(sector);
                }
                parameters.Add("CourseSector", sector);
            }
            // The dialog closes only after every requested save has finished; if a save throws, it
            // stays open.
            RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = parameters });
        }
        catch (Exception ex) when (ex is ArgumentException or System.IO.IOException)
        {
            // Only argument and I/O errors are caught, and the exception message is appended in
            // parentheses.
            var message = new InformationMessage(Properties.Resources.Failed_to_save_ + "(" + ex.Message + ")", Title, MessageBoxImage.Error, "ErrorMessage");
            MessageBoxMessenger.Raise(message);
        }
    }

    /// <summary>
    /// 空の入力がないかをチェックする
    /// </summary>
    /// <returns>入力にバリデーションにエラーがない場合、true</returns>
    private bool ValidateEmptyInputs()
    {
        // Each term is 1 when that line is not being saved or its name has non-whitespace text;
        // the bitwise AND evaluates both checks and gives 0 if either fails, e.g. saving a control
        // line named "  " gives 1 & 0 & 1 = 0 and one error message.
        var noError = 1
            & ((!IsControlLineSaving.Value || !string.IsNullOrWhiteSpace(SelectedControlLineName.Value)) ? 1 : 0)
            & ((!IsSectorLineSaving.Value || !string.IsNullOrWhiteSpace(SelectedSectorLineName.Value)) ? 1 : 0);
        if (noError == 0)
        {
            var message = new InformationMessage(Properties.Resources.Cannot_be_blank_, Title, MessageBoxImage.Error, "ErrorMessage");
            MessageBoxMessenger.Raise(message);
        }

        return noError != 0;
    }

    /// <summary>
    /// 不正な文字がないかをチェックする
    /// </summary>
    /// <returns>入力にバリデーションにエラーがない場合、true</returns>
    private bool ValidateInvalidCharInputs()
    {
        // Same 1/0 scheme as ValidateEmptyInputs; a name goes through ValidateFileName only when
        // its line is being saved.
        var noError = 1 & ((!IsControlLineSaving.Value || SelectedControlLineName.Value.ValidateFileName()) ? 1 : 0)
            & ((!IsSectorLineSaving.Value || SelectedSectorLineName.Value.ValidateFileName()) ? 1 : 0);
        if (noError == 0)
        {
            var message = new InformationMessage(Properties.Resources.The_characters___________________________________are_not_legal_in_a_name_, Title, MessageBoxImage.Error, "ErrorMessage");
            MessageBoxMessenger.Raise(message);
        }

        return noError != 0;
    }

    /// <summary>
    /// 上書きの確認をする
    /// </summary>
    /// <returns>上書きが続行される場合、true</returns>
    private bool ConfirmOverwrite()
    {
        if (IsControlLineSaving.Value)
        {
            // Existence is checked where Save will write: the selected course package, or the
            // user-defined lines when none was given.
            var controlLineExists = SelectedCoursePreset != null
                ? _courseExporter.IsControlLineExists(SelectedCoursePreset, SelectedControlLineName.Value)
                : _courseExporter.IsUserDefinedControlLineExists(SelectedControlLineName.Value);
            if (controlLineExists)
            {
                var c = new ConfirmationMessage(
                    string.Format(CultureInfo.InvariantCulture, Properties.Resources._0__exists_already__Overwrite_, SelectedControlLineName.Value),
                    Title, MessageBoxImage.Warning, MessageBoxButton.YesNo, "ConfirmationMessage");
                MessageBoxMessenger.Raise(c);
                // A null response, such as closing the box without choosing, counts as No.
                if (!c.Response.GetValueOrDefault())
                {
                    // Declining the control line overwrite returns at once, so no sector line
                    // question is asked.
                    return false;
                }
            }
        }
        if (IsSectorLineSaving.Value)
        {
            var sectorLineExists = SelectedCoursePreset != null
                ? _courseExporter.IsSectorLineExists(SelectedCoursePreset, SelectedSectorLineName.Value)
                : _courseExporter.IsUserDefinedSectorLineExists(SelectedSectorLineName.Value);
            if (sectorLineExists)
            {
                var c = new ConfirmationMessage(
                    string.Format(CultureInfo.InvariantCulture, Properties.Resources._0__exists_already__Overwrite_, SelectedSectorLineName.Value),
                    Title, MessageBoxImage.Warning, MessageBoxButton.YesNo, "ConfirmationMessage");
                MessageBoxMessenger.Raise(c);
                if (!c.Response.GetValueOrDefault())
                {
                    return false;
                }
            }
        }

        // Reached when no name exists yet or every overwrite was accepted.
        return true;
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes disposal run once, even though both OnDialogClosed and outside callers
        // can invoke Dispose.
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
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
