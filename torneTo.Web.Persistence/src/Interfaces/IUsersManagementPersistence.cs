/*
 * Declares user registration, credential validation, blocking after invalid attempts, and lookup
 * of users on older SHA256 authentication.
 */
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Interfaces
{
    public interface IUsersManagementPersistence
    {
        WAStatusCode SaveUser(MrUser mrUser);

        MrUser GetMrRegisteredUser(string userId);
        MrUser ValidateUser(string userId, string password);

        WAStatusCode BlockUserForInvalidAttempts(MrUser mrUser);

        MrUser GetUserWithOldSHA256Authentication(string userId);
    }
}
