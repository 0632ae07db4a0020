/*
 * The result of a copy run: the ids of created work items, a log and a summary, all set once in
 * the constructor and then exposed through getters only.
 */
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    public class CopyResult
    {
        List<int> mCopyResult;
        string mLog;
        string mCopyResultSumary;
        public CopyResult(List<int> copyResult, string toString, string copyResultSumary)
        {
            // The list is stored as passed, so changes the caller makes to it later show through
            // CreatedWorkItems.
            mCopyResult = copyResult;
            // The constructor argument named toString becomes Log.
            mLog = toString;
            mCopyResultSumary = copyResultSumary;
        }

        public List<int> CreatedWorkItems
        {
            get
            {
                return mCopyResult;
            }
        }

        public string Log
        {
            get
            {
                return mLog;
            }
        }

        public string CopyResultSumary
        {
            get
            {
                return mCopyResultSumary;
            }
        }
    }
}
