/*
 * Forwards each call about dynamic prompts, custom instructions and standalone admin settings to
 * one Mongo controller and hands back its result. Each method starts from a failure value, which
 * is null for reads and WAStatusCode.GeneralError for writes. It replaces that value with the
 * controller's answer. On any exception it logs through DebugLogger and returns the failure value
 * instead of throwing. Callers therefore cannot tell a logged error apart from a controller that
 * itself returned null or GeneralError.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using torneTo.Web.Persistence.Interfaces.Copilot4Devops;
using Integration.Mongo.Copilot4Devops;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    public class CopilotPersistence : ICopilot4Devops
    {
        #region private members

       
        /// <summary>
        /// Created once in the constructor and used by every method below; nothing in this class
        /// reassigns it.
        /// </summary>
        private Integration.Mongo.Copilot4Devops.MongoCopilot4DevopsContoller mMongoCopilotController;
        #endregion

        #region constructor
        public CopilotPersistence()
        {
            mMongoCopilotController = new Integration.Mongo.Copilot4Devops.MongoCopilot4DevopsContoller();
        }

       

        #endregion

        public List<SaveDPInfo> GetSavedDynamicPromptInfo(string CollectionId, string ProjectId)
        {
            // Stays null if the controller throws, so the caller gets null both for an error and
            // for an empty lookup.
            List<SaveDPInfo> DPList = null;
            try
            {
                DPList = mMongoCopilotController.GetSavedDynamicPromptInfo(CollectionId, ProjectId);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return DPList;
        }

        public WAStatusCode SaveDynamicPromptInfo(SaveDPInfo saveDP, bool isoverwrite)
        {
            // GeneralError is the default so that a thrown exception still yields a failure code;
            // the overwrite flag goes to the controller unchecked.
            WAStatusCode status = WAStatusCode.GeneralError;
            try
            {

                status = mMongoCopilotController.SaveDynamicPromptInfo(saveDP, isoverwrite);

            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return status;
        }

        public WAStatusCode SaveCustomInstructions(CopilotCustomInstructions instructions)
        {
            WAStatusCode status = WAStatusCode.GeneralError;
            try
            {
                status = mMongoCopilotController.SaveCustomInstructions(instructions);

            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return status;
        }

        public CopilotCustomInstructions GetCopilotCustomInstructions(string collectionId, string projectId,  string userId,  CopilotComponent component)
        {
            CopilotCustomInstructions instructions = null;
            try
            {

                // Instructions are looked up by collection, project, user and component together,
                // passed to the controller in the same order they arrive.
                instructions = mMongoCopilotController.GetCustomInstructions(collectionId, projectId, userId, component);

            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return instructions;
        }

        public WAStatusCode DeleteDynamicPromptInfo(string PromptName, string ProjectId)
        {
            // LogStart and LogEnd bracket the whole method including the catch, so the end entry
            // is written even after a logged exception.
            DebugLogger.LogStart("CopilotPersistence", "DeleteDynamicPrompt");
            WAStatusCode status = WAStatusCode.GeneralError;
            try
            {
               
                // An empty prompt name skips the controller call and leaves GeneralError as the
                // result; a null name is not equal to "" and still reaches the controller.
                if (PromptName != "")
                {
                    status = mMongoCopilotController.DeleteDynamicPromptInfo( PromptName, ProjectId);
                }

            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("CopilotPersistence", "DeleteDynamicPrompt");
            return status;
        }

        public WAStatusCode SaveCopilotAdminSettingsForStandalone(CopilotAdminSettingsStandalone settings)
        {
            // Same pattern as the other writes: GeneralError unless the controller call completes
            // and returns its own code.
            WAStatusCode status = WAStatusCode.GeneralError;
            try
            {
                status = mMongoCopilotController.SaveCopilotStandaloneSettings(settings);

            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return status;
        }

        public CopilotAdminSettingsStandalone GetCopilotAdminSettingsForStandalone(string collectionId, string projectId)
        {
            // Null is returned both when no settings exist for the collection and project and when
            // the controller throws.
            CopilotAdminSettingsStandalone settings = null;
            try
            {
                settings = mMongoCopilotController.GetCopilotStandaloneSettings(collectionId, projectId);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return settings;
        }
    }
}
