/*
 * Lets a user edit the distances, in meters, that split a course into numbered sectors, and
 * returns them as kilometer-based sectors. OnDialogOpened loads the course length and the incoming
 * sectors into SectorMeters. The add and remove commands then edit that collection and keep its
 * numbering at 1..n. OkCommand runs Validate before CloseWithSave builds the result. Closing the
 * dialog disposes the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Livet.Messaging;
using BrivoVio.Library.Course;
using BrivoVio.Library.Record;
using BrivoVio.Wpf.Model;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using R = BrivoVio.Wpf.Properties.Resources;

namespace BrivoVio.Wpf.ViewModels;

public class CourseSectorEditDialogViewModel : BindableBase, IDialogAware, IDisposable
{
    /// <summary>
    /// Set by the first Dispose(bool) call so later calls do nothing.
    /// </summary>
    private bool disposedValue;

    public CourseSectorEditDialogViewModel()
    {
        MessageBoxMessenger = new InteractionMessenger();

        AddCommand.Subscribe(_ =>
        {
            // Caps the list at 10 entries; with 10 already present, further adds are ignored.
            if (SectorMeters.Count > 9)
                return;
            // The new entry is numbered after the current last one and seeded with CourseLength -
            // 1, the largest value Validate accepts for the final entry (course 1000 gives 999).
            SectorMeters.Add(new SectorMeter(SectorMeters.Count + 1, CourseLength.Value - 1, false, CourseLength.Value));
        });

        RemoveCommand.Subscribe(x =>
        {
            SectorMeters.Remove(x);
            // Renumbers the remaining entries 1..n, so removing entry 2 of [1,2,3] leaves [1,2].
            for (var i = 0; i < SectorMeters.Count; i++)
            {
                SectorMeters[i].SectorNumber.Value = i + 1;
            }
        });

        CancelCommand
            .Subscribe(() => RequestClose.Invoke(new DialogResult(ButtonResult.Cancel)))
            .AddTo(Disposable);

        OkCommand
            .Subscribe(CloseWithSave);

        // Re-evaluated on every collection change and holds the entry count; before the first
        // change it holds 0.
        LastSectorNumber =
            SectorMeters.CollectionChangedAsObservable()
                .Select(x => SectorMeters.Count)
                .ToReadOnlyReactivePropertySlim();
    }

    public InteractionMessenger MessageBoxMessenger { get; set; }
    public ReactiveCollection<SectorMeter> SectorMeters { get; } = new ReactiveCollection<SectorMeter>();
    public ReactivePropertySlim<int> CourseLength { get; } = new ReactivePropertySlim<int>();

    public string Title => R.Sector_settings_from_distance;

    public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

    public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

    public ReactiveCommand AddCommand { get; } = new ReactiveCommand();

    public ReactiveCommand<SectorMeter> RemoveCommand { get; } = new ReactiveCommand<SectorMeter>();

    public DialogCloseListener RequestClose { get; }
    public ReadOnlyReactivePropertySlim<int> LastSectorNumber { get; }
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
        CourseLength.Value = parameters.GetValue<int>("CourseLength");

        // Expects a list under "Sectors"; the key "CourseLength" must hold an int.
        var sectors = parameters.GetValue<IList<Sector>>("Sectors");

        // Cleared first so reopening does not append to earlier entries.
        SectorMeters.Clear();
        // Drops the final incoming sector and converts kilometers to whole meters by truncation,
        // e.g. 1.2345 km becomes 1234; an empty list yields no entries, because Take with a
        // negative count returns nothing.
        SectorMeters.AddRangeOnScheduler(sectors.Take(sectors.Count - 1).Select(x =>
            new SectorMeter(x.SectorNumber, (int) (x.Distance * 1000), false, CourseLength.Value)));
    }

    private bool Validate()
    {
        // Rejects the whole list if any distance is negative.
        if (!SectorMeters.All(x => x.MeterValue.Value >= 0))
            return false;

        // Distances must rise strictly, so [200, 200] or [500, 300] fail.
        for (var i = 1; i < SectorMeters.Count; i++)
        {
            var pre = SectorMeters[i - 1];
            var item = SectorMeters[i];

            if (pre.MeterValue.Value >= item.MeterValue.Value)
                return false;
        }

        // An empty list skips this check and is valid; otherwise the last distance must stay below
        // the course length, so with 1000 the list [200, 500, 999] passes and [200, 1000] fails.
        if (SectorMeters.Count >= 1)
        {
            var last = SectorMeters[^1];
            if (last.MeterValue.Value >= CourseLength.Value)
                return false;
        }

        return true;
    }

    private void CloseWithSave()
    {
        if (!Validate())
        {
            // On failure an error message is raised through the messenger and the dialog stays
            // open.
            MessageBoxMessenger.Raise(new InformationMessage(R.The_sector_distance_is_invalid_or_out_of_range_,
                R.Sector_settings_from_distance, MessageBoxImage.Error, "ErrorMessage"));
            return;
        }

        // Meters are turned back into kilometers, e.g. 1234 becomes 1.234, with a zero time for
        // each sector.
        var parameters = new DialogParameters
        {
            {
                "Sectors", SectorMeters.Select(x =>
                        new Sector(x.SectorNumber.Value, TimeSpan.Zero, x.MeterValue.Value / 1000.0, -1))
                    .ToList()
            }
        };
        RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = parameters });
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            // Only the subscriptions collected in Disposable are released here.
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


/// <summary>
/// Marks a value valid only when its text form parses as an int.
/// </summary>
public class IntAttribute : ValidationAttribute
{
    public IntAttribute(string errorMessage) : base(errorMessage)
    {
    }

    public override bool IsValid(object? value)
    {
        // A null value gives a null string, which fails to parse; "12" passes, "1.5" and "" fail.
        return int.TryParse(value?.ToString(), out _);
    }
}
