/*
 * Plain data holder pairing a section collection with two string lists, with no logic of its own.
 */
using torneTo.Web.Common;
using System.Collections.Generic;

namespace torneTo.BAL.Models.VariantManagement
{
    public class RevSmartDocsPagingCache
    {
        #region Properties
        public SmartDocsSectionCollection SmartDocsSections { get; set; }

        /// <summary>
        /// No initializer, so this stays null until a caller assigns a list.
        /// </summary>
        public List<string> DeletedItems { get; set; }

        public List<string> TraversedItems { get; set; }

        #endregion

    }
}
