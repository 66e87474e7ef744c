/*
 * Three executable path settings, each defaulting to an empty string.
 */
namespace BrivoVio.Library.Common;

public class MediaFileHelperOption
{
    public string EnginePath { get; set; } = string.Empty;
    public string ProbePath { get; set; } = string.Empty;
    public string PlayerPath { get; set; } = string.Empty;
}
