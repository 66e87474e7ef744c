/*
 * Computes a running distance for each lap, restarting at zero per lap, and stores it in whole
 * metres at each row's offset from startIndex. Rows that no exported lap covers keep -1.
 */
using System;
using System.Linq;

namespace BrivoVio.Library.Movie.Mixer
{
    public class TripMixer
    {
        private readonly MovieMixerOptions _options;
        private readonly MovieMixerVideoOptions _video;
        public TripMixer(MovieMixerOptions options, MovieMixerVideoOptions video)
        {
            _options = options;
            _video = video;
        }

        public void AddTripData(int startIndex, int endIndex, MovieParamsContainer container)
        {
            if (container == null) { throw new ArgumentNullException(nameof(container)); }

            var tripParams = container.TripParams;
            tripParams.Trips.AddRange(Enumerable.Repeat(-1, endIndex - startIndex + 1));
            foreach (var lap in _video.ExportLaps)
            {
                double totalDistance = 0;
                for (int i = lap.StartIndex; i <= lap.EndIndex; i++)
                {
                    var row = _video.Rows[i];
                    // km/h ÷ 3.6 gives m/s, and dividing by the row rate gives metres per row. For
                    // example, 72 km/h at 10 rows/s adds 2 m per row.
                    totalDistance += row.SpeedKm / 3.6 / _video.Rows.Rate;
                    // Rows before startIndex still add to the lap's distance but have no slot to
                    // store it in.
                    if (i - startIndex >= 0)
                    {
                        tripParams.Trips[i - startIndex] = (int)Math.Round(totalDistance);
                    }
                }
            }
        }

    }
}
