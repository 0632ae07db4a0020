/*
 * Persists copilot data in three MongoDB collections opened once in the constructor: saved dynamic
 * prompts, custom instructions and standalone admin settings. Each save first looks for a stored
 * record by its natural key and reuses that record's Id, then upserts by Id, so a later save
 * replaces the earlier record instead of adding a second one. The keys are project and prompt
 * name; collection, project, user id and component; and collection and project. Reads return null,
 * or an empty list, when nothing matches.
 */
using System;
using System.Collections.Generic;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;

namespace Integration.Mongo.Copilot4Devops
{
    /// <summary>
    /// The copilot's saved dynamic prompts, users' custom instructions and the standalone admin
    /// settings, each in its own collection.
    /// </summary>
    public class MongoCopilot4DevopsContoller
    {
        private readonly IMongoCollection<SaveDPInfo> mPrompts;
        private readonly IMongoCollection<CopilotCustomInstructions> mInstructions;
        private readonly IMongoCollection<CopilotAdminSettingsStandalone> mSettings;

        public MongoCopilot4DevopsContoller()
        {
            IMongoDatabase database = MongoUtility.GetDatabase();
            mPrompts = database.GetCollection<SaveDPInfo>(SaveDPInfo.MongoCollectionName);
            mInstructions = database.GetCollection<CopilotCustomInstructions>(CopilotCustomInstructions.MongoCollectionName);
            mSettings = database.GetCollection<CopilotAdminSettingsStandalone>(CopilotAdminSettingsStandalone.MongoCollectionName);
        }

        public List<SaveDPInfo> GetSavedDynamicPromptInfo(string collectionId, string projectId)
        {
            return mPrompts.Find(p => p.CollectionId == collectionId && p.ProjectId == projectId).ToList();
        }

        /// <summary>
        /// A prompt of the same name in the project is replaced only when isOverwrite is set;
        /// otherwise AlreadyExist is returned.
        /// </summary>
        public WAStatusCode SaveDynamicPromptInfo(SaveDPInfo saveDP, bool isOverwrite)
        {
            // The duplicate check matches on project and prompt name only, without CollectionId,
            // whereas GetSavedDynamicPromptInfo also filters on CollectionId.
            SaveDPInfo existing = mPrompts.Find(p => p.ProjectId == saveDP.ProjectId && p.PromptName == saveDP.PromptName).FirstOrDefault();
            if (existing != null && !isOverwrite)
            {
                return WAStatusCode.AlreadyExist;
            }
            // When overwriting, the stored record's Id is kept so that ReplaceOne hits that
            // document. Otherwise the caller's Id is used, or a fresh Guid when it is empty, and
            // the upsert then inserts.
            saveDP.Id = existing != null ? existing.Id : (saveDP.Id == Guid.Empty ? Guid.NewGuid() : saveDP.Id);
            mPrompts.ReplaceOne(p => p.Id == saveDP.Id, saveDP, new ReplaceOptions { IsUpsert = true });
            return WAStatusCode.Success;
        }

        public WAStatusCode DeleteDynamicPromptInfo(string promptName, string projectId)
        {
            // Removes at most one prompt with this name in the project, and returns ItemNotFound
            // when nothing was deleted.
            return mPrompts.DeleteOne(p => p.ProjectId == projectId && p.PromptName == promptName).DeletedCount > 0 ? WAStatusCode.Success : WAStatusCode.ItemNotFound;
        }

        /// <summary>
        /// One set of instructions per user, project and copilot component.
        /// </summary>
        public WAStatusCode SaveCustomInstructions(CopilotCustomInstructions instructions)
        {
            // A null User becomes a null user id, and a MongoDB equality test against null also
            // matches stored records whose user id is null or missing.
            CopilotCustomInstructions existing = GetCustomInstructions(instructions.CollectionId, instructions.ProjectId, instructions.User == null ? null : instructions.User.Id, instructions.Component);
            instructions.Id = existing != null ? existing.Id : (instructions.Id == Guid.Empty ? Guid.NewGuid() : instructions.Id);
            mInstructions.ReplaceOne(i => i.Id == instructions.Id, instructions, new ReplaceOptions { IsUpsert = true });
            return WAStatusCode.Success;
        }

        public CopilotCustomInstructions GetCustomInstructions(string collectionId, string projectId, string userId, CopilotComponent component)
        {
            return mInstructions.Find(i => i.CollectionId == collectionId && i.ProjectId == projectId && i.User.Id == userId && i.Component == component).FirstOrDefault();
        }

        /// <summary>
        /// One set of settings per project.
        /// </summary>
        public WAStatusCode SaveCopilotStandaloneSettings(CopilotAdminSettingsStandalone settings)
        {
            CopilotAdminSettingsStandalone existing = GetCopilotStandaloneSettings(settings.CollectionId, settings.ProjectId);
            // Same find-then-reuse-Id step as for custom instructions, here keyed by collection
            // and project only.
            settings.Id = existing != null ? existing.Id : (settings.Id == Guid.Empty ? Guid.NewGuid() : settings.Id);
            mSettings.ReplaceOne(s => s.Id == settings.Id, settings, new ReplaceOptions { IsUpsert = true });
            return WAStatusCode.Success;
        }

        public CopilotAdminSettingsStandalone GetCopilotStandaloneSettings(string collectionId, string projectId)
        {
            return mSettings.Find(s => s.CollectionId == collectionId && s.ProjectId == projectId).FirstOrDefault();
        }
    }
}
