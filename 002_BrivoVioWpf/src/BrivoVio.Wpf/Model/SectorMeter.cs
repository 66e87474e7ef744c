/*
 * Holds one sector's number and meter value as bindable reactive properties. IsEditable is the
 * negation of IsLastSector and follows its changes. When maxValue is given, MeterValue gets a
 * validator reporting "Out of range" for values below 0 or at or above maxValue; for example, a
 * maxValue of 500 accepts 0 through 499.
 */
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace BrivoVio.Wpf.Model;

public class SectorMeter : BindableBase, IDisposable
{
    private bool disposedValue;

    private CompositeDisposable Disposable { get; } = [];

    public SectorMeter(int sectorNumber, int meterValue, bool isLastSector = false, int? maxValue = null)
    {
        SectorNumber = new ReactiveProperty<int>(sectorNumber);
        MeterValue = new ReactiveProperty<int>(meterValue);
        IsLastSector = new ReactivePropertySlim<bool>(isLastSector);
        IsEditable = IsLastSector
            .Select(x => !x)
            .ToReadOnlyReactivePropertySlim(!isLastSector);

        if (maxValue != null)
        {
            MeterValue.SetValidateNotifyError(x =>
            {
                if ((x < 0) || x >= maxValue.Value)
                {
                    return "Out of range";
                }
                else
                {
                    return null;
                }
            });
        }

        // SectorNumber is not added, so Dispose leaves it undisposed.
        MeterValue.AddTo(Disposable);
        IsLastSector.AddTo(Disposable);
        IsEditable.AddTo(Disposable);
    }

    public ReactiveProperty<int> SectorNumber { get; }
    public ReactiveProperty<int> MeterValue { get; }
    public ReactivePropertySlim<bool> IsLastSector { get; }
    public ReadOnlyReactivePropertySlim<bool> IsEditable { get; }

    #region IDisposable
    /// <summary>
    /// disposedValue makes sure the collected properties are released only once.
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
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion

}
