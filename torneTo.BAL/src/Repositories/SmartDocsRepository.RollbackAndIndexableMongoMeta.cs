/*
 * Restores a smart document to a stored version and keeps a per-file metadata record in a Mongo
 * collection that can be added, updated, deleted and searched. RollbackVersion loads the version
 * content and hands its sections to RollbackDocument, which writes them back onto the matching
 * work items in one batch save. It then rebuilds the flat section list from a freshly read file
 * model and returns it serialized. When the caller also asks for the structure to be rolled back,
 * the meta tree is rebuilt from the version and the file is checked in. The Mongo methods all
 * address the collection named by MongoCollectionName, and every search branch excludes records
 * whose isDeleted flag is true.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;

namespace torneTo.BAL.Repositories
{
	public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
	{
		/// <summary>
		/// The result starts as Rollback_Not_Posssible and becomes successful only at the very end
		/// of the nested checks. Each failed check fills exceptionDetails instead of returning
		/// early. If the meta info is null after rollback or serialization yields an empty string,
		/// no fault is raised and the caller gets the result with the not-possible status.
		/// </summary>
		public RollbackVersionResult RollbackVersion(RollbackVersionParam rollbackParam, float tzoffset = 0f)
		{
			DebugLogger.LogStart("SmartDocsRepository", "RollbackVersion");
			RollbackVersionResult rollbackVersionResult = new RollbackVersionResult
			{
				WaStatusCode = WAStatusCode.Rollback_Not_Posssible
			};
			ExceptionDetails exceptionDetails = null;
			try
			{
				// Both the path and the version id must be non-empty. The else branch reports the
				// path first, so when both are empty the caller sees FilePath_Empty_OR_null.
				if (!string.IsNullOrEmpty(rollbackParam.FilePath) && !string.IsNullOrEmpty(rollbackParam.VersionId))
				{
					var smartDocsResult = new SmartDocsResult();
					VersionManagementResult versionManagementResult = OpenVersionByVersionId(rollbackParam.FilePath, rollbackParam.VersionId, null, 0f, false);
					if (versionManagementResult.OperationStatus)
					{
						smartDocsResult = CommonUtility.Deserialize<SmartDocsResult>(versionManagementResult.VersionContent);
						// A version whose content deserializes to null or to zero sections is
						// reported as PageVersionNotFound, the same status as a version that could
						// not be opened.
						if (smartDocsResult != null && smartDocsResult.SmartDocsSectionCollection.Count > 0)
						{
							SmartDocsFile smartDocFileModel = GetSmartDocFileModel(rollbackParam.FilePath, false);
							if (smartDocFileModel != null && smartDocFileModel.SmartDocsMetaInfo != null)
							{
								// A false return means the batch save failed or no work items were
								// found, and is reported with the updated-or-deleted message.
								if (RollbackDocument(rollbackParam, smartDocsResult, smartDocFileModel))
								{
									// The file model is read again after the work items were
									// saved; the copy read above is only passed to
									// RollbackDocument.
									SmartDocsFile updatedSmartDocFileModel = GetSmartDocFileModel(rollbackParam.FilePath, false);
									// With the structure option, the meta tree is regenerated from
									// the stored version's section content. It replaces the
									// current tree only when the generator leaves a non-null
									// result, so a null keeps the tree just read.
									if (rollbackParam.RollbackStructureChecked)
									{
										SmartDocsMetaInfo newMetaInfo = new SmartDocsMetaInfo();
										SmartDocsSection documentVersionContent = GetDocumentVersionContent(rollbackParam.FilePath, rollbackParam.VersionId, null);
										GenerateMetaInfoFromSection(documentVersionContent, ref newMetaInfo);
										if (newMetaInfo != null)
										{
											updatedSmartDocFileModel.SmartDocsMetaInfo = newMetaInfo;
										}
									}
									if (updatedSmartDocFileModel.SmartDocsMetaInfo != null)
									{
										string smartdocDisplayPropertiesRedisKey = string.Empty;
										bool metaInfoUpdated = false;
										bool isWiTypeChanged = false;
										SmartDocsResult rolledBackResult = new SmartDocsResult();
										// The flat section list is built from the meta tree and
										// template, and the display-properties key filled through
										// the ref parameter is carried into the returned result.
										SmartDocsSectionCollection smartDocsSectionFlatCollection = GetSmartDocsSectionFlatCollection(updatedSmartDocFileModel.SmartDocsMetaInfo, updatedSmartDocFileModel.Template, ref smartdocDisplayPropertiesRedisKey, ref metaInfoUpdated, ref isWiTypeChanged, false, false, true, null, false, tzoffset, false, null, false, null);
										rolledBackResult.SmartDocsFile = updatedSmartDocFileModel;
										rolledBackResult.SmartDocsSectionCollection = smartDocsSectionFlatCollection;
										rolledBackResult.SmartdocDisplayPropertiesRedisKey = smartdocDisplayPropertiesRedisKey;
										string serializedResult = CommonUtility.Serialize<SmartDocsResult>(rolledBackResult);
										if (!string.IsNullOrEmpty(serializedResult))
										{
											// The check-in runs only for a structure rollback and
											// only after serialization produced content, so an
											// empty serialization leaves the stored file as it
											// was.
											if (rollbackParam.RollbackStructureChecked)
											{
												CheckInSmartDocsFile(updatedSmartDocFileModel, rollbackParam.FilePath, false);
											}
											rollbackVersionResult.VersionContent = serializedResult;
											rollbackVersionResult.OperationStatus = true;
											rollbackVersionResult.WaStatusCode = WAStatusCode.Rollback_Successfull;
										}
									}
								}
								else
								{
									exceptionDetails = new ExceptionDetails
									{
										Status = (int)WAStatusCode.Rollback_Not_Posssible,
										Details = CONST_VERSION_UPDATED_OR_DELETED
									};
								}
							}
							else
							{
								exceptionDetails = new ExceptionDetails
								{
									Status = (int)WAStatusCode.Rollback_File_Not_Found,
									Details = "Version not exists or deleted by other user."
								};
							}
						}
						else
						{
							exceptionDetails = new ExceptionDetails
							{
								Status = (int)WAStatusCode.PageVersionNotFound,
								Details = CONST_VERSION_UPDATED_OR_DELETED
							};
						}
					}
					else
					{
						exceptionDetails = new ExceptionDetails
						{
							Status = (int)WAStatusCode.PageVersionNotFound,
							Details = "Version not exists or deleted by other user."
						};
					}
				}
				else
				{
					// Reached when either value is empty; an empty path wins over an empty version
					// id.
					if (string.IsNullOrEmpty(rollbackParam.FilePath))
					{
						exceptionDetails = new ExceptionDetails
						{
							Status = (int)WAStatusCode.FilePath_Empty_OR_null,
							Details = CONST_FILE_PATH_EPMTY_OR_NULL
						};
					}
					else if (string.IsNullOrEmpty(rollbackParam.VersionId))
					{
						exceptionDetails = new ExceptionDetails
						{
							Status = (int)WAStatusCode.VersionNotFound,
							Details = "Version not exists or deleted by other user."
						};
					}
				}
			}
			catch (Exception ex)
			{
				// Failures from any call are logged, the end marker is written, and the exception
				// is rethrown to the caller.
				DebugLogger.LogError(ex);
				DebugLogger.LogEnd("SmartDocsRepository", "RollbackVersion");
				throw ex;
			}
			// The fault is thrown after the try block, so it does not pass through the catch above
			// and is not logged as an error. It always reaches the caller as HTTP 500.
			if (exceptionDetails != null)
			{
				DebugLogger.LogEnd("SmartDocsRepository", "RollbackVersion");
				throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
			}
			DebugLogger.LogEnd("SmartDocsRepository", "RollbackVersion");
			return rollbackVersionResult;
		}

		/// <summary>
		/// Returns true only when work items were fetched and the batch save reported no failed
		/// operation. Ids are gathered from the whole meta tree and de-duplicated, so ids 5, 7, 5
		/// fetch elements 5 and 7 once. Elements with no section of the same id in the version are
		/// still part of the batch save, unchanged. An empty tree or no fetched elements returns
		/// false without saving.
		/// </summary>
		private bool RollbackDocument(RollbackVersionParam rollbackParam, SmartDocsResult docsResult, SmartDocsFile latestFile)
		{
			DebugLogger.LogStart("SmartDocsRepository", "RollbackDocument");
			try
			{
				bool isSaved = false;
				List<SmartDocsMetaInfo> metaInfos = new List<SmartDocsMetaInfo>();
				SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(latestFile.SmartDocsMetaInfo, ref metaInfos);
				if (metaInfos.Count > 0)
				{
					int[] workItemIds = metaInfos.Select((SmartDocsMetaInfo meta) => meta.Id).Distinct().ToArray<int>();
					IServerElementBase[] serverElementBases = mPersistenceServer.ServerElements.Get(workItemIds, true, true, true, null, false, true);
					if (serverElementBases != null && serverElementBases.Count<IServerElementBase>() > 0)
					{
						// Only elements that implement IServerElement are rolled back; other
						// fetched elements are dropped here.
						List<IServerElement> serverElements = serverElementBases.OfType<IServerElement>().ToList<IServerElement>();
						if (serverElements.Count > 0)
						{
							foreach (IServerElement serverElement in serverElements)
							{
								// The first section with the element's id supplies the rolled-back
								// values.
								SmartDocsSection section = docsResult.SmartDocsSectionCollection.Find((SmartDocsSection item) => item.Id == serverElement.Id);
								if (section != null)
								{
									serverElement.PartialOpen();
									serverElement.Title = section.Title;
									// History is written only when a reason was given.
									if (!string.IsNullOrEmpty(rollbackParam.ReasonForRollback))
									{
										serverElement.History = rollbackParam.ReasonForRollback;
									}
									SetWorkItemValues(section, latestFile.Template, null, serverElement, null);
									SetDisplayFieldsValue(section, serverElement, null, null, false);
									// The description is restored directly only when the section
									// has no properties.
									if (section.Properties == null || section.Properties.Count == 0)
									{
										serverElement.Description = section.Description;
									}
									// For test cases, the first property referencing steps or
									// parameters is looked up. It is used only if the element
									// itself has a property of that reference name.
									if (string.Compare(serverElement.Type, CONST_TEST_CASE_TYPE) == 0 && section.Properties != null && section.Properties.Count > 0)
									{
										WorkItemProperties workItemProperties = section.Properties.Find((WorkItemProperties prop) => prop.ReferenceName == "Microsoft.VSTS.TCM.Steps" || prop.ReferenceName == "Microsoft.VSTS.TCM.Parameters");
										if (workItemProperties != null && !string.IsNullOrEmpty(workItemProperties.ReferenceName) && serverElement.Properties.Contains(workItemProperties.ReferenceName))
										{
											// The element is saved on its own before the steps are
											// created from the property, ahead of the batch save
											// that follows the loop.
											serverElement.Save(true);
											CreateTescaseSteps(serverElement, workItemProperties, null);
										}
									}
								}
							}
							// Any over the results means an empty result list also counts as
							// saved.
							isSaved = !mPersistenceServer.ServerElements.BatchSave(serverElements, false).Any((OperationResult op) => op.OperationStatus == OperationStatusTypes.Failed);
						}
					}
				}
				DebugLogger.LogEnd("SmartDocsRepository", "RollbackDocument");
				return isSaved;
			}
			catch (Exception ex)
			{
				DebugLogger.LogError(ex);
				DebugLogger.LogEnd("SmartDocsRepository", "RollbackDocument");
				throw ex;
			}
		}

		/// <summary>
		/// Fixed collection name shared by every Mongo call in this class.
		/// </summary>
		public string MongoCollectionName
		{
			get
			{
				return "SmartDocsMetaFiles";
			}
		}

		/// <summary>
		/// The stream is rewound to position zero before copying, so it must support seeking. The
		/// record wraps the deserialized file with its collection, project and team identity and
		/// starts with isDeleted false. The failed result is returned only if the helper call is
		/// never reached.
		/// </summary>
		public OperationResult AddIndexableMongoMeta(Guid collectionId, string collectionName, Guid projectId, string projectName, Guid teamId, string teamName, Guid fileId, Stream content)
		{
			OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, null);
			SmartDocsFile smartDocsFile = null;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				content.Position = 0L;
				content.CopyTo(memoryStream);
				content.Flush();
				smartDocsFile = CommonUtility.Deserialize<SmartDocsFile>(memoryStream.ToArray());
				MetaFile<SmartDocsFile> metaFile = new MetaFile<SmartDocsFile>
				{
					CollectionId = collectionId,
					CollectionName = collectionName,
					TeamId = teamId,
					TeamName = teamName,
					FileId = fileId,
					ProjectId = projectId,
					ProjectName = projectName,
					isDeleted = false,
					MetaModel = smartDocsFile
				};
				operationResult = MongoMetaModelHelper.AddMongoMetaModel<MetaFile<SmartDocsFile>>(MongoCollectionName, metaFile);
			}
			return operationResult;
		}

		/// <summary>
		/// Reads the stream the same way as the add method, but the update is keyed only by project
		/// and file id and carries no identity fields.
		/// </summary>
		public OperationResult UpdateIndexableMongoMeta(Guid projectId, Guid fileId, Stream content)
		{
			OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, null);
			SmartDocsFile smartDocsFile = null;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				content.Position = 0L;
				content.CopyTo(memoryStream);
				content.Flush();
				smartDocsFile = CommonUtility.Deserialize<SmartDocsFile>(memoryStream.ToArray());
				operationResult = MongoMetaModelHelper.UpdateMongoMetaModel<SmartDocsFile>(MongoCollectionName, projectId, fileId, smartDocsFile, null);
			}
			return operationResult;
		}

		/// <summary>
		/// The soft-delete flag is passed straight through to the helper.
		/// </summary>
		public OperationResult DeleteIndexableMongoMeta(Guid projectId, List<Guid> fileIds, bool isSoftDelete)
		{
			return MongoMetaModelHelper.DeleteMongoMetaModel<SmartDocsFile>(MongoCollectionName, projectId, fileIds, isSoftDelete);
		}

		/// <summary>
		/// Criteria not handled by the switch return the initial Failed result. Each branch joins
		/// its key clause to the isDeleted-false clause with AND and projects only the fields it
		/// reads back.
		/// </summary>
		public OperationResult SearchIndexableMongoMeta(SearchClause searchClause, Guid collectionId = default(Guid))
		{
			DebugLogger.LogStart("SmartDocsRepository", "SearchIndexableMongoMeta");
			OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
			ArtifactsInfoCollection artifactsInfoCollection = new ArtifactsInfoCollection();
			List<ISearchPart> searchParts = null;
			List<MetaFile<SmartDocsFile>> metaFiles = null;
			switch (searchClause.Criteria)
			{
			// Data is converted to an int, so a non-numeric value throws. The search is also
			// limited to collectionId, which is Guid.Empty when the caller omits it. This branch
			// succeeds even with no matches, returning an empty collection, and marks each found
			// artifact's WorkItemUpdateId as N/A.
			case SearchCriteria.ElementIdWithinSmartDocs:
				searchParts = new List<ISearchPart>();
				searchParts.Add(new SearchParam
				{
					Name = "metaModel.SmartDocsMetaInfoFlatList.Id",
					Value = Convert.ToInt32(searchClause.Data),
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(int)
				});
				searchParts.Add(new SearchOperator
				{
					OperatorBtwClauses = OperatorBtwClause.And
				});
				searchParts.Add(new SearchParam
				{
					Name = "isDeleted",
					Value = false,
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(bool)
				});
				searchParts.Add(new SearchOperator
				{
					OperatorBtwClauses = OperatorBtwClause.And
				});
				searchParts.Add(new SearchParam
				{
					Name = "collectionId",
					Value = collectionId,
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(Guid)
				});
				metaFiles = MongoSearchHelper.FindMetaFiles<MetaFile<SmartDocsFile>>(MongoCollectionName, searchParts, new List<string> { "fileId", "collectionId", "collectionName", "projectId", "projectName", "teamId", "teamName" });
				if (metaFiles != null && metaFiles.Count > 0)
				{
					artifactsInfoCollection = MongoSearchHelper.SearchBy<SmartDocsFile>(mPersistenceServer, metaFiles, FileType.SmartDocs);
					if (artifactsInfoCollection != null && artifactsInfoCollection.Count > 0)
					{
						artifactsInfoCollection.ForEach(delegate(ArtifactInfo x)
						{
							x.WorkItemUpdateId = "N/A";
						});
					}
				}
				operationResult = new OperationResult(OperationStatusTypes.Success, artifactsInfoCollection);
				break;
			// Data must be a list of Guids for the In clause. The success result carries the ids
			// that were found; no matches leave the result Failed.
			case SearchCriteria.FileIdWithVersion:
				searchParts = new List<ISearchPart>();
				searchParts.Add(new SearchParam
				{
					Name = "fileId",
					Operator = OperatorInParam.In,
					Value = searchClause.Data,
					TypeofValue = typeof(List<Guid>)
				});
				searchParts.Add(new SearchOperator
				{
					OperatorBtwClauses = OperatorBtwClause.And
				});
				searchParts.Add(new SearchParam
				{
					Name = "isDeleted",
					Value = false,
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(bool)
				});
				metaFiles = MongoSearchHelper.FindMetaFiles<MetaFile<SmartDocsFile>>(MongoCollectionName, searchParts, new List<string> { "fileId" });
				if (metaFiles != null && metaFiles.Count > 0)
				{
					List<Guid> foundFileIds = metaFiles.Select((MetaFile<SmartDocsFile> mf) => mf.FileId).ToList<Guid>();
					operationResult = new OperationResult(OperationStatusTypes.Success, foundFileIds);
				}
				break;
			// Both criteria share this branch and return the team id as a string; no matches leave
			// the result Failed.
			case SearchCriteria.IsTeamIndexed:
			case SearchCriteria.VersionId:
				searchParts = new List<ISearchPart>();
				// Finds the team that owns the file holding the given version id (as
				// ResourceRepository.GetVersionFileTeamGuid asks for it). Only the first match is used.
				searchParts.Add(new SearchParam
				{
					Name = "metaModel.FileVersions.Versions.VersionId",
					Value = searchClause.Data,
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(string)
				});
				searchParts.Add(new SearchOperator
				{
					OperatorBtwClauses = OperatorBtwClause.And
				});
				searchParts.Add(new SearchParam
				{
					Name = "isDeleted",
					Value = false,
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(bool)
				});
				metaFiles = MongoSearchHelper.FindMetaFiles<MetaFile<SmartDocsFile>>(MongoCollectionName, searchParts, new List<string> { "teamId" });
				if (metaFiles != null && metaFiles.Count > 0)
				{
					// An empty string is returned if the first entry is null.
					object teamId = (metaFiles.FirstOrDefault<MetaFile<SmartDocsFile>>() == null) ? string.Empty : metaFiles.FirstOrDefault<MetaFile<SmartDocsFile>>().TeamId.ToString();
					operationResult = new OperationResult(OperationStatusTypes.Success, teamId);
				}
				break;
			// Both criteria compare Data against the stored TemplateGuid. The success result
			// carries the projected meta files themselves; no matches leave it Failed.
			case SearchCriteria.TemplateId:
			case SearchCriteria.TemplateGuid:
				searchParts = new List<ISearchPart>();
				searchParts.Add(new SearchParam
				{
					Name = "metaModel.Template.TemplateGuid",
					Value = searchClause.Data,
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(string)
				});
				searchParts.Add(new SearchOperator
				{
					OperatorBtwClauses = OperatorBtwClause.And
				});
				searchParts.Add(new SearchParam
				{
					Name = "isDeleted",
					Value = false,
					Operator = OperatorInParam.Equals,
					TypeofValue = typeof(bool)
				});
				metaFiles = MongoSearchHelper.FindMetaFiles<MetaFile<SmartDocsFile>>(MongoCollectionName, searchParts, new List<string> { "fileId", "collectionId", "collectionName", "projectId", "projectName", "teamId", "teamName" });
				if (metaFiles != null && metaFiles.Count > 0)
				{
					operationResult = new OperationResult(OperationStatusTypes.Success, metaFiles);
				}
				break;
			}
			DebugLogger.LogEnd("SmartDocsRepository", "SearchIndexableMongoMeta");
			return operationResult;
		}

		/// <summary>
		/// Without a projection list the whole record is loaded; otherwise only the named fields
		/// are read through SearchAndProject.
		/// </summary>
		private List<MetaFile<SmartDocsFile>> FindMetaFiles(List<ISearchPart> searchParts, List<string> projectionList = null)
		{
			List<MetaFile<SmartDocsFile>> metaFiles = null;
			if (projectionList == null || projectionList.Count == 0)
			{
				metaFiles = MongoSearchHelper.Search<MetaFile<SmartDocsFile>>(MongoCollectionName, searchParts);
			}
			else
			{
				metaFiles = MongoSearchHelper.SearchAndProject<MetaFile<SmartDocsFile>>(MongoCollectionName, searchParts, projectionList, true);
			}
			return metaFiles;
		}

		/// <summary>
		/// Returns the given ids that have no record in the collection. There is no isDeleted
		/// clause here, so soft-deleted records count as present. For input A, B, C with only B
		/// stored, the result is A, C.
		/// </summary>
		public List<Guid> FilterFileIds(List<Guid> fileIds)
		{
			List<Guid> missingFileIds = new List<Guid>();
			List<string> projectionList = new List<string>();
			projectionList.Add("fileId");
			List<ISearchPart> searchParts = new List<ISearchPart>();
			searchParts.Add(new SearchParam
			{
				Name = "fileId",
				Operator = OperatorInParam.In,
				Value = fileIds,
				TypeofValue = typeof(List<Guid>)
			});
			List<MetaFile<SmartDocsFile>> foundMetaFiles = MongoSearchHelper.SearchAndProject<MetaFile<SmartDocsFile>>(MongoCollectionName, searchParts, projectionList, true);
			if (foundMetaFiles != null && foundMetaFiles.Count > 0)
			{
				// Except also removes duplicates from the input, so A, A, C with none of them
				// stored but another id found yields A, C.
				missingFileIds = fileIds.Except(foundMetaFiles.Select((MetaFile<SmartDocsFile> mf) => mf.FileId).ToList<Guid>()).ToList<Guid>();
			}
			else
			{
				// When nothing is found, the input list itself is returned, duplicates included.
				missingFileIds = fileIds;
			}
			return missingFileIds;
		}
	}
}
