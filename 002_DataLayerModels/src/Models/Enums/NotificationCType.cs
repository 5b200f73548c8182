/*
 * Kinds of notification; Inspections, the sole member, has value zero.
 */
namespace DataLayer.Models.Enums
{
    public enum NotificationCType
    {
        Inspections
    }
}
