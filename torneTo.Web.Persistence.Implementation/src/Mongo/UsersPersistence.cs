using Integration.Mongo.Users;
using torneTo.Web.Common;
using torneTo.Web.Persistence.Interfaces;
using System;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Implementation of persistence for Users Management
    /// </summary>
    public class UsersPersistence : IUsersManagementPersistence
    {

        #region Private member variables - Start

        /// <summary>
        /// users controller
        /// </summary>
        MongoUsersController mUserController;
        #endregion Private member variables - End


        public UsersPersistence()
        {
            // Each persistence instance creates its own controller, and every call is delegated to
            // it.
            mUserController = new MongoUsersController();
        }

        #region Public Methods - Start

        /// <summary>
        /// Saves given user in the persistence
        /// </summary>
        /// <param name="mrUser">Information about user to be saved</param>
        /// <returns>Status code</returns>
        public WAStatusCode SaveUser(MrUser mrUser)
        {
            // If the controller throws, the exception is logged and GenericError is returned.
            WAStatusCode statusCode = WAStatusCode.GenericError;

            try
            {
                statusCode = mUserController.SaveUser(mrUser);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return statusCode;
        }

        /// <summary>
        /// Gets the specific user details
        /// </summary>
        /// <param name="userId">Unique ID of the user</param>
        /// <returns>User info if found; null if not found</returns>
        public torneTo.Web.Common.MrUser GetMrRegisteredUser(String userId)
        {
            MrUser user = null;

            try
            {
                // Exceptions are logged and swallowed, so a lookup failure cannot be told apart
                // from a user that was not found.
                user = mUserController.GetMrRegisteredUser(userId);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return user;
        }

        /// <summary>
        /// Validates the user information
        /// </summary>
        /// <param name="userId">Unique ID of the user</param>
        /// <param name="password">Password of the user</param>
        /// <returns>Info about the user if validation is successful; null if user is not found</returns>
        public MrUser ValidateUser(String userId, String password)
        {
            // Unlike the other methods, exceptions from validation are not caught and reach the
            // caller.
            return mUserController.ValidateUser(userId, password);
        }

        /// <summary>
        /// Lock/block the user if invalid login attempts are exceeded.
        /// </summary>
        /// <param name="mrUser"></param>
        /// <returns>Returns the status of the operation</returns>
        public WAStatusCode BlockUserForInvalidAttempts(MrUser mrUser)
        {
            WAStatusCode statusCode = WAStatusCode.GenericError;

            try
            {
                // Failures are logged and reported as GenericError, so the caller cannot tell
                // whether the lock was applied.
                statusCode = mUserController.BlockUserForInvalidAttempts(mrUser);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return statusCode;
        }

        /// <summary>
        /// Gets an User with the specific userId for which SHA512 authentication has not been set.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public MrUser GetUserWithOldSHA256Authentication(String userId)
        {
            // Exceptions here are not caught and reach the caller.
            return mUserController.GetUserWithOldSHA256Authentication(userId);
        }
        #endregion Public Methods - End
    }
}
