/*
 * Plain immutable message holding a sector count, not a Prism event.
 */
namespace BrivoVio.Wpf.Message;

public class LapDataBindingUpdateEvent
{
    public int SectorCount { get; private set; }

    public LapDataBindingUpdateEvent(int sectorCount)
    {
        SectorCount = sectorCount;
    }
}
