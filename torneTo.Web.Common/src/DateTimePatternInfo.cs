namespace torneTo.Web.Common
{
    using System;

    /// <summary>
    /// The date-time display settings of a collection (pattern, UTC conversion, time stamp) with the
    /// user's time-zone offset, read once and applied to every date formatted through it.
    /// </summary>
    public class DateTimePatternInfo
    {
        private readonly string mPattern;
        private readonly float mTzOffset;
        private readonly bool mUtcApply;
        private readonly bool mIsTimeStampShow;

        public DateTimePatternInfo(string collectionId, string collectionName, float tzoffset)
        {
            mPattern = CommonUtility.GetDateTimePattern(collectionId, collectionName);
            mUtcApply = CommonUtility.GetUtcApplySetting(collectionId, collectionName);
            mIsTimeStampShow = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
            mTzOffset = tzoffset;
        }

        public string GetFormattedDateTimePattern(DateTime dateTime)
        {
            return CommonUtility.GetFormattedDateTimePattern(dateTime, mPattern, mTzOffset, mUtcApply, mIsTimeStampShow);
        }
    }
}
