/*
 * Checks that switching a work item rewrites stored variant records. A variant whose source is
 * work item 5 is stored, item 5 is switched for item 9 at revision 2 and update 3, and the variant
 * is then found under 9 with its target left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Variant_Management;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using Xunit;

namespace torneTo.Tests.Mongo
{
    public class MongoVariantControllerTests
    {
        [Fact]
        public void SwitchPointsTheVariantRecordsOfTheSwitchedOutWorkItemAtTheReplacement()
        {
            string collectionId = Guid.NewGuid().ToString();
            var controller = new MongoVariantController(collectionId);
            controller.AddVariantInfo(new List<Variant> { new Variant { Id = Guid.NewGuid().ToString(), CollectionId = collectionId, VariantGroup = "VG5",
                SourceWorkItem = new VariantWorkItemInfo { WorkItemId = 5 }, TargetWorkItem = new VariantWorkItemInfo { WorkItemId = 6 } } }, Variant.COLLECTION_NAME);

            // The first argument is passed as null, and the call's Result must be true.
            Assert.True(controller.UpdateContextWorkItemIdOnSwitch(null, 5, new RevWorkItemInfo { WorkItemId = 9, WorkItemRev = 2, WorkItemUpdateId = 3 }).Result);

            var variants = (VariantCollection)controller.GetVariantInfo(9, Variant.COLLECTION_NAME).Tag;
            Assert.Equal(6, variants.TargetVariantCollection.Single().TargetWorkItem.WorkItemId);
            // The replacement's update id, 3, lands on the variant's source work item, while the
            // target keeps id 6.
            Assert.Equal(3, variants.TargetVariantCollection.Single().SourceWorkItem.WorkItemUpdateId);
        }
    }
}
