/*
 * Flattens trees of meta-info nodes and of sections into caller-supplied lists, and stamps update
 * IDs onto a section tree from an Id-to-UpdateId map. Each public method logs start and end, times
 * its private Core counterpart, and logs the elapsed time. The Core methods walk the tree
 * depth-first, node before children, and each recursive call has its own try/catch, so an
 * exception is logged and the traversal goes on with the next sibling.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.BAL;

public sealed class SmartDocRepoUtility
{
    public static void GetSmartDocsMetaInfoCollectionRecursively(SmartDocsMetaInfo smartDocsMetaInfo, ref List<SmartDocsMetaInfo> smartDocsMetaInfos)
    {
        DebugLogger.LogStart("SmartDocRepoUtility", "GetSmartDocsMetaInfoCollectionRecursively");
        // Elapsed time is measured in raw ticks from DateTime.Now; the same variable holds the
        // start value and later the difference.
        long time_diff = DateTime.Now.Ticks;

        GetSmartDocsMetaInfoCollectionRecursivelyCore(smartDocsMetaInfo, ref smartDocsMetaInfos);

        time_diff = DateTime.Now.Ticks - time_diff;
        // The tick count becomes a DateTime counted from year 1, so its Minute, Second and
        // Millisecond parts read off the duration: 15,000,000 ticks prints as 0 mins, 1 secs and
        // 500 milliseconds.
        DebugLogger.LogInfo($"***Time taken to GetSmartDocsMetaInfoCollectionRecursively: {new DateTime(time_diff).Minute}mins and {new DateTime(time_diff).Second}secs and {new DateTime(time_diff).Millisecond} milliseconds.");
        DebugLogger.LogEnd("SmartDocRepoUtility", "GetSmartDocsMetaInfoCollectionRecursively");
    }

    /// <summary>
    /// Appends the node before recursing, so a parent always comes before its descendants in the
    /// list. A null node adds nothing.
    /// </summary>
    private static void GetSmartDocsMetaInfoCollectionRecursivelyCore(SmartDocsMetaInfo smartDocsMetaInfo, ref List<SmartDocsMetaInfo> smartDocsMetaInfos)
    {
        try
        {
            if (smartDocsMetaInfo != null)
            {
                // Adding to a null list throws here; the catch logs it and the caller gets no
                // entries.
                smartDocsMetaInfos.Add(smartDocsMetaInfo);

                // A null or empty Children list ends recursion at this node.
                if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
                {
                    foreach (var childSmartDocsMetaInfo in smartDocsMetaInfo.Children)
                    {
                        // An exception inside this child's call is caught in that call, so the
                        // remaining siblings are still visited.
                        GetSmartDocsMetaInfoCollectionRecursivelyCore(childSmartDocsMetaInfo, ref smartDocsMetaInfos);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DebugLogger.LogError(ex);
        }
    }

    public static void GetSmartDocsSectionsInfoCollectionRecursively(SmartDocsSection smartDocsSection, ref List<SmartDocsSection> smartDocsSections)
    {
        DebugLogger.LogStart("SmartDocRepoUtility", "GetSmartDocsSectionsInfoCollectionRecursively");
        long time_diff = DateTime.Now.Ticks;

        GetSmartDocsSectionsInfoCollectionRecursivelyCore(smartDocsSection, ref smartDocsSections);

        time_diff = DateTime.Now.Ticks - time_diff;
        DebugLogger.LogInfo($"***Time taken to GetSmartDocsSectionsInfoCollectionRecursively: {new DateTime(time_diff).Minute}mins and {new DateTime(time_diff).Second}secs and {new DateTime(time_diff).Millisecond} milliseconds.");
        DebugLogger.LogEnd("SmartDocRepoUtility", "GetSmartDocsSectionsInfoCollectionRecursively");
    }

    /// <summary>
    /// Same pre-order walk as the meta-info version, but it follows the Childrens property.
    /// </summary>
    private static void GetSmartDocsSectionsInfoCollectionRecursivelyCore(SmartDocsSection smartDocsSection, ref List<SmartDocsSection> smartDocsSections)
    {
        try
        {
            if (smartDocsSection != null)
            {
                smartDocsSections.Add(smartDocsSection);

                if (smartDocsSection.Childrens != null && smartDocsSection.Childrens.Count > 0)
                {
                    foreach (var childSmartDocsSection in smartDocsSection.Childrens)
                    {
                        GetSmartDocsSectionsInfoCollectionRecursivelyCore(childSmartDocsSection, ref smartDocsSections);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DebugLogger.LogError(ex);
        }
    }

    public static void SetUpdateIdInSmartDocsSectionCollectionRecursively(SmartDocsSection smartDocsSection, Dictionary<int, int> updateIds)
    {
        DebugLogger.LogStart("SmartDocRepoUtility", "SetUpdateIdInSmartDocsSectionCollectionRecursively");
        long time_diff = DateTime.Now.Ticks;

        SetUpdateIdInSmartDocsSectionCollectionRecursivelyCore(smartDocsSection, updateIds);

        time_diff = DateTime.Now.Ticks - time_diff;
        DebugLogger.LogInfo($"***Time taken to SetUpdateIdInSmartDocsSectionCollectionRecursively: {new DateTime(time_diff).Minute}mins and {new DateTime(time_diff).Second}secs and {new DateTime(time_diff).Millisecond} milliseconds.");
        DebugLogger.LogEnd("SmartDocRepoUtility", "SetUpdateIdInSmartDocsSectionCollectionRecursively");
    }

    /// <summary>
    /// Only sections whose Id is a key in updateIds change; for updateIds {5: 12}, a section with
    /// Id 5 gets UpdateId 12 and all others keep their value.
    /// </summary>
    private static void SetUpdateIdInSmartDocsSectionCollectionRecursivelyCore(SmartDocsSection smartDocsSection, Dictionary<int, int> updateIds)
    {
        try
        {
            if (smartDocsSection != null)
            {
                // A null updateIds throws here, and the catch logs it, leaving this subtree
                // unchanged.
                if (updateIds.ContainsKey(smartDocsSection.Id))
                    smartDocsSection.UpdateId = updateIds[smartDocsSection.Id];

                if (smartDocsSection.Childrens != null && smartDocsSection.Childrens.Count > 0)
                {
                    foreach (var childSmartDocsSection in smartDocsSection.Childrens)
                    {
                        // Children are processed even when the parent's Id has no entry in the
                        // map.
                        SetUpdateIdInSmartDocsSectionCollectionRecursivelyCore(childSmartDocsSection, updateIds);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DebugLogger.LogError(ex);
        }
    }
}
