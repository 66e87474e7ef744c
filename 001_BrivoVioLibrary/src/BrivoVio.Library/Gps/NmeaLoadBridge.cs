/*
 * Loads an NMEA file through GPSReadData.readNmeaData, logs its statistics and skipped rows, and
 * converts the raw rows into a GprmcCollection named after the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoVio.Library.Gps.VideoLink2;
using BrivoVio.Library.Gps.VideoLink2.Common;
using Serilog;

namespace BrivoVio.Library.Gps
{
    public static class NmeaLoadBridge
    {
        public static GprmcCollection GetParsedGpsData(string path)
        {
            // A null or empty path returns an empty collection with -1 for both numbers instead of
            // throwing; Path.GetFileName gives a null or empty name for it.
            if (string.IsNullOrEmpty(path))
            {
                return new GprmcCollection(-1, -1, Path.GetFileName(path));
            }

            try
            {
                var readNmeaResult = GPSReadData.readNmeaData(path);

                // Duration is the row count divided by the rate in integer arithmetic, so 1205
                // rows at 10 gives 120 seconds; a rate of 0 throws here and ends up wrapped below.
                Log.Information($"GPS data loaded. Total row(s): {readNmeaResult.CauseData.Count}, Detected rate: {readNmeaResult.GpsRate}, Invalid header data: {readNmeaResult.InvalidDataCount}, GPS duration: {TimeSpan.FromSeconds(readNmeaResult.CauseData.Count / readNmeaResult.GpsRate)}.");

                if (readNmeaResult.ReadFailedExceptions.Count >= 1)
                {
                    Log.Warning($"Skipped {readNmeaResult.ReadFailedExceptions.Count} GPS data.");
                    Log.Warning("============================");

                    foreach (var ex in readNmeaResult.ReadFailedExceptions)
                    {
                        Log.Warning(ex, "GPS data were skipped. cause: ");
                    }

                    Log.Warning("============================");
                }

                if (readNmeaResult.CauseData != null && readNmeaResult.CauseData.Count >= 1)
                {
                    var rows = NmeaResultToGprmcRowConverter.Convert(readNmeaResult.CauseData).ToList();
                    return new GprmcCollection(rows.AsReadOnly(), readNmeaResult.GpsRate, readNmeaResult.InvalidDataCount, Path.GetFileName(path));
                }
            }
            catch (Exception e)
            {
                // Any failure, including a row rejected by the converter, is logged and rethrown
                // as GprmcLoadFailedException with the original as the inner exception.
                Log.Warning(e, "Failed load gps data.");
                throw new GprmcLoadFailedException(e.Message, e);
            }

            // Reached when the file is read without error but yields no rows.
            return new GprmcCollection(-1, -1, Path.GetFileName(path));
        }
    }
}
