/*
 * Wraps a course control line as a checkable list entry. The checked flag is a reactive property
 * owned by an internal disposable group. The display name depends on whether the entry is a
 * preset.
 */
using BrivoVio.Library.Course;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.ComponentModel;
using System.Reactive.Disposables;

namespace BrivoVio.Wpf.Model;

public class ChooseControlLineModel : IDisposable
{
    public event PropertyChangedEventHandler? PropertyChanged;

    CompositeDisposable Disposable { get; } = new CompositeDisposable();

    public ChooseControlLineModel(bool isChecked, bool isPreset, CourseControlLine controlLine, CoursePackage package)
    {
        IsChecked = new ReactivePropertySlim<bool>(isChecked).AddTo(Disposable);
        IsPreset = isPreset;
        Package = package;
        ControlLine = controlLine;
    }

    public ReactivePropertySlim<bool> IsChecked { get; set; }
    public bool IsPreset { get; }
    public CoursePackage? Package { get; set; }
    public CourseControlLine ControlLine { get; set; }

    public string? DisplayName
    {
        get
        {
            // Non-preset entries, and presets without a package, show the control line's own name.
            // Only presets that have a package show the package's localized course name.
            if (!IsPreset || Package == null)
            {
                return ControlLine.Name;
            }
            return Package.DisplayLocalizedCourseName;
        }
    }

    #region IDisposable Support

    private bool disposedValue = false;

    /// <summary>
    /// Disposing the group releases IsChecked. The flag turns repeated calls into no-ops, and
    /// finalization passes false so nothing managed is touched.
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
