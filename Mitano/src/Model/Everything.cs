namespace Mitano.Model
{
    /// <summary>
    /// Depth values for CalendarItem.Equals(object, int).
    /// </summary>
    public static class Everything
    {
        /// <summary>Compare every field.</summary>
        public const int All = int.MaxValue;
    }
}
