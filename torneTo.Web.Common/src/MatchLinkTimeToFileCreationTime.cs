namespace torneTo.Web.Common
{
    public enum MatchLinkTimeToFileCreationTime
    {
        /// <summary>
        /// Values start at 1, so default 0 names no member.
        /// </summary>
        CompareBoth = 1,

        ComapareFirst = 2,

        CompareSecond = 3,

        DonotCompareBoth = 4,
        // FirstTimeAsOfAndSecondTimeAfterAndBefore -> CompareBoth, FirstTimeAsOfAndSecondTimeBefore
        // -> ComapareFirst, SecondTimeAsOfAndFirstTimeBefore -> CompareSecond, BothTimeBefore ->
        // DonotCompareBoth. Both sides being the same revision is a state of its own:
        BothFirstAndSecondAreEqual = 5,

    }
}
