/*
 * Finds corners in a span of GPS rows by using a five-row moving-average speed. A row where the
 * average stops rising fixes the entry maximum. A later rise after a drop of more than
 * CornerSpeedThreshold fixes the minimum and stores a CornerSpeed in
 * container.CornerSpeedParams.CornerSpeeds. CornerRenderingIndexes then gets one entry per row of
 * the span: either -1, or the index of the corner shown on that frame from its minimum onward for
 * CornerSpeedDisplayLength. The helpers read absolute indexes of _video.Rows, while the stored
 * indexes are offsets from startIndex.
 */
using System;
using System.Linq;

namespace BrivoVio.Library.Movie.Mixer
{
    public class CornerSpeedMixer
    {
        private readonly MovieMixerOptions _options;
        private readonly MovieMixerVideoOptions _video;

        /// <summary>
        /// averageSample / 2 = 2, so row i uses rows i - 2 to i + 2, with fewer rows near the end
        /// of Rows.
        /// </summary>
        private readonly int averageSample = 5;

        public CornerSpeedMixer(MovieMixerOptions options, MovieMixerVideoOptions video)
        {
            _options = options;
            _video = video;
        }

        public void AddCornerSpeedData(int startIndex, int endIndex, MovieParamsContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // asc is set once the average stops rising and the maximum has been taken; it is
            // cleared when a rise comes without a large enough drop.
            var asc = false; // 速度増加中か
            double oldSpeed = 0;

            // 速度増減状態と最小最大速度を調べる
            CornerSpeed temporaryCornerSpeed = new CornerSpeed();
            for (int i = startIndex; i <= endIndex; i++)
            {
                float speed = GetAverageSpeed(i);
                if (speed > oldSpeed)
                {
                    // Example with threshold 10 and averages 80, 90, 85, 70, 72: at 85 the average
                    // stops rising, so MaxSpeed is taken from that row's window and asc is set. At
                    // 72 the average rises again after 70, and if MaxSpeed - 70 exceeds 10, the
                    // corner is stored with its minimum taken at the row of 72, one row after the
                    // lowest average.
                    if (asc && temporaryCornerSpeed.MaxSpeed - oldSpeed > _options.CornerSpeedThreshold)
                    {
                        temporaryCornerSpeed.MinSpeed = (int)GetMinimumSpeed(i);
                        temporaryCornerSpeed.MinSpeedIndex = i - startIndex;
                        container.CornerSpeedParams.CornerSpeeds.Add(temporaryCornerSpeed);
                        temporaryCornerSpeed = new CornerSpeed();
                    }
                    else if (asc)
                    {
                        // A rise after too small a drop discards the candidate, so the next
                        // non-rising row takes a fresh maximum.
                        temporaryCornerSpeed.MaxSpeed = int.MinValue;
                        temporaryCornerSpeed.MaxSpeedIndex = int.MinValue;
                        asc = false;
                    }
                }
                else if (asc == false)
                {
                    temporaryCornerSpeed.MaxSpeed = (int)GetMaximumSpeed(i);
                    temporaryCornerSpeed.MaxSpeedIndex = i - startIndex;
                    asc = true;
                }
                oldSpeed = speed;
            }

            // AddRange appends endIndex - startIndex + 1 entries of -1.
            container.CornerSpeedParams.CornerRenderingIndexes.AddRange(Enumerable.Repeat(-1, endIndex - startIndex + 1));
            for (int i = 0; i < container.CornerSpeedParams.CornerSpeeds.Count; i++)
            {
                CornerSpeed speeds = container.CornerSpeedParams.CornerSpeeds[i];
                // For 3 s at 10 Hz, Math.Round gives 30, so offsets MinSpeedIndex to MinSpeedIndex
                // + 30 inclusive point to corner i. Later corners overwrite earlier ones where
                // windows overlap, and the Count check drops offsets past the end.
                double calculateEndTime = speeds.MinSpeedIndex + Math.Round(_options.CornerSpeedDisplayLength.TotalSeconds * _video.Rows.Rate);
                for (int j = speeds.MinSpeedIndex; j <= calculateEndTime; j++)
                {
                    if (container.CornerSpeedParams.CornerRenderingIndexes.Count > j)
                    {
                        container.CornerSpeedParams.CornerRenderingIndexes[j] = i;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the mean SpeedKm of the window centred on index, e.g. rows 8 to 12 for index 10;
        /// indexes 0 and 1 return their own speed.
        /// </summary>
        private float GetAverageSpeed(int index)
        {
            var startIndex = averageSample / 2;
            if (index < startIndex)
            {
                // 先頭の場合だけどうしようもない
                return _video.Rows[index].SpeedKm;
            }

            return _video.Rows.Skip(index - startIndex).Take(averageSample).Average(x => x.SpeedKm);
        }

        /// <summary>
        /// Uses the same window as GetAverageSpeed but returns the lowest raw SpeedKm;
        /// GetMaximumSpeed returns the highest.
        /// </summary>
        private float GetMinimumSpeed(int index)
        {
            var startIndex = averageSample / 2;
            if (index < startIndex)
            {
                // 先頭の場合だけどうしようもない
                return _video.Rows[index].SpeedKm;
            }

            return _video.Rows.Skip(index - startIndex).Take(averageSample).Min(x => x.SpeedKm);
        }

        private float GetMaximumSpeed(int index)
        {
            var startIndex = averageSample / 2;
            if (index < startIndex)
            {
                // 先頭の場合だけどうしようもない
                return _video.Rows[index].SpeedKm;
            }

            return _video.Rows.Skip(index - startIndex).Take(averageSample).Max(x => x.SpeedKm);
        }
    }
}
