namespace DataLayer.Models.Enums
{
    // Events of a trip's log.
    public enum TripLogStatus
    {
        trip_interrupted
    }
}
