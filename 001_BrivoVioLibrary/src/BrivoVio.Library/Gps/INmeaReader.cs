using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrivoVio.Library.Gps
{
    /// <summary>
    /// Each read comes in synchronous and Task-returning forms, yielding one row or a list of rows.
    /// </summary>
    public interface INmeaReader
    {
        GprmcUncorrectedRow ReadLine();

        Task<GprmcUncorrectedRow> ReadLineAsync();

        List<GprmcUncorrectedRow> ReadToEnd();

        Task<List<GprmcUncorrectedRow>> ReadToEndAsync();
    }
}
