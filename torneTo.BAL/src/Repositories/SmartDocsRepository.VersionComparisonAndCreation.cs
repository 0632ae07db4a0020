/*
 * Compares an earlier version of a smart document with its latest sections and builds a read-only
 * collection marked up with HTML differences and add or delete CSS classes. It also stores new
 * version content in source control. DocumentComparisionProcess pairs the sections by position or
 * by UniqueId and hands each matched pair to CheckDifferenceInSection, GetDifferenceInFields and
 * CompareMultiFields, which send text changes through GetDifference.
 * SetConfigureParamValuesOnPreviousVersions can rewrite HTML in old sections using the
 * configure-parameter values recorded on that old version. GetDocumentVersionContent reads an old
 * version from the version store file, and GenerateAndAddVersionFileContent with
 * CheckAndCreateVersion writes new version content as a new GUID-named file or as a check-in to
 * the existing version file.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using SFUtility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Web;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// SmartDocRepository Class
    /// </summary>
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        /// <summary>
        /// Set configure Parameter Values on previous Versions
        /// The Methods get the Configure Parameter fields from the project level and process it to update the values from the previous versions
        /// </summary>
        /// <param name="latestDocument"></param>
        /// <param name="oldDocumentSections"></param>
        /// <param name="oldVersionId"></param>
        private void SetConfigureParamValuesOnPreviousVersions(SmartDocsFile latestDocument, SmartDocsSectionCollection oldDocumentSections, string oldVersionId)
        {
            // Edits the sections in oldDocumentSections in place, so the caller's collection holds
            // the rewritten HTML afterwards. Nothing changes unless the configure-parameter
            // feature is enabled for the collection named in the server settings.
            DebugLogger.LogStart("SmartDocsRepository", nameof(SetConfigureParamValuesOnPreviousVersions));
            // The name is read with an "as" cast, so a non-string setting reaches
            // IsEnableConfigureParameter as null, while the id is turned into text with ToString.
            string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
            string strCollectionid = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            bool isEnableConfigureParameter = BalCommonUtility.IsEnableConfigureParameter(collectionName, strCollectionid);
            ConfigureParameterField configureParameterField = null;
            // When the feature is off, the method only writes its start and end log entries.
            if (isEnableConfigureParameter)
            {
                FileVersion fileVersions = latestDocument.FileVersions;
                if (fileVersions.Versions != null && fileVersions.Versions.Count > 0)
                {
                    // Scans the versions for the first one whose VersionId equals oldVersionId;
                    // the break keeps the first match if ids repeat, and only that version's
                    // ConfigureParameterField is used.
                    for (int i = 0; i < fileVersions.Versions.Count; i++)
                    {
                        if (fileVersions.Versions[i].VersionId == oldVersionId)
                        {
                            configureParameterField = fileVersions.Versions[i].ConfigureParameterField;
                            break;
                        }
                    }
                }
                // A missing version, an empty version list or a version with no recorded field all
                // end here, and no section is touched.
                if (configureParameterField == null)
                {
                    DebugLogger.LogInfo("Configure Parameters are not exist in Previous versions");
                }
                else
                {
                    // Each section is looked up on its own, because every section carries its own
                    // WiConfigureValuePair and can resolve to a different set of parameter values.
                    for (int i = 0; i < oldDocumentSections.Count; i++)
                    {
                        SmartDocsSection oldSectionVersion = oldDocumentSections[i];
                        PropertyPair wiConfigureValuePair = oldDocumentSections[i].WiConfigureValuePair;
                        // Sections without a WiConfigureValuePair are left exactly as stored.
                        if (wiConfigureValuePair != null && configureParameterField != null)
                        {
                            // The returned object is never null. Its ConfigureParamsPair stays
                            // unset when the section's field name or value has no match in the
                            // version, and the checks below rely on that.
                            ConfigureParameterFieldValues configureParameterFieldValues = GetConfigFieldValuesFromVersion(configureParameterField, wiConfigureValuePair);
                            // The description is rewritten only when it has text and a params pair
                            // was found. Empty descriptions are skipped, so the replacement helper
                            // never sees them.
                            if (!string.IsNullOrEmpty(oldSectionVersion.Description))
                            {
                                if (configureParameterFieldValues == null)
                                {
                                    DebugLogger.LogInfo("Configure parameters values didn't match");
                                }
                                else if (configureParameterFieldValues.ConfigureParamsPair != null)
                                {
                                    oldSectionVersion.Description = BalCommonUtility.ReplaceConfigParamsInHtml(oldSectionVersion.Description, configureParameterFieldValues);
                                }

                            }
                            // Properties are handled on their own, even when the description was
                            // empty or skipped.
                            if (oldSectionVersion.Properties != null && oldSectionVersion.Properties.Count > 0)
                            {
                                for (int j = 0; j < oldSectionVersion.Properties.Count; j++)
                                {
                                    WorkItemProperties properties = oldSectionVersion.Properties[j];
                                    // Only properties whose DataType is exactly "Html"
                                    // (case-sensitive) and that have a non-empty value are
                                    // rewritten. Every other property type keeps its stored value.
                                    if (properties != null && properties.DataType == "Html" && !string.IsNullOrEmpty(properties.PropertyValue) && configureParameterFieldValues != null && configureParameterFieldValues.ConfigureParamsPair != null)
                                    {
                                        properties.PropertyValue = BalCommonUtility.ReplaceConfigParamsInHtml(properties.PropertyValue, configureParameterFieldValues);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", nameof(SetConfigureParamValuesOnPreviousVersions));
        }

        /// <summary>
        /// Get the configure field values from the version
        /// </summary>
        /// <param name="configureParameterField"></param>
        /// <param name="wiConfigureValuePair"></param>
        /// <returns></returns>
        private ConfigureParameterFieldValues GetConfigFieldValuesFromVersion(ConfigureParameterField configureParameterField, PropertyPair wiConfigureValuePair)
        {
            // Always returns this fresh instance, which is filled only when a match is found. For
            // example, a field with ConfigureFieldRefName "X", a pair with Name "X" and Value "A",
            // and stored values "B" then "A": the second entry matches, so ConfigureFieldValue
            // becomes "A" and its ConfigureParamsPair is copied across.
            ConfigureParameterFieldValues configureParameterFieldValues = new ConfigureParameterFieldValues();
            DebugLogger.LogStart("SmartDocsRepository", "GetConfigFieldValuesFromVersion");
            // The field's reference name must equal the section's pair name with ordinal string
            // equality; a null reference name never matches.
            if (configureParameterField.ConfigureFieldRefName != null && configureParameterField.ConfigureFieldRefName == wiConfigureValuePair.Name)
            {
                if (configureParameterField.ConfigureParameterFieldValues != null)
                {
                    List<ConfigureParameterFieldValues> configureParamValues = configureParameterField.ConfigureParameterFieldValues;
                    for (int j = 0; j < configureParamValues.Count; j++)
                    {
                        string configureFieldValue = configureParamValues[j].ConfigureFieldValue;
                        // Empty stored values are skipped, so a section whose pair value is empty
                        // never gets a params pair. The break means only the first entry with an
                        // equal value is used.
                        if (!string.IsNullOrEmpty(configureFieldValue) && configureFieldValue == wiConfigureValuePair.Value)
                        {
                            DebugLogger.LogInfo("Configure Field Value of previous Version:" + configureFieldValue);
                            configureParameterFieldValues.ConfigureFieldValue = wiConfigureValuePair.Value;
                            configureParameterFieldValues.ConfigureParamsPair = configureParamValues[j].ConfigureParamsPair;
                            break;
                        }
                    }
                }

            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetConfigFieldValuesFromVersion");
            return configureParameterFieldValues;

        }


        /// <summary>
        /// Perform comparison of the document sections and maintain the differences and assigns corresponding CSS classes with it.
        /// </summary>
        /// <param name="oldDocumentSections"></param>
        /// <param name="latestDocumentSections"></param>
        /// <returns></returns>
        private SmartDocsSectionCollection DocumentComparisionProcess(SmartDocsSectionCollection oldDocumentSections, SmartDocsSectionCollection latestDocumentSections)
        {
            DebugLogger.LogStart("SmartDocsRepository", nameof(DocumentComparisionProcess));
            // The result is a new collection. Matched sections go in as diffed deep clones, but
            // added, deleted and unchanged-old sections go in as the same objects from the input
            // collections, and their HeadingLevelClass, Description and Properties are changed in
            // place.
            var comparedDocumentSections = new SmartDocsSectionCollection();
            try
            {
                // Walks up to the longer list's length, and ElementAtOrDefault yields null past
                // the end of the shorter one. With 3 old and 5 latest sections, indices 3 and 4
                // have a null oldSection and fall to the else branch further down.
                int count = oldDocumentSections.Count > latestDocumentSections.Count ? oldDocumentSections.Count : latestDocumentSections.Count;
                for (int index = 0; index < count; index++)
                {
                    try
                    {
                        SmartDocsSection oldSection = oldDocumentSections.ElementAtOrDefault(index);
                        SmartDocsSection latestSection = latestDocumentSections.ElementAtOrDefault(index);
                        if (oldSection != null && latestSection != null)
                        {
                            // A positional match needs both the same Id and the same ParentPath,
                            // so a section moved under another parent is not paired here even if
                            // its Id is unchanged.
                            if (oldSection.Id == latestSection.Id && oldSection.ParentPath == latestSection.ParentPath)
                            {
                                var sectionWithDiff = CheckDifferenceInSection(oldSection, latestSection);
                                sectionWithDiff.IsReadOnly = true;
                                comparedDocumentSections.Add(sectionWithDiff);
                            }
                            else
                            {
                                // When the sections at this index differ, the latest section is
                                // looked up by UniqueId anywhere in the old list, so a section
                                // that only moved position is still diffed against its earlier
                                // self.
                                var oldSectionFromNew = oldDocumentSections.Find((newItem) => newItem != null && newItem.UniqueId == latestSection.UniqueId);
                                if (oldSectionFromNew != null)
                                {
                                    var sectionWithDiff = CheckDifferenceInSection(oldSectionFromNew, latestSection);
                                    sectionWithDiff.IsReadOnly = true;
                                    comparedDocumentSections.Add(sectionWithDiff);
                                }
                                else
                                {
                                    //get not exists sections in old document
                                    SetCompareStyle(latestSection, CONST_ADD_LEVEL_CSS_CLASS);
                                    if (!string.IsNullOrEmpty(latestSection.Description))
                                    {
                                        var description = latestSection.Description;
                                        // Diffing an empty string against the description makes
                                        // the whole text show as inserted.
                                        latestSection.Description = GetDifference(string.Empty, description);
                                    }
                                    SetPorpertiesStyles(latestSection, false);
                                    comparedDocumentSections.Add(latestSection);
                                }

                                // Separately, the old section at this index is searched for by
                                // UniqueId anywhere in the latest list. If it is gone, it is
                                // appended after the latest section as a deleted entry, so one
                                // index can add two sections.
                                var newSectionFromNew = latestDocumentSections.Exists((oldItem) => oldItem != null && oldItem.UniqueId == oldSection.UniqueId);
                                if (!newSectionFromNew)
                                {
                                    //get not exists sections in latest document
                                    SetCompareStyle(oldSection, CONST_DELETE_LEVEL_CSS_CLASS);
                                    // Diffing the description against an empty string makes the
                                    // whole text show as removed.
                                    if (!string.IsNullOrEmpty(oldSection.Description))
                                    {
                                        var description = oldSection.Description;
                                        oldSection.Description = GetDifference(description, string.Empty);
                                    }
                                    SetPorpertiesStyles(oldSection, true);
                                    comparedDocumentSections.Add(oldSection);
                                }
                            }
                        }
                        else
                        {
                            if (oldSection != null)
                            {
                                // Handles indices past the end of the latest list, or a null entry
                                // in it.
                                var newSectionFromNew = latestDocumentSections.Exists((oldItem) => oldItem != null && oldItem.UniqueId == oldSection.UniqueId);
                                if (newSectionFromNew)
                                {
                                    // An old section that still exists in the latest list is added
                                    // unchanged and without diff markup, and only when no section
                                    // with the same Id has been added yet; this keeps it from
                                    // repeating one already diffed through the UniqueId lookup.
                                    if (!comparedDocumentSections.Exists(items => items != null && items.Id == oldSection.Id))
                                    {
                                        oldSection.IsReadOnly = true;
                                        comparedDocumentSections.Add(oldSection);
                                    }
                                }
                                else
                                {
                                    //get not exists sections in latest document
                                    SetCompareStyle(oldSection, CONST_DELETE_LEVEL_CSS_CLASS);
                                    if (!string.IsNullOrEmpty(oldSection.Description))
                                    {
                                        var description = oldSection.Description;
                                        oldSection.Description = GetDifference(description, string.Empty);
                                    }
                                    SetPorpertiesStyles(oldSection, true);
                                    comparedDocumentSections.Add(oldSection);
                                }
                            }
                            // Handles indices past the end of the old list, or a null entry in it,
                            // with the same UniqueId lookup as the paired case.
                            if (latestSection != null)
                            {
                                var oldSectionFromNew = oldDocumentSections.Find((newItem) => newItem != null && newItem.UniqueId == latestSection.UniqueId);
                                if (oldSectionFromNew != null)
                                {
                                    var sectionWithDiff = CheckDifferenceInSection(oldSectionFromNew, latestSection);
                                    sectionWithDiff.IsReadOnly = true;
                                    comparedDocumentSections.Add(sectionWithDiff);
                                }
                                else
                                {
                                    //get not exists sections in old document
                                    if (!latestSection.IsDeleted)
                                    {
                                        SetCompareStyle(latestSection, CONST_ADD_LEVEL_CSS_CLASS);
                                        if (!string.IsNullOrEmpty(latestSection.Description))
                                        {
                                            var description = latestSection.Description;
                                            latestSection.Description = GetDifference(string.Empty, description);
                                        }
                                        SetPorpertiesStyles(latestSection, false);
                                    }
                                    latestSection.IsReadOnly = true;
                                    comparedDocumentSections.Add(latestSection);
                                }
                            }
                        }
                    }
                    catch (Exception newEx)
                    {
                        DebugLogger.LogError("Exception occured while document comparision process");
                        DebugLogger.LogError(newEx);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", nameof(DocumentComparisionProcess));
            return comparedDocumentSections;
        }

        /// <summary>
        /// To set the properties styles.
        /// </summary>
        /// <param name="section"></param>
        /// <param name="isDeleted"></param>
        private void SetPorpertiesStyles(SmartDocsSection section, bool isDeleted)
        {
            // Null sections and sections with no properties are left as they are. The flag only
            // picks the direction of the diff, so every property name and value shows as wholly
            // removed when it is true and wholly inserted when it is false.
            if (section != null && section.Properties != null && section.Properties.Count > 0)
            {
                if (isDeleted)
                {
                    foreach (var property in section.Properties)
                    {
                        property.PropertyName = GetDifference(property.PropertyName, string.Empty);
                        property.PropertyValue = GetDifference(property.PropertyValue, string.Empty);
                    }
                }
                else
                {
                    foreach (var property in section.Properties)
                    {
                        property.PropertyName = GetDifference(string.Empty, property.PropertyName);
                        property.PropertyValue = GetDifference(string.Empty, property.PropertyValue);                        
                    }
                }
            }
        }



        /// <summary>
        /// To set style for the compared document
        /// </summary>
        /// <param name="section"></param>
        private void SetCompareStyle(SmartDocsSection section, string headingConstant)
        {
            // Appends the class to any classes already present, separated by a space. For example,
            // a heading class "h2" becomes "h2" followed by a space and the constant; an empty
            // value becomes just the constant.
            string existingClasses = section.HeadingLevelClass;
            if (!string.IsNullOrEmpty(existingClasses))
            {
                existingClasses = existingClasses + " " + headingConstant;
                section.HeadingLevelClass = existingClasses;
            }
            else
            {
                existingClasses = headingConstant;
                section.HeadingLevelClass = existingClasses;
            }
            // Every section that gets an add or delete style also becomes read-only.
            section.IsReadOnly = true;
        }

        /// <summary>
        /// To get the differences between two sections.
        /// </summary>
        /// <param name="oldSection"></param>
        /// <param name="latestSection"></param>
        /// <returns></returns>
        private SmartDocsSection CheckDifferenceInSection(SmartDocsSection oldSection, SmartDocsSection latestSection)
        {
            // Returns null when either section is null or when cloning or diffing throws;
            // DocumentComparisionProcess does not check for that null.
            DebugLogger.LogStart("SmartDocsRepository", nameof(CheckDifferenceInSection));
            SmartDocsSection newSection = null;
            try
            {
                if (oldSection != null && latestSection != null)
                {
                    // Both sections are deep-cloned because GetDifferenceInFields writes the diff
                    // markup into the old section object it receives, and the inputs stay
                    // untouched.
                    var tempOldSmartDocSection = CommonUtility.DeepClone(oldSection);
                    var tempLatestSmartDocSection = CommonUtility.DeepClone(latestSection);
                    newSection = GetDifferenceInFields(tempOldSmartDocSection, tempLatestSmartDocSection);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", nameof(CheckDifferenceInSection));
            return newSection;
        }

        /// <summary>
        /// To get the field wise differences.
        /// </summary>
        /// <param name="oldSection"></param>
        /// <param name="latestSection"></param>
        /// <returns></returns>
        private SmartDocsSection GetDifferenceInFields(SmartDocsSection oldSection, SmartDocsSection latestSection)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetDifferenceInField");
            // The result is the old (cloned) section object itself, with its fields overwritten by
            // diff output. On an exception it is returned with whatever fields were already
            // replaced.
            SmartDocsSection section = oldSection;
            try
            {
                // For a section deleted in the latest version, the title is diffed against itself
                // so it carries no change marks, the description becomes the diff of two empty
                // strings, and properties are not compared.
                if (latestSection.IsDeleted)
                {
                    section.IndentString = GetDifference(oldSection.IndentString, latestSection.IndentString);
                    section.Title = GetDifference(latestSection.Title, latestSection.Title);
                    section.Description = GetDifference(string.Empty, string.Empty);
                    section.IsDeleted = latestSection.IsDeleted;
                }
                else
                {
                    section.IndentString = GetDifference(oldSection.IndentString, latestSection.IndentString);
                    // Titles are HTML-encoded before diffing, so markup characters in a title show
                    // up as text. Descriptions are diffed as HTML as they stand.
                    section.Title = GetDifference(HttpUtility.HtmlEncode(oldSection.Title), HttpUtility.HtmlEncode(latestSection.Title));
                    section.Description = GetDifference(oldSection.Description, latestSection.Description);
                    section.IsDeleted = latestSection.IsDeleted;
                    // The type is diffed only when the latest section is flagged as having changed
                    // work item type; otherwise the old type is kept.
                    if (latestSection.IsWiTypeChange)
                    {
                        section.Type = GetDifference(oldSection.Type, latestSection.Type);
                    }
                    // The section passed here is the same object as oldSection, so
                    // section.Properties is the old property list, and it is updated in place.
                    CompareMultiFields(oldSection, latestSection, section);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetDifferenceInField");
            return section;
        }

        /// <summary>
        /// To Compare Multifields
        /// </summary>
        /// <param name="oldSection"></param>
        /// <param name="latestSection"></param>
        /// <param name="section"></param>
        private void CompareMultiFields(SmartDocsSection oldSection, SmartDocsSection latestSection, SmartDocsSection section)
        {
            // Properties are paired by ReferenceName with a culture-aware, case-sensitive
            // comparison. When the latest section has none, every old property is marked as
            // removed in the else branch below.
            if (latestSection.Properties != null && latestSection.Properties.Count > 0)
            {
                // get the updated and newly added fields
                foreach (var property in latestSection.Properties)
                {
                    // A section that had no properties gets an empty collection, so new properties
                    // can be appended to it.
                    if (section.Properties == null)
                    {
                        section.Properties = new WorkItemPropertiesCollection();
                    }
                    // Find returns the first property with the same reference name, so duplicate
                    // reference names in the old list are not all diffed.
                    var existingProperty = section.Properties.Find((prop) => string.Compare(prop.ReferenceName, property.ReferenceName, StringComparison.InvariantCulture) == 0);
                    if (existingProperty != null)
                    {
                        // For a matched property only the value is diffed; the old name is kept
                        // without markup.
                        existingProperty.PropertyValue = GetDifference(existingProperty.PropertyValue, property.PropertyValue);
                    }
                    else
                    {
                        // A property with no old counterpart is wrapped in an ins element with an
                        // inline style, rather than passed through GetDifference, and the latest
                        // section's own property object is appended.
                        property.PropertyName = string.Format("{0}{1}{2}", "<ins style='color: #0ebb25; text-decoration: none;'>", property.PropertyName, "</ins>");
                        property.PropertyValue = string.Format("{0}{1}{2}", "<ins style='color: #0ebb25; text-decoration: none;'>", property.PropertyValue, "</ins>");
                        section.Properties.Add(property);
                    }
                }
                // get the deleted fields
                foreach (var oldProperty in section.Properties)
                {
                    if (latestSection.Properties != null && !latestSection.Properties.Exists((newProperty) => string.Compare(newProperty.ReferenceName, oldProperty.ReferenceName, StringComparison.InvariantCulture) == 0))
                    {
                        oldProperty.PropertyName = GetDifference(oldProperty.PropertyName, string.Empty);
                        oldProperty.PropertyValue = GetDifference(oldProperty.PropertyValue, string.Empty);
                    }
                }
            }
            else if (section.Properties != null)
            {
                foreach (var property in section.Properties)
                {
                    if (property != null)
                    {
                        property.PropertyName = GetDifference(property.PropertyName, string.Empty);
                        property.PropertyValue = GetDifference(property.PropertyValue, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// To get the Difference
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        private string GetDifference(string oldValue, string newValue)
        {
            DebugLogger.LogStart("SmartDocsRepository", nameof(GetDifference));
            try
            {
                // When both values are null the result stays null, so fields that were never set
                // stay unset. A single null is passed on to HtmlDiff.
                if (oldValue == null && newValue == null)
                {
                    return null;
                }

                HtmlDiff diff = new HtmlDiff(oldValue, newValue);
                var diffHtml = diff.getCompareString();
                DebugLogger.LogEnd("SmartDocsRepository", nameof(GetDifference));
                return diffHtml;
            }
            catch (Exception ex)
            {
                // If the diff throws, the field becomes an empty string, so the caller's content
                // is blanked instead of left as it was.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", nameof(GetDifference));
                return string.Empty;
            }
        }

        /// <summary>
        /// Method to get the previous version content.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="versionId"></param>
        /// <param name="smartDocsFile"></param>
        /// <returns></returns>
        private SmartDocsSection GetDocumentVersionContent(string filePath, string versionId, SmartDocsFile smartDocsFile = null)
        {
            DebugLogger.LogStart("SmartDocsRepository", nameof(GetDocumentVersionContent));
            SmartDocsSection section = null;
            // Uses the file model supplied by the caller when there is one; otherwise it loads the
            // model from filePath.
            SmartDocsFile actualFile = smartDocsFile ?? GetSmartDocFileModel(filePath, false);
            if (actualFile != null && actualFile.FileVersions != null)
            {
                if (actualFile.FileVersions.Versions != null)
                {
                    // The requested version must be listed, not null and not marked IsDeleted.
                    // Otherwise a VersionNotFound fault is raised with HTTP status 500. A file
                    // with no FileVersions or Versions returns null without any fault.
                    if (actualFile.FileVersions.Versions.Find((ver) => ver != null && ver.VersionId == versionId && !ver.IsDeleted) != null)
                    {
                        ResourceRepository versionRepository = new ResourceRepository(mPersistenceServer, FileType.SmartDocs.ToString());
                        // All versions are read from the single version store file named in
                        // FileVersions.FileName, at the given versionId, through a repository
                        // opened for the SmartDocs file type.
                        section = GetPreviousSmartDocFileModel<SmartDocsSection>(actualFile.FileVersions.FileName, versionId, FileType.SmartDocs.ToString(), versionRepository);
                    }
                    else
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Status = (int)WAStatusCode.VersionNotFound, Details = CONST_VERSION_NOT_FOUND_OR_DELETED }, HttpStatusCode.InternalServerError);
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", nameof(GetDocumentVersionContent));
            return section;
        }

        /// <summary>
        /// generate and add version file content to the soure control system changes
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="smartDocsFile"></param>
        /// <param name="resourceRepository"></param>
        /// <returns></returns>
        private string GenerateAndAddVersionFileContent(byte[] byteArray, SmartDocsFile smartDocsFile, ResourceRepository resourceRepository, ResourceRepository versionSecondaryRepository = null, bool isChangeProject = false, bool isCopyPasteOperationPerformed = false)
        {
            // Returns the relative server path of the stored version, or an empty string when
            // nothing could be stored.
            string versionStoredPath = string.Empty;
            DebugLogger.LogStart("SmartDocsRepository", nameof(GenerateAndAddVersionFileContent));
            using (MemoryStream stream = new MemoryStream(byteArray))
            {
                // Version files live in a subfolder directly under the root.
                string parentPath = "/" + CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME;
                // A new GUID is made on every call and is used as the file name whenever a new
                // version file has to be added.
                Guid fileName = Guid.NewGuid();
                try
                {
                    // When the project is being changed, the content is written through the
                    // secondary repository instead of the primary one.
                    if (isChangeProject)
                    {
                        versionStoredPath = CheckAndCreateVersion(smartDocsFile, versionSecondaryRepository, stream, parentPath, ref fileName, isCopyPasteOperationPerformed);
                    }
                    else
                    {
                        versionStoredPath = CheckAndCreateVersion(smartDocsFile, resourceRepository, stream, parentPath, ref fileName, isCopyPasteOperationPerformed);
                    }
                }
                catch (WebFaultException<ExceptionDetails> exe)
                {
                    // A FileAlreadyExists fault is accepted only if source control reports a
                    // changeset for the GUID path built under the version subfolder; that path is
                    // then returned. Any other fault status is thrown again to the caller.
                    if (torneTo.Web.WordImport.ErrorCodes.FileAlreadyExists == exe.Detail.Status)
                    {
                        string filePath = $"{parentPath}/{fileName}{CommonUtility.CONST_VERSION_MANAGEMENT_FILE_EXTENSION}";
                        string latestChangesetId = string.Empty;
                        if (isChangeProject)
                        {
                            latestChangesetId = versionSecondaryRepository.GetLatestChangesetIdBySourceControl(filePath);
                        }
                        else
                        {
                            latestChangesetId = resourceRepository.GetLatestChangesetIdBySourceControl(filePath);
                        }
                        if (!string.IsNullOrEmpty(latestChangesetId))
                        {
                            versionStoredPath = filePath;
                        }
                    }
                    else
                    {
                        throw exe;
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", nameof(GenerateAndAddVersionFileContent));
            return versionStoredPath;
        }

        /// <summary>
        /// Check the version is already in TFS for the given change set.
        /// </summary>
        /// <param name="smartDocsFile"></param>
        /// <param name="resourceRepository"></param>
        /// <param name="memoryStream"></param>
        /// <param name="parentPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string CheckAndCreateVersion(SmartDocsFile smartDocsFile, ResourceRepository resourceRepository, MemoryStream memoryStream, string parentPath, ref Guid fileName, bool isCopyPasteOperationPerformed = false)
        {
            DebugLogger.LogStart("SmartDocsRepository", nameof(CheckAndCreateVersion));
            string versionStoredPath = string.Empty;
            // With no repository, nothing is stored and an empty path is returned.
            if (resourceRepository == null)
            {
                DebugLogger.LogInfo("SmartDocsRepository -- CheckAndCreateVersion -- Resource Repository is null");
            }
            else if (resourceRepository.CheckFolderAlreadyExist(CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME, "/", FileType.SmartDocs.ToString()))
            {
                if ((smartDocsFile.FileVersions == null) || (smartDocsFile.FileVersions != null && string.IsNullOrEmpty(smartDocsFile.FileVersions.FileName)))
                {
                    versionStoredPath = resourceRepository.AddFile(fileName.ToString(), parentPath, FileType.SmartDocs.ToString(), memoryStream).RelServerPath;
                }
                else if (isCopyPasteOperationPerformed)
                {
                    versionStoredPath = resourceRepository.AddFile(fileName.ToString(), parentPath, FileType.SmartDocs.ToString(), memoryStream).RelServerPath;
                }
                else if (smartDocsFile.FileVersions != null && !string.IsNullOrEmpty(smartDocsFile.FileVersions.FileName))
                {
                    //check in the file
                    resourceRepository.CheckInFile(smartDocsFile.FileVersions.FileName, memoryStream, FileType.SmartDocs.ToString());
                    versionStoredPath = smartDocsFile.FileVersions.FileName;
                }
            }
            else
            {
                // When the subfolder is missing, it is created at the root and the new file is
                // added under the path the folder creation returns. If folder creation returns
                // null, the result stays empty.
                ScFolderItem scFolderItem = resourceRepository.AddFolder(CONST_VERSION_MANAGEMENT_SUBFOLDER_NAME, "/", FileType.SmartDocs.ToString());
                if (scFolderItem != null)
                {
                    versionStoredPath = resourceRepository.AddFile(fileName.ToString(), scFolderItem.RelServerPath, FileType.SmartDocs.ToString(), memoryStream).RelServerPath;
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", nameof(CheckAndCreateVersion));
            return versionStoredPath;
        }

        /// <summary>
        /// Check the latest changes in work items
        /// </summary>
        /// <param name="smartDocsFile"></param>
        private void CheckLatestWorkItemRevision(SmartDocsFile smartDocsFile)
        {
            DebugLogger.LogStart("IVersionManagement:SmartDocsRepository", "CheckLatestWorkItemRevision");
            try
            {
                // Flattens the nested meta info into one list, so work items from every nesting
                // level are included.
                List<SmartDocsMetaInfo> smartdocMetaInfo = new List<SmartDocsMetaInfo>();
                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(smartDocsFile.SmartDocsMetaInfo, ref smartdocMetaInfo);
                if (smartdocMetaInfo.Count > 0)
                {
                    // Distinct ids keep a work item referenced by several sections from being
                    // requested more than once.
                    int[] ids = smartdocMetaInfo.Select((meta) => meta.Id).Distinct().ToArray();
                    // Fetches the server elements for all collected ids in one call.
                    IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(ids, false, true, true);
                    if (serverElements.Count() > 0)
                    {
                        foreach (var element in serverElements)
                        {
                            if (element != null)
                            {
                                // Pairs each returned element with the first meta entry that has
                                // the same Id.
                                var sectionMeta = smartdocMetaInfo.Find((meta) => meta.Id == element.Id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while gathering or fetching is logged and not passed on, so the
                // caller carries on without an error.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("IVersionManagement:SmartDocsRepository", "CheckLatestWorkItemRevision");
        }
    }
}
