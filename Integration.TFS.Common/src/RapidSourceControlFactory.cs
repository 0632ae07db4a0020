using Torrarix.TfsClients.Api;
using Integration.TFS.TFS2017.Implementation.RapidSc;

namespace Integration.TFS.Common
{
    /// <summary>
    /// Provides the means for retrieving RapidSourceControl interface implementation types.
    /// </summary>
    public sealed class RapidSourceControlFactory
    {
        /// <summary>
        /// Provides a concrete implementation of the IRapidSourceControl interface based on the types provided.
        /// </summary>
        /// <param name="types">The type of interface implementation to be returned.</param>
        /// <returns>Returns a concrete implementation of the rapid source control interface requested.</returns>
        public static IRapidSourceControl GetInstance(RapidSourceControlTypes types)
        {
            // Any value other than Tfvc or Git, including an uncast zero, falls through and the
            // method returns null.
            var returnVal = default(IRapidSourceControl);

            switch (types)
            {
                // A new handler is built on every call, so callers never share an instance.
                case RapidSourceControlTypes.Tfvc:
                    returnVal = new TfvcRapidSc();
                    break;
                case RapidSourceControlTypes.Git:
                    returnVal = new GitRapidSc();
                    break;
            }

            return returnVal;
        }
    }
}
