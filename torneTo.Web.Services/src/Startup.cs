/*
 * OWIN startup hook whose Configuration receives the app builder and registers nothing.
 */
using Owin;

namespace torneTo.Web.Services
{
    public class Startup
    {
        private const string DEFAULT_DATABASE_STRING = "DefaultDatabase";
        private const string HANGFIRE_REDIS_CONNECTION_STRING = "Hangfire.RedisCache.ConnectionString";

        public void Configuration(IAppBuilder app)
        {
        }
    }
}
