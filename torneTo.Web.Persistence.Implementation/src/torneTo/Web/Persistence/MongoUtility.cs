using Integration.Mongo.SourceControl;

namespace torneTo.Web.Persistence
{
	/// <summary>
	/// Helper to the persistent server and persistent storage.
	/// </summary>
	public sealed class MongoUtility
	{
		/// <summary>
		/// Checks if the MongoD process is running on the machine
		/// </summary>
		/// <returns>True if running, else false</returns>
		public static bool CheckMongoDbServiceRuning()
		{
			// Reports only what MongoSourceController.IsAlive returns; this class does not start
			// or restart the service.
			return MongoSourceController.IsAlive();
		}
	}
}
