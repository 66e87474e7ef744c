/*
 * Plain holder for a saved HUD setup: the main-video reverse flag, the layouts, and title text and
 * image path, all defaulting to empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Movie.Hud
{
    public class HudPersistentContainer
    {
        public bool IsReverseMainVideo { get; set; }
        public IEnumerable<CommonHudLayout> HudLayouts { get; set; } = Array.Empty<CommonHudLayout>();
        public string TitleText { get; set; } = string.Empty;
        public string TitleImagePath { get; set; } = string.Empty;
    }
}
