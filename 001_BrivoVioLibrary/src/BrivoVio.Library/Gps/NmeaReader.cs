/*
 * Reads comma-separated RMC-style lines from a text file one at a time and turns each into a
 * GprmcUncorrectedRow. It keeps the time as raw text and uses nullable numbers for fields that
 * fail to parse. ReadToEnd and the async wrappers all go through ReadLine on one StreamReader, so
 * every call advances the same position. Dispose closes that reader.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Geodesy;

namespace BrivoVio.Library.Gps
{
    public class NmeaReader : IDisposable, INmeaReader
    {
        private readonly StreamReader _stream;

        #region IDisposable Support
        private bool disposedValue = false; // 중복 호출을 검색하려면

        public NmeaReader(string fileName)
        {
            // The true argument lets a byte order mark override the UTF-8 default.
            _stream = new StreamReader(fileName, Encoding.UTF8, true);
        }
        public GprmcUncorrectedRow ReadLine()
        {
            string s = _stream.ReadLine();
            if (s == null) return null;

            // Lines with 16 or fewer fields are skipped by reading the next line recursively; null
            // is returned only at end of file.
            var token = s.Split(',');
            //ダミー対応
            if (token.Length <= 16)
                return ReadLine();
            GlobalCoordinates? coordinates;
            try
            {
                // If any of fields 13 to 16 is blank, the position comes from the degree-minute
                // fields 3 to 6; otherwise fields 16 and 14 hold decimal latitude and longitude,
                // with their hemisphere letters in 15 and 13.
                if (string.IsNullOrWhiteSpace(token[13]) || string.IsNullOrWhiteSpace(token[14]) || string.IsNullOrWhiteSpace(token[15]) || string.IsNullOrWhiteSpace(token[16]))
                {
                    coordinates = new GlobalCoordinates(new Angle(VideoLink2.NmeaResultToGprmcRowConverter.GprmcLatitudeToDegrees(token[3], token[4])), new Angle(VideoLink2.NmeaResultToGprmcRowConverter.GprmcLongitudeToDegrees(token[5], token[6])));
                }
                else
                {
                    //BINARY DATA
                    coordinates = new GlobalCoordinates(new Angle(VideoLink2.NmeaResultToGprmcRowConverter.ToDegress(token[16], token[15])), new Angle(VideoLink2.NmeaResultToGprmcRowConverter.ToDegress(token[14], token[13])));
                }
            }
            catch (Exception _)
            {
                // A coordinate that fails to parse does not drop the row; the row is kept with no
                // position and marked invalid.
                coordinates = null;
            }
            // Date field 9 and time field 1 are joined as text without parsing; status is valid
            // only for an "A" flag with a parsed position, and no checksum is computed, so every
            // row reports it valid.
            return new GprmcUncorrectedRow(
                time: token[9] + token[1],
                positionStatus: token[2] == "A" && coordinates != null
                    ? GpsPositionStatus.DataIsVaild
                    : GpsPositionStatus.DataIsInvalid,
                position: coordinates,
                speed: ParseFloat(token[7]),
                degreesTrue: ParseFloat(token[8]),
                magneticVariation: ParseFloat(token[10]),
                isChecksumValid: true);
        }

        /// <summary>
        /// Returns null rather than throwing for blank or non-numeric text.
        /// </summary>
        private static float? ParseFloat(string value)
        {
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                return result;
            return null;
        }

        public Task<GprmcUncorrectedRow> ReadLineAsync()
        {
            // Runs ReadLine on a thread-pool thread; it shares the reader's position with any
            // other call.
            return Task.Run<GprmcUncorrectedRow>(() => ReadLine());
        }

        public System.Collections.Generic.List<GprmcUncorrectedRow> ReadToEnd()
        {
            // 9000 is only a starting capacity; the list grows past it.
            var list = new System.Collections.Generic.List<GprmcUncorrectedRow>(9000);

            while (true)
            {
                var row = ReadLine();
                if (row == null) break;
                list.Add(row);
            }

            return list;
        }

        public Task<System.Collections.Generic.List<GprmcUncorrectedRow>> ReadToEndAsync()
        {
            return Task.Run<System.Collections.Generic.List<GprmcUncorrectedRow>>(() => ReadToEnd());
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_stream != null)
                    {
                        _stream.Dispose();
                    }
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
}
