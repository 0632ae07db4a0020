/*
 * Declares storage operations for saved dynamic prompts, per-user custom instructions and
 * standalone admin settings, mostly scoped by collection and project identifiers. Writes report a
 * WAStatusCode; reads hand back the stored entities.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Interfaces.Copilot4Devops
{
    public interface ICopilot4Devops
    {
        WAStatusCode SaveDynamicPromptInfo(SaveDPInfo saveDP, bool isoverwrite);
        List<SaveDPInfo> GetSavedDynamicPromptInfo(string CollectionId, string ProjectId);
        /// <summary>
        /// Unlike the read, deletion takes no collection id, only the prompt name and the project
        /// id.
        /// </summary>
        WAStatusCode DeleteDynamicPromptInfo(String PromptName, String ProjectId);
        WAStatusCode SaveCustomInstructions(CopilotCustomInstructions instructions);
        /// <summary>
        /// The key also includes the user id and a component, so one project can hold separate
        /// instructions for each user and component.
        /// </summary>
        CopilotCustomInstructions GetCopilotCustomInstructions(string CollectionId, string projectId,string userId, CopilotComponent component);
        WAStatusCode SaveCopilotAdminSettingsForStandalone(CopilotAdminSettingsStandalone settings);
        CopilotAdminSettingsStandalone GetCopilotAdminSettingsForStandalone(String collectionId, String projectId);
    }
}
