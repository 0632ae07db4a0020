/*
 * Declares a fetcher that turns a shared VirtualDataCache into virtual work items. Its parent,
 * children and definition properties let fetchers be linked into a tree.
 */
using Integration.TFS.Utility;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;

namespace Torrarix.TfsClients.Api
{
    public interface IVirtualWorkItemFetcher
    {
        /// <summary>
        /// Every argument after virtualData is optional and defaults to null, so a fetcher can be
        /// called with the cache alone. A caller may also pass its own Random.
        /// </summary>
        List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher = null, List<IVirtualWorkItemFetcher> childernFetcher = null, object parentData = null, object childData = null, Random random = null, DateTimePatternInfo dateTimePatternInfo = null);

        List<IVirtualWorkItemFetcher> Children { get; set; }

        VirtualWorkItemDefinition Definition { get; set; }

        IVirtualWorkItemFetcher ParentFetcher { get; set; }

        List<VirtualWorkItemDefinition> ChildrenDefinition { get; set; }

        object ChildData { get; set; }

        object ParentData { get; set; }
    }
}
