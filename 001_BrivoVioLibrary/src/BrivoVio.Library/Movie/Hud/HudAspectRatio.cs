namespace BrivoVio.Library.Movie.Hud
{
    /// <summary>
    /// Scaling modes for fitting a HUD image into its layout rectangle.
    /// </summary>
    public enum HudAspectRatio
    {
        StretchToFit,
        Proportional,
        StretchXOnly,
    }
}
