namespace DataLayer.Utilities
{
    // Date and time as the lists show them.
    public static class DateFormat
    {
        public static string Timeformat(this DateTime value) => value.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);

        public static string Dateformat(this DateTime? value) => value.HasValue ? value.Value.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) : "";
    }
}
