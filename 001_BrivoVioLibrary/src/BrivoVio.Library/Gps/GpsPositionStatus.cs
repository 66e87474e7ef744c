namespace BrivoVio.Library.Gps
{
    /// <summary>
    /// DataIsVaild is 0, the default value, so an unset status reads as this member.
    /// </summary>
    public enum GpsPositionStatus
    {
        DataIsVaild,
        DataIsInvalid,
    }
}
