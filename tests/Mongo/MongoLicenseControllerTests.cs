/*
 * Stores two node-lock floating seats, one busy with two instances and one idle for two hours. It
 * then checks that idle removal drops only the idle seat and that checkouts count the busy seat
 * down and then remove it.
 */
using System;
using System.Linq;
using Integration.Mongo.License;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Mongo
{
    public class MongoLicenseControllerTests
    {
        [Fact]
        public void FloatingSeatIsFreedWithItsLastInstanceOrWhenIdle()
        {
            var controller = new MongoLicenseController();
            // Unique user names keep these seats apart from other data in the shared collection,
            // and the seats filter selects only them.
            string busy = "busy" + Guid.NewGuid().ToString("N"), idle = "idle" + Guid.NewGuid().ToString("N");
            controller.AddLicenseInfo(LicenseType.NODELOCK, new NodeLockFloatingInfoCollection
            {
                new NodeLockFloatingInfo { UniqueId = Guid.NewGuid(), UserName = busy, UserInstances = 2, LastAccessDateTime = DateTime.UtcNow },
                new NodeLockFloatingInfo { UniqueId = Guid.NewGuid(), UserName = idle, UserInstances = 1, LastAccessDateTime = DateTime.UtcNow.AddHours(-2) }
            }, NodeLockFloatingInfo.COLLECTION_NAME);
            Assert.True(controller.IsLicenseModelExist(LicenseType.NODELOCK, NodeLockFloatingInfo.COLLECTION_NAME));
            Func<NodeLockFloatingInfo[]> seats = () => ((NodeLockFloatingInfoCollection)controller.GetNodeLockFloatingUsersList().Tag).Where(s => s.UserName == busy || s.UserName == idle).ToArray();

            // With "60", RemoveUsersFromNLFloatingList returns the seat idle for two hours in its
            // Tag. The busy seat, accessed just now, stays, as the Single call below shows.
            Assert.Contains(idle, (System.Collections.Generic.List<string>)controller.RemoveUsersFromNLFloatingList("60").Tag);
            // Checking out the upper-cased name still matches the busy seat and lowers its
            // instances from 2 to 1.
            controller.CheckOutNodeLockFloatingUser(busy.ToUpper());
            Assert.Equal(1, seats().Single().UserInstances);
            // Checking out the last instance removes the seat.
            controller.CheckOutNodeLockFloatingUser(busy);
            Assert.Empty(seats());
        }
    }
}
