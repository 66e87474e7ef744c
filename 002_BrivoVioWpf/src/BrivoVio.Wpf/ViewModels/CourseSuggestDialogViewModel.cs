/*
 * Offers a choice of control line and sector line built from the loaded course packages and the
 * user-defined lines, then returns the chosen pair. OnDialogOpened builds both lists and
 * preselects a default in each. OkCommand takes the first checked item of each list and closes
 * with the line objects and the control line's package. Closing the dialog disposes the instance
 * and releases the command subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using Livet.Messaging;
using BrivoVio.Library.Course;
using BrivoVio.Wpf.Model;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using R = BrivoVio.Wpf.Properties.Resources;

namespace BrivoVio.Wpf.ViewModels;

public class CourseSuggestDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    private bool disposedValue;

    public CourseSuggestDialogViewModel()
    {
        ControlLineSuggests =
            new ReactivePropertySlim<IReadOnlyList<ChooseControlLineModel>>(Array.Empty<ChooseControlLineModel>());
        SectorLineSuggests =
            new ReactivePropertySlim<IReadOnlyList<ChooseSectorLineModel>>(Array.Empty<ChooseSectorLineModel>());

        OkCommand
            .Subscribe(() =>
            {
                // First needs at least one checked item in each list; OnDialogOpened checks one in
                // each.
                var controlLine = ControlLineSuggests.Value.First(x => x.IsChecked.Value);
                var sectorLine = SectorLineSuggests.Value.First(x => x.IsChecked.Value);

                // For user-defined control lines the package is null, and for the leading empty
                // sector choice the sector line is null.
                RequestClose.Invoke(new DialogResult(ButtonResult.OK)
                {
                    Parameters = new DialogParameters
                    {
                        { "CoursePackage", controlLine.Package },
                        { "CourseControlLine", controlLine.ControlLine },
                        { "CourseSector", sectorLine.SectorLine }
                    }
                });
            })
            .AddTo(Disposable);

        CancelCommand
            .Subscribe(() => RequestClose.Invoke(new DialogResult(ButtonResult.Cancel)))
            .AddTo(Disposable);
    }

    public string Title => R.LoadGPS;

    public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

    public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

    public ReactivePropertySlim<IReadOnlyList<ChooseControlLineModel>> ControlLineSuggests { get; private set; }

    public ReactivePropertySlim<IReadOnlyList<ChooseSectorLineModel>> SectorLineSuggests { get; private set; }

    public DialogCloseListener RequestClose { get; }
    private CompositeDisposable Disposable { get; } = new CompositeDisposable();


    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
        Dispose();
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        // The three list parameters must all be present.
        var courses = parameters.GetValue<List<CoursePackage>>("Courses");
        var userControlLines = parameters.GetValue<List<CourseControlLine>>("UserDefinedControlLines");
        // Lists each package's control lines in package order, followed by the user-defined lines,
        // which carry no package.
        var controlLineSuggests = courses
            .SelectMany(course => course.ControlLines.Select(x =>
                new ChooseControlLineModel(false, x.IsPreset, x, course))).Concat(
                userControlLines.Select(x => new ChooseControlLineModel(false, x.IsPreset, x, null)));
        ControlLineSuggests.Value = controlLineSuggests.ToList().AsReadOnly();
        // Preselects the first control line; this needs at least one course control line or
        // user-defined line, as indexing an empty list throws.
        ControlLineSuggests.Value[0].IsChecked.Value = true;

        var userSectorLines = parameters.GetValue<List<CourseSector>>("UserDefinedSectorLines");
        var sectorLineSuggest = courses
            .SelectMany(course => course.SectorLines.Select(x =>
                new ChooseSectorLineModel(false, x.IsPreset, x, course))).Concat(
                userSectorLines.Select(x => new ChooseSectorLineModel(false, x.IsPreset, x, null)))
            .ToList();
        // Index 0 is a blank option with no sector line, so every real sector line sits one
        // position later.
        sectorLineSuggest.Insert(0, new ChooseSectorLineModel(false, false, null, null));
        SectorLineSuggests.Value = sectorLineSuggest.AsReadOnly();

        // With no courses, or a first course without sector lines, the blank option is
        // preselected.
        if (courses.Count == 0 || courses[0].SectorLines.Count == 0)
        {
            SectorLineSuggests.Value[0].IsChecked.Value = true;
        }
        else
        {
            // Index 1 is the first sector line of the first course, since the blank option
            // occupies index 0.
            SectorLineSuggests.Value[1].IsChecked.Value = true;
        }
    }


    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls after the first do nothing.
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
