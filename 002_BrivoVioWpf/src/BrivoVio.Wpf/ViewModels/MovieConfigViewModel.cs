/*
 * Holds the movie settings as validated reactive properties and copies them to and from the Config
 * owned by the config service. Each property's Range attribute is wired into validation in the
 * constructor. IsValid merges every property's error stream and is true only while none has
 * errors. LoadFromConfig fills the fields from Config, and SaveToConfig writes them back and then
 * asks the service to persist.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BrivoVio.Wpf.Helper;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace BrivoVio.Wpf.ViewModels;

public class MovieConfigViewModel
{
    private readonly ConfigService _configService;

    /// <summary>
    /// Read through the service on each access, so it always reaches whichever Config object the
    /// service holds at that moment.
    /// </summary>
    private Config Config => _configService.Config;
    
    public ReadOnlyReactivePropertySlim<bool> IsValid { get; }
    
    [Range(1, 999)]
    public ReactiveProperty<int> CornerSpeedThreshold { get; } = new ReactiveProperty<int>(1, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
    
    [Range(1, 30)]
    public ReactiveProperty<int> CornerSpeedSeconds { get; } = new ReactiveProperty<int>(1, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

    [Range(1, 30)]
    public ReactiveProperty<int> SectorTimeSeconds { get; } = new ReactiveProperty<int>(1, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

    [Range(1, 30)]
    public ReactiveProperty<int> LapTimeSeconds { get; } = new ReactiveProperty<int>(1, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

    /// <summary>
    /// The upper bound 24 * 60 * 60 is 86400 seconds, one day.
    /// </summary>
    [Range(0, 24 * 60 * 60)]
    public ReactiveProperty<int> LapBeforeMarginSeconds { get; } = new ReactiveProperty<int>(0, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

    [Range(0, 24 * 60 * 60)]
    public ReactiveProperty<int> LapAfterMarginSeconds { get; } = new ReactiveProperty<int>(0, mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
    
    public MovieConfigViewModel(ConfigService configService)
    {
        _configService = configService;
        
        // The expression names the property so the Range attribute on it is found. Without this
        // call, values outside the range raise no errors.
        CornerSpeedThreshold.SetValidateAttribute(() => CornerSpeedThreshold);
        CornerSpeedSeconds.SetValidateAttribute(() => CornerSpeedSeconds);
        SectorTimeSeconds.SetValidateAttribute(() => SectorTimeSeconds);
        LapTimeSeconds.SetValidateAttribute(() => LapTimeSeconds);
        LapBeforeMarginSeconds.SetValidateAttribute(() => LapBeforeMarginSeconds);
        LapAfterMarginSeconds.SetValidateAttribute(() => LapAfterMarginSeconds);
        
        // CombineLatest emits only once every error stream has produced a value, so the initial
        // true covers the time before that.
        IsValid = GetValidatableProperties()
            .Select(x => x.ObserveHasErrors)
            .CombineLatestValuesAreAllFalse()
            .ToReadOnlyReactivePropertySlim(initialValue: true);
    }

    private IHasErrors[] GetValidatableProperties()
    {
        // IsValid is not yet assigned when this runs, so the null check leaves it out.
        return GetType().GetProperties()
            .Select(x => x.GetValue(this))
            .Where(x => x is not null && x is IHasErrors)
            .Select(x => (IHasErrors)x!)
            .ToArray();
    }

    public void LoadFromConfig()
    {
        CornerSpeedThreshold.Value = Config.CornerSpeedThreshold;
        CornerSpeedSeconds.Value = Config.CornerSpeedSeconds;
        SectorTimeSeconds.Value = Config.SectorTimeSeconds;
        LapTimeSeconds.Value = Config.LapTimeSeconds;
        LapBeforeMarginSeconds.Value = Config.LapBeforeMarginSeconds;
        LapAfterMarginSeconds.Value = Config.LapAfterMarginSeconds;
    }

    public void SaveToConfig()
    {
        Config.CornerSpeedThreshold = CornerSpeedThreshold.Value;
        Config.CornerSpeedSeconds = CornerSpeedSeconds.Value;
        Config.SectorTimeSeconds = SectorTimeSeconds.Value;
        Config.LapTimeSeconds = LapTimeSeconds.Value;
        Config.LapBeforeMarginSeconds = LapBeforeMarginSeconds.Value;
        Config.LapAfterMarginSeconds = LapAfterMarginSeconds.Value;
        // Save is called only after all six values are copied, so it persists the full set at
        // once.
        _configService.Save();
    }
}
