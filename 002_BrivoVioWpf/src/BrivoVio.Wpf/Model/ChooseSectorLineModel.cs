/*
 * Wraps a course sector as a checkable list entry, where a null sector stands for a "none" choice.
 * The checked flag is a reactive property owned by an internal disposable group.
 */
using BrivoVio.Library.Course;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.ComponentModel;
using System.Reactive.Disposables;

namespace BrivoVio.Wpf.Model;

public class ChooseSectorLineModel : IDisposable
{
    public event PropertyChangedEventHandler? PropertyChanged;

    CompositeDisposable Disposable { get; } = new CompositeDisposable();

    public ChooseSectorLineModel(bool isChecked, bool isPreset, CourseSector sectorLine, CoursePackage package)
    {
        IsChecked = new ReactivePropertySlim<bool>(isChecked).AddTo(Disposable);
        IsPreset = isPreset;
        Package = package;
        SectorLine = sectorLine;
    }

    public ReactivePropertySlim<bool> IsChecked { get; set; }
    public bool IsPreset { get; }
    public CoursePackage? Package { get; set; }
    public CourseSector? SectorLine { get; set; }

    public string DisplayName
    {
        get
        {
            // The null check comes first, so a null sector shows the localized None text even for
            // a preset that has a package.
            if (SectorLine == null)
            {
                return Wpf.Properties.Resources.None;
            }
            // Non-preset entries, and presets without a package, show the sector's own name.
            // Presets with a package show the localized course name.
            if (!IsPreset || Package == null)
            {
                return SectorLine.Name;
            }
            return Package.DisplayLocalizedCourseName;
        }
    }

    #region IDisposable Support

    private bool disposedValue = false;

    /// <summary>
    /// Releases the IsChecked property once. Later calls find disposedValue set and do nothing.
    /// </summary>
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
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
