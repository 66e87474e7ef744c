/*
 * Obsolete set of settings for generating movie parts: layouts, source video path and time range,
 * output paths and frame size, with the parameter container passed in at construction.
 */
using BrivoVio.Library.Movie.Hud;
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie;

[Obsolete]
public class MoviePartsGeneratorOptions {
    public MoviePartsGeneratorOptions(MovieParamsContainer movieParamsContainer) {
        MovieParamsContainer = movieParamsContainer;
    }

    public List<CommonHudLayout> EditorLayouts { get; set; } = new();
    public string VideoPath { get; set; } = string.Empty;
    public TimeSpan VideoStartTime { get; set; }
    public TimeSpan VideoContentLength { get; set; }
    public string OutPath { get; set; } = string.Empty;
    public string SaveDirectory { get; set; } = string.Empty;
    public int Height { get; set; }
    public int Width { get; set; }

    /// <summary>
    /// Unlike the other strings, this has no initializer, so it is null until set.
    /// </summary>
    public string ParamsContainerPath { get; set; }
    public MovieParamsContainer MovieParamsContainer { get; set; }
}
