namespace torneTo.Web.Common
{
    public static partial class CommonUtility
    {
        /// <summary>
        /// Which side of a link comparison reads its links as of the baseline's creation time: a side
        /// whose revision is the current one reads the current links, an older revision its links as
        /// of that time.
        /// </summary>
        public static MatchLinkTimeToFileCreationTime GetCompareLinkStatusWithCreationTime(int firstRevision, int secondRevision, int currentRevision)
        {
            bool isFirstAsOf = firstRevision != currentRevision;
            bool isSecondAsOf = secondRevision != currentRevision;
            if (isFirstAsOf)
            {
                return isSecondAsOf ? MatchLinkTimeToFileCreationTime.CompareBoth : MatchLinkTimeToFileCreationTime.ComapareFirst;
            }
            return isSecondAsOf ? MatchLinkTimeToFileCreationTime.CompareSecond : MatchLinkTimeToFileCreationTime.DonotCompareBoth;
        }
    }
}
