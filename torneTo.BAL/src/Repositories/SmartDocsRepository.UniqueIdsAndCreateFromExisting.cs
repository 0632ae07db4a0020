/*
 * Copies an existing SmartDocs document into a new file and gives document sections fresh unique
 * identifiers. CreateNewDocumentFromExisting loads the source model and builds new meta info from
 * it. It then serializes the model to JSON and adds it to either the primary or the secondary
 * resource repository. Next it moves user-defined properties to a new document GUID, checks the
 * file in, and can create a first version. UpdateDocumentAndThierVersions re-keys the sections of
 * each live version and stores each as new content, then re-keys the meta info. Both recursive
 * helpers share one collection that maps a section Id to its UniqueId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;

namespace torneTo.BAL.Repositories
{
	public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
	{
		/// <summary>
		/// Returns false when any exception escapes. Versions handled before the failure keep their
		/// new VersionId on the in-memory model.
		/// </summary>
		private bool UpdateDocumentAndThierVersions(SmartDocsFile smartDocsFile)
		{
			bool status = true;
			DebugLogger.LogStart("SmartDocsRepository", "UpdateDocumentAndThierVersions");
			// Created once per call, so one Id gets one GUID across every version and the meta
			// info. For example, Id 5 gets GUID g in the first version, and later versions and the
			// meta info reuse g.
			SmartDocsSectionCollection alreadyAddedSections = new SmartDocsSectionCollection();
			try
			{
				// Without a version file name the version loop is skipped, but the meta info is
				// still re-keyed at the end.
				if (
					smartDocsFile.FileVersions != null && !String.IsNullOrEmpty(smartDocsFile.FileVersions.FileName)
				)
				{
					FileVersionCollection versions = smartDocsFile.FileVersions.Versions;
					if (versions != null)
					{
						// One repository instance serves every version read, write and changeset
						// lookup in the loop.
						ResourceRepository metaResourceRepository = new ResourceRepository(mPersistenceServer, FileType.SmartDocs.ToString(), null, null);
						for (int j = 0; j < versions.Count; j++)
						{
							VersionMeta versionItem = versions[j];
							SmartDocsSection currentSmartDocsSection = null;
							// Null and deleted entries keep their VersionId unchanged.
							if (versionItem != null && !versionItem.IsDeleted)
							{
								currentSmartDocsSection = this.GetPreviousSmartDocFileModel<SmartDocsSection>(smartDocsFile.FileVersions.FileName, versionItem.VersionId, FileType.SmartDocs.ToString(), metaResourceRepository);
								if (currentSmartDocsSection != null)
								{
									// Must run before serialization so the stored snapshot carries
									// the new UniqueIds.
									UpdateSmartDocsSectionCollectionRecursively(currentSmartDocsSection, ref alreadyAddedSections);
									string jsonVersionModel = JsonConvert.SerializeObject(currentSmartDocsSection, Formatting.Indented);
									byte[] sourceContent = System.Text.Encoding.UTF8.GetBytes(jsonVersionModel);
									// An empty path means nothing was stored, so the entry keeps
									// pointing at its old snapshot.
									string serverPath = GenerateAndAddVersionFileContent(sourceContent, smartDocsFile, metaResourceRepository);
									if (!String.IsNullOrEmpty(serverPath))
									{
										// The version entry now refers to the changeset that holds
										// the re-keyed content.
										string newChangesetId = metaResourceRepository.GetLatestChangesetIdBySourceControl(serverPath);
										versionItem.VersionId = newChangesetId;
									}
								}
							}
						}
					}
				}

				// Runs after all versions, so meta info nodes reuse GUIDs already given to
				// matching section Ids. Ids found in no version get new GUIDs.
				UpdateSmartDocsMetaInfoCollectionRecursively(smartDocsFile.SmartDocsMetaInfo, ref alreadyAddedSections);
			}
			catch (Exception ex)
			{
				status = false;
				DebugLogger.LogError(ex);
			}
			DebugLogger.LogEnd("SmartDocsRepository", "UpdateDocumentAndThierVersions");
			return status;
		}

		/// <summary>
		/// Walks the section tree depth-first, parent before children. The first sighting of an Id
		/// creates a GUID and records it, and later sightings, even inside the same tree, reuse it.
		/// </summary>
		private void UpdateSmartDocsSectionCollectionRecursively(SmartDocsSection smartDocsSection, ref SmartDocsSectionCollection alreadyAddedSections)
		{
			DebugLogger.LogStart("SmartDocsRepository", "UpdateSmartDocsSectionCollectionRecursively");
			if (smartDocsSection != null)
			{
				SmartDocsSection alreadyExistSection = alreadyAddedSections.Find(sec => sec.Id == smartDocsSection.Id);
				if (alreadyExistSection != null)
				{
					smartDocsSection.UniqueId = alreadyExistSection.UniqueId;
				}
				else
				{
					smartDocsSection.UniqueId = Guid.NewGuid().ToString();
					// Only Id and UniqueId are kept, which is all the lookups above need.
					alreadyAddedSections.Add(new SmartDocsSection()
					{
						UniqueId = smartDocsSection.UniqueId,
						Id = smartDocsSection.Id
					});
				}

				if (smartDocsSection.Childrens != null && smartDocsSection.Childrens.Count > 0)
				{
					foreach (var childSection in smartDocsSection.Childrens)
					{
						UpdateSmartDocsSectionCollectionRecursively(childSection, ref alreadyAddedSections);
					}
				}
			}
			DebugLogger.LogEnd("SmartDocsRepository", "UpdateSmartDocsSectionCollectionRecursively");
		}

		/// <summary>
		/// Applies the same first-seen rule to the meta info tree through Children. Because the
		/// collection is shared, a meta info node and a version section with equal Ids end up with
		/// the same UniqueId.
		/// </summary>
		private void UpdateSmartDocsMetaInfoCollectionRecursively(SmartDocsMetaInfo smartDocsMetaInfo, ref SmartDocsSectionCollection alreadyAddedSections)
		{
			DebugLogger.LogStart("SmartDocsRepository", "UpdateSmartDocsMetaInfoCollectionRecursively");
			if (smartDocsMetaInfo != null)
			{
				SmartDocsSection alreadyExistSection = alreadyAddedSections.Find(sec => sec.Id == smartDocsMetaInfo.Id);
				if (alreadyExistSection != null)
				{
					smartDocsMetaInfo.UniqueId = alreadyExistSection.UniqueId;
				}
				else
				{
					smartDocsMetaInfo.UniqueId = Guid.NewGuid().ToString();
					alreadyAddedSections.Add(new SmartDocsSection()
					{
						UniqueId = smartDocsMetaInfo.UniqueId,
						Id = smartDocsMetaInfo.Id
					});
				}

				if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
				{
					foreach (var childSection in smartDocsMetaInfo.Children)
					{
						UpdateSmartDocsMetaInfoCollectionRecursively(childSection, ref alreadyAddedSections);
					}
				}
			}
			DebugLogger.LogEnd("SmartDocsRepository", "UpdateSmartDocsMetaInfoCollectionRecursively");
		}

		/// <summary>
		/// Copies user-defined properties from the old document GUID to the new one. Nothing is
		/// written when the source has none, and a failed store is only logged, never reported to
		/// the caller.
		/// </summary>
		private void GetAndUpdateUserDefinedProperties(string documentGuid, string newDocumentGuid)
		{
			DebugLogger.LogStart("SmartDocsRepository", "GetAndUpdateUserDefinedProperties");
			CommonRepository commonRepository = new CommonRepository();
			DocumentPropertyModelCollection documentProperties = commonRepository.GetUserDefinedPropertiesFromMongo(documentGuid);
			if (documentProperties != null && documentProperties.DocumentProperties.Count > 0)
			{
				if (commonRepository.UpdateUserDefinedProperties(newDocumentGuid, documentProperties))
				{
					DebugLogger.LogInfo("Document Properties Store Successfully In MongoDB");
				}
				else
				{
					DebugLogger.LogInfo("Unable to Stroe Document Properties In MongoDB");
				}
			}
			DebugLogger.LogEnd("SmartDocsRepository", "GetAndUpdateUserDefinedProperties");
		}

		/// <summary>
		/// Returns a result with no file when the path or title is empty or the source model cannot
		/// be loaded. Exceptions outside the inner fallback are logged and rethrown.
		/// </summary>
		public CopyFileResult CreateNewDocumentFromExisting(CopyFileParams copyFileParams, float tzoffset = 0)
		{
			DebugLogger.LogStart("SmartDocsRepository", "CreateNewDocumentFromExisting");
			List<IServerElement> copiedWorkItems = new List<IServerElement>();
			CopyFileResult result = new CopyFileResult();
			bool isTargetedToSecondaryProject = false;
			try
			{
				if (!string.IsNullOrEmpty(copyFileParams.FilePath) && !string.IsNullOrEmpty(copyFileParams.NewTitle))
				{
					SmartDocsFile smartDocsFile = this.GetSmartDocFileModel(copyFileParams.FilePath);
					if (smartDocsFile != null)
					{
						// The primary repository is used only for the same project with the same
						// team. Any other target counts as secondary, which picks
						// mSecondaryResourceRepository and is passed on to the generators.
						if (copyFileParams.IsSameProject && !copyFileParams.IsDifferentTeamSelected)
						{
							DebugLogger.LogInfo("Target Project Guid is empty");
						}
						else
						{
							isTargetedToSecondaryProject = true;
						}

						if (!String.IsNullOrEmpty(copyFileParams.AreaPath))
						{
							smartDocsFile.AreaPath = copyFileParams.AreaPath;
						}

						SmartDocsMetaInfo newSmartDocsMetaInfo;
						// Both generators fill copiedWorkItems, which later decides whether a
						// version root section is built.
						if (copyFileParams.IsReadOnly)
						{
							newSmartDocsMetaInfo = GenerateCopyWorkItemsFromSection(copyFileParams, smartDocsFile, isTargetedToSecondaryProject, ref copiedWorkItems);
							result.IsReadOnly = true;
						}
						else
						{
							newSmartDocsMetaInfo = GenerateCopyWorkItemsFromMetaInfo(smartDocsFile, copyFileParams, isTargetedToSecondaryProject, ref copiedWorkItems);
						}


						if (newSmartDocsMetaInfo != null)
						{
							smartDocsFile.SmartDocsMetaInfo = newSmartDocsMetaInfo;
							// The copy starts without version history, and the cleared
							// FileVersions is what gets serialized.
							smartDocsFile.FileVersions = null;
							ScFileItem scFile;
							string jsonModel = JsonConvert.SerializeObject(smartDocsFile, Formatting.Indented);
							// The same stream feeds both the first add and the fallback add.
							using (MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonModel)))
							{
								string docGuid;
								try
								{
									if (isTargetedToSecondaryProject)
										scFile = mSecondaryResourceRepository.AddFile(copyFileParams.NewTitle, copyFileParams.ParentFolderPath, FileType.SmartDocs.ToString(), memoryStream, string.Empty, string.Empty, false, false);
									else
										scFile = mResourceRepository.AddFile(copyFileParams.NewTitle, copyFileParams.ParentFolderPath, FileType.SmartDocs.ToString(), memoryStream, string.Empty, string.Empty, false, false);

									docGuid = Guid.NewGuid().ToString();

									// Properties are copied while DocumentGuid still holds the
									// source GUID, because the lookup needs it; it is overwritten
									// on the next line.
									GetAndUpdateUserDefinedProperties(smartDocsFile.DocumentGuid, docGuid);
									smartDocsFile.DocumentGuid = docGuid;
									// Check-in happens after the GUID change, so the stored file
									// carries the new document GUID.
									CheckInSmartDocsFile(smartDocsFile, scFile.RelServerPath, isTargetedToSecondaryProject);
									result.IsSuccess = true;
									result.ScFileItem = scFile;
									result.DocumentGuid = docGuid;
								}
								catch (Exception ex)
								{
									// Any failure in the first attempt, including in property copy
									// or check-in, retries under a name built from the new title
									// and the meta info Id. An exception here reaches the outer
									// catch.
									DebugLogger.LogError(ex);
									var newDiagramName = string.Format(CONST_DIAGRAM_NAME_FORMAT, copyFileParams.NewTitle, newSmartDocsMetaInfo.Id);
									// The first AddFile may have read the stream to its end, so it
									// is rewound before it is reused.
									memoryStream.Position = 0;
									if (isTargetedToSecondaryProject)
										scFile = mSecondaryResourceRepository.AddFile(newDiagramName, copyFileParams.ParentFolderPath, FileType.SmartDocs.ToString(), memoryStream, string.Empty, string.Empty, false, false);
									else
										scFile = mResourceRepository.AddFile(newDiagramName, copyFileParams.ParentFolderPath, FileType.SmartDocs.ToString(), memoryStream, string.Empty, string.Empty, false, false);

									docGuid = Guid.NewGuid().ToString();
									var docGuidStr = docGuid.ToString();
									GetAndUpdateUserDefinedProperties(smartDocsFile.DocumentGuid, docGuidStr);
									smartDocsFile.DocumentGuid = docGuidStr;
									CheckInSmartDocsFile(smartDocsFile, scFile.RelServerPath, isTargetedToSecondaryProject);
									result.IsSuccess = true;
									result.ScFileItem = scFile;
									result.DocumentGuid = docGuidStr;
								}
							}

							// For a secondary target no flattened section content is returned. The
							// version, if requested, gets copyFileParams and its result is not
							// placed on the result.
							if (isTargetedToSecondaryProject)
							{
								if (copyFileParams.CreateVersionOfCopiedFile)
								{
									SmartDocsSection rootSection = null;
									// Without copied work items, null is passed as the root
									// section.
									if (copiedWorkItems.Count > 0)
									{
										rootSection = GenerateVersionContentModelFromMetaInfo(smartDocsFile, new List<string>(), string.Empty, isTargetedToSecondaryProject, copiedWorkItems.ToArray());
									}
									var copyVersionResult = CreateVersion(scFile.RelServerPath, copyFileParams.VersionTitleName, string.Empty, string.Empty, string.Empty, copyFileParams, rootSection);

									if (copyVersionResult != null)
									{
										// do nothing
									}
								}
							}
							else
							{
								// For the same-project target, the flattened section collection is
								// built for the response. Copied work items are passed along only
								// when there are some.
								string displayPropertiesRedisKey = string.Empty;
								bool metaInfoUpdated = false;
								bool isWiTypeChanged = false;

								SmartDocsSectionCollection normalizedModelCollection = null;

								if (copiedWorkItems.Count > 0)
								{
									normalizedModelCollection = GetSmartDocsSectionFlatCollection(smartDocsFile.SmartDocsMetaInfo, smartDocsFile.Template, ref displayPropertiesRedisKey, ref metaInfoUpdated, ref isWiTypeChanged, false, false, true, null, false, tzoffset, isTargetedToSecondaryProject, null, false, copiedWorkItems.ToArray());
								}
								else
								{
									normalizedModelCollection = GetSmartDocsSectionFlatCollection(smartDocsFile.SmartDocsMetaInfo, smartDocsFile.Template, ref displayPropertiesRedisKey, ref metaInfoUpdated, ref isWiTypeChanged, false, false, true, null, false, tzoffset, isTargetedToSecondaryProject);
								}

								if (normalizedModelCollection != null)
								{
									SmartDocsSection rootSection = null;
									if (copiedWorkItems.Count > 0)
									{
										rootSection = GenerateVersionContentModelFromMetaInfo(smartDocsFile, new List<string>(), string.Empty, isTargetedToSecondaryProject, copiedWorkItems.ToArray());
									}
									// The caller receives the flattened collection in serialized
									// form.
									result.SmartDocsSectionContent = CommonUtility.Serialize<SmartDocsSectionCollection>(normalizedModelCollection);
									// A version is only created when the flattened collection was
									// produced.
									if (copyFileParams.CreateVersionOfCopiedFile)
									{
										var copyFileResult = CreateVersion(scFile.RelServerPath, copyFileParams.VersionTitleName, string.Empty, string.Empty, string.Empty, null, rootSection);
										if (copyFileResult != null)
										{
											result.VersionManagementResult = copyFileResult;
										}
									}
								}

							}
						}
						else
						{
							// No file is added here, and the result comes back without its success
							// fields set.
							ExceptionDetails exceptionDetails = new ExceptionDetails();
							exceptionDetails.Status = 188;
							exceptionDetails.Details = CONST_COPY_FILE_CREATION_FAILED;
						}
					}
				}
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
				// The end marker is logged before rethrowing so failed calls are bracketed too.
				DebugLogger.LogEnd("SmartDocsRepository", "CreateNewDocumentFromExisting");
				throw ex;
			}

			DebugLogger.LogEnd("SmartDocsRepository", "CreateNewDocumentFromExisting");
			return result;
		}
	}
}
