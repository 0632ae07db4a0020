/*
 * Brings saved user-settings JSON up to the shape newer code expects. The two
 * SetDefaultConfiguration methods deserialize the text into RootSettings with ModuleConverter and
 * walk every collection. They fill null sections from the defaults returned by
 * GetDefaultGeneralSettings or GetDefaultSmartDocsSettings, append named fields missing from
 * existing sections, serialize the tree back, and return the input text unchanged if anything
 * throws. GetUserCollectionSettingsFileUpdatedContent reads a settings file and uses the Copy and
 * Set helpers to move work-item display fields, compare fields and section flags from baseline
 * settings into general settings. UpdateContentInCollectionFileAndRedis writes finished JSON back
 * to a file and then calls UpdateCollectionSettingsIntoRedis with that path.
 */
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.TokensService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace torneTo.Web.Common
{
    public static partial class CommonUtility
    {
        #region Configuration Settings updation
        /// <summary>
        /// Set default user settings, if newly added in later version
        /// </summary>
        /// <param name="serializeObject">Serialize object</param>
        /// <returns>Json content</returns>
        private static String SetDefaultConfigurationForGeneral(String serializeObject)
        {
            DebugLogger.LogStart("CommonUtility", "SetDefaultConfigurationForGeneral");
            try
            {
                // Every read of RootSettings in this file passes ModuleConverter, so each entry
                // point builds the object tree from the JSON in the same way.
                var rootSettings = JsonConvert.DeserializeObject<RootSettings>(serializeObject, new JsonConverter[] { new ModuleConverter() });
                // Text that deserializes to null, such as the JSON literal null, is returned
                // untouched rather than reserialized, so the caller gets back exactly what it
                // passed.
                if (rootSettings == null) { DebugLogger.LogError(CONST_ROOT_SETTINGS_NULL); return serializeObject; }
                if (rootSettings.CollectionSettings != null)
                {
                    List<CollectionSettings> CollectionSettingsList = rootSettings.CollectionSettings;
                    // Defaults are built once, before the loop, and shared by every collection.
                    // The sections below are assigned from this one object without being copied
                    // here, so several collections can reference the same default Feature
                    // instances within this call.
                    GeneralSettings generalAdminDefaultSettingsObj = GetDefaultGeneralSettings();

                    for (int index = 0; index < CollectionSettingsList.Count; index++)
                    {
                        // The as cast leaves generalSettings null when the stored object is not a
                        // GeneralSettings, and such a collection is skipped entirely. A collection
                        // whose UserSettings is null throws here, which sends control to the outer
                        // catch and returns the whole original text.
                        var generalSettings = CollectionSettingsList[index].UserSettings.GeneralSettings as GeneralSettings;
                        if (generalSettings != null)
                        {
                            if (generalSettings.WorkItemConfigurations == null)
                            {
                                DebugLogger.LogInfo("WorkItemConfigurations in general admin settings is null");
                                // A missing WorkItemConfigurations section is replaced wholesale
                                // by the default one. When defaults could not be built the section
                                // stays null, though the success message below is still logged.
                                if (generalAdminDefaultSettingsObj != null) generalSettings.WorkItemConfigurations = generalAdminDefaultSettingsObj.WorkItemConfigurations;
                                DebugLogger.LogInfo("WorkItemConfigurations in general admin settings is added successfully");
                            }
                            else
                            {
                                //Updated new field "Show compare popup" & "Show TFS editor button"
                                List<ConfigField> configFieldLists = generalSettings.WorkItemConfigurations.ConfigField;
                                // An existing section is not replaced. Only the two named fields,
                                // together with the default field list, are passed to
                                // AddDefaultConfigField to be reconciled against the saved list.
                                if (generalAdminDefaultSettingsObj != null)
                                {
                                    List<ConfigField> defaultConfigFieldLists = generalAdminDefaultSettingsObj.WorkItemConfigurations.ConfigField;
                                    var configFieldNames = new string[] { CONST_SHOW_COMPARE_POPUP, CONST_SHOW_TFS_WI_EDITOR };
                                    AddDefaultConfigField(configFieldLists, defaultConfigFieldLists, configFieldNames);
                                }
                            }

                            // This and the following read-only, default-field, date-time, date and
                            // time blocks share one rule: a null section takes the default section
                            // as a whole, and a present one is left as saved whatever its
                            // contents.
                            if (generalSettings.WorkitemReadonlyFields == null)
                            {
                                DebugLogger.LogInfo("WorkitemReadonlyFields in general admin settings is null");
                                generalSettings.WorkitemReadonlyFields = generalAdminDefaultSettingsObj.WorkitemReadonlyFields;
                                DebugLogger.LogInfo("WorkitemReadonlyFields in general admin settings is added successfully");
                            }


                            if (generalSettings.ConfigParamsDefaultField == null)
                            {
                                DebugLogger.LogInfo("ConfigParamsDefaultField in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null) generalSettings.ConfigParamsDefaultField = generalAdminDefaultSettingsObj.ConfigParamsDefaultField;
                                DebugLogger.LogInfo("ConfigParamsDefaultField in general admin settings is added successfully");
                            }


                            if (generalSettings.DateTimePatternConfigurations == null)
                            {
                                DebugLogger.LogInfo("DateTimePatternConfigurations in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null) generalSettings.DateTimePatternConfigurations = generalAdminDefaultSettingsObj.DateTimePatternConfigurations;
                                DebugLogger.LogInfo("DateTimePatternConfigurations in general admin settings is added successfully");
                            }

                            if (generalSettings.DatePattern == null)
                            {
                                DebugLogger.LogInfo("DatePattern in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null) generalSettings.DatePattern = generalAdminDefaultSettingsObj.DatePattern;
                                DebugLogger.LogInfo("DatePattern in general admin settings is added successfully");
                            }

                            if (generalSettings.TimePattern == null)
                            {
                                DebugLogger.LogInfo("TimePattern in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null) generalSettings.TimePattern = generalAdminDefaultSettingsObj.TimePattern;
                                DebugLogger.LogInfo("TimePattern in general admin settings is added successfully");
                            }

                            // PermissionsSettings is merged by field name: a null section takes
                            // the default, and a present one with fewer fields than the default
                            // gets the missing names appended.
                            if (generalSettings.PermissionsSettings == null)
                            {
                                DebugLogger.LogInfo("PermissionsSettings in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null) generalSettings.PermissionsSettings = generalAdminDefaultSettingsObj.PermissionsSettings;
                                DebugLogger.LogInfo("PermissionsSettings in general admin settings is added successfully");
                            }
                            else if (generalSettings.PermissionsSettings.ConfigField.Count < generalAdminDefaultSettingsObj.PermissionsSettings.ConfigField.Count)
                            {
                                // Except compares names exactly and yields each missing name once.
                                // Find then appends the first default field with that name, which
                                // is the same object held in the default list.
                                var missing = generalAdminDefaultSettingsObj.PermissionsSettings.ConfigField.Select(x => x.Name).Except(generalSettings.PermissionsSettings.ConfigField.Select(x => x.Name)).ToList();
                                foreach (var absent in missing)
                                {
                                    generalSettings.PermissionsSettings.ConfigField.Add(
                                        generalAdminDefaultSettingsObj.PermissionsSettings.ConfigField.Find(x => x.Name == absent));
                                }
                            }

                            // A null CopilotModelSettings is filled from the token service rather
                            // than from the defaults. The defaults object only decides whether the
                            // request is made at all.
                            if (generalSettings.CopilotModelSettings == null)
                            {
                                DebugLogger.LogInfo("CopilotModelSettings in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null)
                                {
                                    // Define variables and settings.
                                    string modelType = "AzureAI";
                                    // nameValue receives the comma-joined model types once the
                                    // response is parsed. modelType is the fixed value sent in the
                                    // query.
                                    string nameValue = "";
                                    //Custom Variables 
                                    APITypeMultiplierCollection result_apiTypeMultiplier = new APITypeMultiplierCollection();
                                    // This inner try keeps a failed or unreachable service from
                                    // aborting the rest of the migration. Its exceptions are
                                    // logged, CopilotModelSettings stays null, and processing
                                    // continues with CompareLinksConfigurations.
                                    try
                                    {
                                        //Find default version of model.
                                        if (!string.IsNullOrEmpty(modelType))
                                        {
                                            using (var client = new HttpClient())
                                            {
                                                //Get Token Service Address from the app.config file.
                                                string tokenService = ConfigurationManager.AppSettings["CopilotLicenseTokenServiceAddress"];
                                                using (HttpClient httpClient = new HttpClient())
                                                {
                                                    // The service address comes from the
                                                    // CopilotLicenseTokenServiceAddress app setting. If
                                                    // that setting is missing, new Uri throws and the
                                                    // inner catch logs it.
                                                    httpClient.BaseAddress = new Uri(tokenService);
                                                    httpClient.DefaultRequestHeaders.Accept.Clear();
                                                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                                    // The client waits up to ten minutes for a response,
                                                    // and because .Result blocks below, the whole
                                                    // settings migration waits with it.
                                                    httpClient.Timeout = new TimeSpan(0, 10, 0);
                                                    // GetAsync receives this absolute address, not a
                                                    // path relative to BaseAddress. bool.ToString gives
                                                    // False and True, so the query carries
                                                    // checkBasic=False and isdefault=True alongside the
                                                    // fixed modelType.
                                                    string getTokenRequest = tokenService + "/tokens/getModelApiTypes?modelType=" + modelType + "&checkBasic=" + false.ToString() + "&isdefault=" + true.ToString();
                                                    // Blocking on .Result wraps a failed request in
                                                    // AggregateException, which is why the first catch
                                                    // below also logs InnerException.
                                                    HttpResponseMessage response_apiTypeMultiplier = httpClient.GetAsync(getTokenRequest).Result;
                                                    // A non-success status throws HttpRequestException
                                                    // here and reaches the general catch, so the
                                                    // IsSuccessStatusCode branch below only runs for
                                                    // successful responses.
                                                    response_apiTypeMultiplier.EnsureSuccessStatusCode();
                                                    if (response_apiTypeMultiplier.IsSuccessStatusCode)
                                                    {
                                                        string result = response_apiTypeMultiplier.Content.ReadAsStringAsync().Result;
                                                        if (result == null)
                                                        {
                                                            DebugLogger.LogDebug("Model types not found");
                                                        }
                                                        else
                                                        {
                                                            // The body is parsed with the Deserialize helper
                                                            // into a collection of entries, each carrying
                                                            // ModelType, Name and Value.
                                                            result_apiTypeMultiplier = Deserialize<APITypeMultiplierCollection>(result);
                                                            #region Model types and model version
                                                            // Use HashSets for faster duplicate checking.
                                                            var modelTypeSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                                                            var nameSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                                                            foreach (APITypeMultiplier item in result_apiTypeMultiplier)
                                                            {
                                                                // Entries missing any of ModelType, Name or Value
                                                                // are ignored, and Value is only checked, not kept.
                                                                // Both sets ignore case, so ModelType values A and a
                                                                // count once, and the first spelling seen is kept.
                                                                if (item.ModelType != null && item.Name != null && item.Value != null)
                                                                {
                                                                    // Add the value; if it already exists, nothing is added.
                                                                    modelTypeSet.Add(item.ModelType);
                                                                    nameSet.Add(item.Name);
                                                                }                                                               
                                                            }
                                                            // If no entry passed the filter, nothing is assigned
                                                            // and CopilotModelSettings stays null.
                                                            if (modelTypeSet.Count == 0 || nameSet.Count == 0)
                                                            {
                                                                DebugLogger.LogDebug("Model types or unique names not found");
                                                            }
                                                            else
                                                            {
                                                                // Example: entries (A, v1) and (a, v2) give
                                                                // CopilotApiModel = A and CopilotModelVersions =
                                                                // v1,v2. The joined order is the set's enumeration
                                                                // order.
                                                                nameValue = string.Join(",", modelTypeSet);
                                                                string valueValue = string.Join(",", nameSet);
                                                                
                                                                // The section is built fresh with just these two
                                                                // fields and a null RelationLinkType, instead of
                                                                // being taken from the defaults object.
                                                                generalSettings.CopilotModelSettings = new Feature()
                                                                {
                                                                    ConfigField = new List<ConfigField>()
                                                                    {
                                                                        new ConfigField() 
                                                                        { 
                                                                            Name = "CopilotApiModel", 
                                                                            Value = nameValue, 
                                                                            Others = null 
                                                                        },
                                                                        new ConfigField() 
                                                                        { 
                                                                            Name = "CopilotModelVersions", 
                                                                            Value = valueValue, 
                                                                            Others = null 
                                                                        }
                                                                    },
                                                                    RelationLinkType = null
                                                                };
                                                            }
                                                            #endregion
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (AggregateException ex)
                                    {
                                        // AggregateException comes from the blocking .Result
                                        // calls. Its inner exception holds the underlying network
                                        // or HTTP failure, so both are logged.
                                        DebugLogger.LogError(ex);
                                        if (ex.InnerException != null)
                                        {
                                            DebugLogger.LogError("InnerException.");
                                            DebugLogger.LogError(ex.InnerException);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLogger.LogError(ex);
                                    }
                                }
                                // This line runs whether or not the request produced settings, so
                                // the log alone does not show that CopilotModelSettings was set. A
                                // section that is still null is requested again the next time this
                                // method runs.
                                DebugLogger.LogInfo("CopilotModelSettings in general admin settings is added successfully");
                            }

                            // A missing CompareLinksConfigurations section is assembled here
                            // rather than copied from defaults. Its link list comes from the same
                            // collection's baseline settings, and the two flags start as True and
                            // False.
                            if (generalSettings.CompareLinksConfigurations == null)
                            {
                                DebugLogger.LogInfo("CompareLinksConfigurations in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null)
                                {
                                    // The helper looks the collection up by Id within this same
                                    // rootSettings and only checks that the name is non-empty. An
                                    // empty or null result becomes an empty Value.
                                    var value = BackWordCompatiblityForCompareLinksCponfiguration(rootSettings, CollectionSettingsList[index].Name, CollectionSettingsList[index].Id);
                                    generalSettings.CompareLinksConfigurations = new Feature()
                                    {
                                        ConfigField = new List<ConfigField>()
                                        {
                                            new ConfigField() {Name = CONST_COMPARE_LINKS_CONFIGURATIONS , Value = string.IsNullOrEmpty(value) ? "" : value},
                                            new ConfigField() {Name = CONST_GLOBAL_LINK_COMAPRISON , Value = "True"},
                                            new ConfigField() {Name = CONST_CONTEXTUAL_TOGGLE_BUTTON_VISIBLITY , Value = "False"}
                                        },
                                        RelationLinkType = new List<RelationLinkType>()
                                    };
                                }
                                DebugLogger.LogInfo("CompareLinksConfigurations in general admin settings is added successfully");
                            }
                            else
                            {
                                // For an existing section, only the two flags are added, each when
                                // no field with that exact name exists. A section whose
                                // ConfigField list is empty is left empty.
                                if ((generalSettings.CompareLinksConfigurations != null) && (generalSettings.CompareLinksConfigurations.ConfigField.Count > 0))
                                {
                                    if (generalSettings.CompareLinksConfigurations.ConfigField.Find(x => x.Name == CONST_GLOBAL_LINK_COMAPRISON) == null)
                                    {
                                        generalSettings.CompareLinksConfigurations.ConfigField.Add(new ConfigField() { Name = CONST_GLOBAL_LINK_COMAPRISON, Value = "True" });
                                    }

                                    if (generalSettings.CompareLinksConfigurations.ConfigField.Find(x => x.Name == CONST_CONTEXTUAL_TOGGLE_BUTTON_VISIBLITY) == null)
                                    {
                                        generalSettings.CompareLinksConfigurations.ConfigField.Add(new ConfigField() { Name = CONST_CONTEXTUAL_TOGGLE_BUTTON_VISIBLITY, Value = "False" });
                                    }
                                }
                            }

                            // LinkWithSourceWorkItem is taken from the same collection's baseline
                            // LinkTypeForCopyBaseline field. The helper also blanks that baseline
                            // value, so afterwards the relation is held in one place.
                            if (generalSettings.LinkWithSourceWorkItem == null)
                            {
                                DebugLogger.LogInfo("LinkWithSourceWorkItem in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null)
                                {
                                    var value = BackWordCompatiblityForLinkToSourceRelation(rootSettings, CollectionSettingsList[index].Id);
                                    // When the baseline had no value, the relation defaults to
                                    // Related. Example: a baseline value Parent gives Parent here
                                    // and leaves an empty string in the baseline field.
                                    generalSettings.LinkWithSourceWorkItem = new Feature()
                                    {
                                        ConfigField = new List<ConfigField>()
                                        {
                                            new ConfigField() {Name = CONST_LINK_TO_SOURCE_RELATION , Value = string.IsNullOrEmpty(value) ? "Related" : value}
                                        }
                                    };
                                }
                                DebugLogger.LogInfo("LinkWithSourceWorkItem in general admin settings is added successfully");
                            }

                            // Table properties follow the work-item pattern. A null section takes
                            // the default section, while an existing one has the four named table
                            // fields passed to AddDefaultConfigField with the default list.
                            if (generalSettings.TablePropertiesConfigurations == null)
                            {
                                DebugLogger.LogInfo("TablePropertiesConfigurations in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null) generalSettings.TablePropertiesConfigurations = generalAdminDefaultSettingsObj.TablePropertiesConfigurations;
                                DebugLogger.LogInfo("TablePropertiesConfigurations in general admin settings is added successfully");
                            }
                            else
                            {
                                //Updated new field "Row-break across pages", "Repeat header row", "Autofit content", "Autofit window"
                                List<ConfigField> configFieldLists = generalSettings.TablePropertiesConfigurations.ConfigField;
                                if (generalAdminDefaultSettingsObj != null)
                                {
                                    List<ConfigField> defaultConfigFieldLists = generalAdminDefaultSettingsObj.TablePropertiesConfigurations.ConfigField;
                                    var configFieldNames = new string[] { CONST_AUTO_FIT_CONTENT, CONST_AUTO_FIT_WINDOW, CONST_REPEAT_HEADER_ROW, CONST_ROW_BREAK_ACROSS_PAGES };
                                    AddDefaultConfigField(configFieldLists, defaultConfigFieldLists, configFieldNames);
                                }
                            }

                            if (generalSettings.SystemDefinedPropertiesConfigurations == null)
                            {
                                DebugLogger.LogInfo("SystemDefinedPropertiesConfigurations in general admin settings is null");
                                if (generalAdminDefaultSettingsObj != null) generalSettings.SystemDefinedPropertiesConfigurations = generalAdminDefaultSettingsObj.SystemDefinedPropertiesConfigurations;
                                DebugLogger.LogInfo("SystemDefinedPropertiesConfigurations in general admin settings is added successfully");
                            }
                            else
                            {
                                // For an existing section the merge runs only when its field count
                                // differs from the default count. Equal counts skip the merge even
                                // if the names differ.
                                if (generalSettings.SystemDefinedPropertiesConfigurations.ConfigField.Count != generalAdminDefaultSettingsObj.SystemDefinedPropertiesConfigurations.ConfigField.Count)
                                {
                                    DebugLogger.LogInfo("SystemDefinedPropertiesConfigurations in general admin settings is NOT null");
                                    // UpdateSmartDocsDocumentProperties runs on generalSettings
                                    // first. The merge below then works on generalSettings' own
                                    // field list, read again after that call.
                                    List<ConfigField> configFields = UpdateSmartDocsDocumentProperties(generalSettings).SystemDefinedPropertiesConfigurations.ConfigField;
                                    List<ConfigField> configFieldsDefault = generalAdminDefaultSettingsObj.SystemDefinedPropertiesConfigurations.ConfigField;
                                    List<ConfigField> configFieldsJSon = generalSettings.SystemDefinedPropertiesConfigurations.ConfigField;
                                    foreach (var item in configFieldsDefault)
                                    {
                                        // Each default field whose Name is absent from the saved
                                        // list is appended as a new ConfigField carrying the
                                        // default's Name, Value and Others, so the saved list does
                                        // not share these objects with the defaults. Saved fields
                                        // not in the defaults are kept. Example: saved A,B and
                                        // defaults A,B,C append a copy of C.
                                        if (!configFieldsJSon.Exists(x => x.Name == item.Name))
                                        {
                                            generalSettings.SystemDefinedPropertiesConfigurations.ConfigField.Add(new ConfigField()
                                            {
                                                Name = item.Name,
                                                Value = item.Value,
                                                Others = item.Others
                                            });
                                        }                                            
                                    }
                                    DebugLogger.LogInfo("New System Defined Properties in general admin settings is added successfully");
                                }
                            }
                        }
                    }
                }

                DebugLogger.LogEnd("CommonUtility", "SetDefaultConfigurationForGeneral");
                // Only this path serializes the modified tree. The result is the complete settings
                // document, not just the general sections.
                return JsonConvert.SerializeObject(rootSettings);
            }
            catch (Exception ex)
            {
                // Any exception, even part-way through a collection, discards every change made so
                // far. The method falls through and returns the original text.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("CommonUtility", "SetDefaultConfigurationForGeneral");
            return serializeObject;
        }

        /// <summary>
        /// SmartDocs settings are brought forward the same way as general settings. Each collection
        /// gets a SmartDocsSettings object if it has none, and its font and area-field sections are
        /// filled from the defaults when null. On any exception the original text is returned.
        /// </summary>
        private static String SetDefaultConfigurationForSmartDocs(String serializeObject)
        {
            DebugLogger.LogStart("CommonUtility", "SetDefaultConfigurationForSmartDocs");
            try
            {
                var rootSettings = JsonConvert.DeserializeObject<RootSettings>(serializeObject, new JsonConverter[] { new ModuleConverter() });
                if (rootSettings == null) { DebugLogger.LogError(CONST_ROOT_SETTINGS_NULL); return serializeObject; }
                if (rootSettings.CollectionSettings != null)
                {
                    List<CollectionSettings> CollectionSettingsList = rootSettings.CollectionSettings;
                    SmartDocsSettings smartDocsAdminDefaultSettingsObj = GetDefaultSmartDocsSettings();
                    for (int index = 0; index < CollectionSettingsList.Count; index++)
                    {
                        // Creating an empty SmartDocsSettings first means that collections saved
                        // without SmartDocs settings also receive the default sections below. A
                        // null UserSettings throws here and ends the whole call through the catch.
                        if (CollectionSettingsList[index].UserSettings.SmartDocsSettings == null)
                        {
                            CollectionSettingsList[index].UserSettings.SmartDocsSettings = new SmartDocsSettings();
                        }
                        // The value is non-null after the line above, but the as cast still yields
                        // null when the stored object is of another type, and that collection is
                        // then skipped.
                        var smartDocsSettings = CollectionSettingsList[index].UserSettings.SmartDocsSettings as SmartDocsSettings;
                        if (smartDocsSettings != null)
                        {
                            // Existing font or area-field sections are left as saved whatever they
                            // contain. Only null ones take the shared default object.
                            if (smartDocsSettings.SmartEditorFontSettings == null)
                            {
                                DebugLogger.LogInfo("SmartEditorFontSettings in smartdocs admin settings is null");
                                if (smartDocsAdminDefaultSettingsObj != null) smartDocsSettings.SmartEditorFontSettings = smartDocsAdminDefaultSettingsObj.SmartEditorFontSettings;
                                DebugLogger.LogInfo("SmartEditorFontSettings in smartdocs admin settings is added successfully");
                            }

                            if (smartDocsSettings.SmartDocAreaFieldSettings == null)
                            {
                                DebugLogger.LogInfo("SmartDocAreaFieldSettings in smartdocs admin settings is null");
                                if (smartDocsAdminDefaultSettingsObj != null) smartDocsSettings.SmartDocAreaFieldSettings = smartDocsAdminDefaultSettingsObj.SmartDocAreaFieldSettings;
                                DebugLogger.LogInfo("SmartDocAreaFieldSettings in smartdocs admin settings is added successfully");
                            }
                        }
                    }
                }
                // On success, the serialized tree is returned directly from inside the try.
                return JsonConvert.SerializeObject(rootSettings);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonUtility", "SetDefaultConfigurationForSmartDocs");
            return serializeObject;
        }

        /// <summary>
        /// Returns the value of the multiple-link-types field in the baseline
        /// SectionsConfigurations of the collection with the given Id. It returns an empty string
        /// when either argument is empty, when the collection, baseline settings or field is
        /// missing, or when the field's value is null. Nothing is modified.
        /// </summary>
        public static string BackWordCompatiblityForCompareLinksCponfiguration(RootSettings rootSettings, string collectionName, string collectionId)
        {
            DebugLogger.LogStart("SettingsHelper", "BackWordCompatiblityForCompareLinksCponfiguration");
            string compareRelationLinkStr = string.Empty;
            if (!string.IsNullOrEmpty(collectionName) && !string.IsNullOrEmpty(collectionId))
            {
                BaselineSettings baselineSettings = null;
                if (rootSettings != null && rootSettings.CollectionSettings != null)
                {
                    // Ids are matched with a culture-sensitive comparison that is also
                    // case-sensitive. Find returns only the first matching collection.
                    var collectionSetting = rootSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                    if (collectionSetting?.UserSettings?.BaselineSettings != null)
                    {
                        baselineSettings = collectionSetting.UserSettings.BaselineSettings as BaselineSettings;
                        if (baselineSettings != null && baselineSettings.SectionsConfigurations != null)
                        {
                            if (baselineSettings.SectionsConfigurations.ConfigField != null && baselineSettings.SectionsConfigurations.ConfigField.Count > 0)
                            {
                                // Only the first field named CONST_MULTIPLE_LINK_TYPES is read,
                                // and any later duplicate is ignored.
                                var cField = baselineSettings.SectionsConfigurations.ConfigField.Find(rel => rel.Name == CONST_MULTIPLE_LINK_TYPES);
                                if ( cField != null)
                                {
                                    if (cField.Value != null)
                                    {
                                        compareRelationLinkStr = cField.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SettingsHelper", "BackWordCompatiblityForCompareLinksCponfiguration");
            return compareRelationLinkStr;
        }

        /// <summary>
        /// Reads the link-to-source relation from the baseline LinkTypeForCopyBaseline section of
        /// the collection with the given Id. Unlike its sibling above, it clears the field's Value
        /// after reading it. An empty Id, or a missing collection, setting or field, gives an empty
        /// string.
        /// </summary>
        public static string BackWordCompatiblityForLinkToSourceRelation(RootSettings rootSettings, string collectionId)
        {
            DebugLogger.LogStart("SettingsHelper", "BackWordCompatiblityForLinkToSourceRelation");
            string linkToSourceRelationStr = string.Empty;
            if (!string.IsNullOrEmpty(collectionId))
            {
                BaselineSettings baselineSettings = null;
                if (rootSettings != null && rootSettings.CollectionSettings != null)
                {
                    var collectionSetting = rootSettings.CollectionSettings.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
                    if (collectionSetting?.UserSettings?.BaselineSettings != null)
                    {
                        baselineSettings = collectionSetting.UserSettings.BaselineSettings as BaselineSettings;
                        if (baselineSettings?.LinkTypeForCopyBaseline?.ConfigField != null)
                        {
                            if (baselineSettings.LinkTypeForCopyBaseline.ConfigField.Count > 0)
                            {
                                var cField = baselineSettings.LinkTypeForCopyBaseline.ConfigField.Find(rel => rel.Name == CONST_LINK_TO_SOURCE_RELATION);
                                if (cField !=null && cField.Value != null)
                                {
                                    linkToSourceRelationStr = cField.Value;
                                    // Clearing the value changes rootSettings in place, so the
                                    // change is only kept if the caller serializes this same tree
                                    // afterwards. A second call for the same collection returns an
                                    // empty string.
                                    cField.Value = "";
                                }
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SettingsHelper", "BackWordCompatiblityForLinkToSourceRelation");
            return linkToSourceRelationStr;
        }

        /// <summary>
        /// Update User Settings File & Redis
        /// </summary>
        /// <param name="userSettingsFileTargetPath">User Settings File Path</param>
        /// <param name="serializeObject">Updated content in serialize object</param>
        /// <param name="path">Updated Path (Temporary path)</param>
        private static void UpdateContentInCollectionFileAndRedis(String userSettingsFileTargetPath, String serializeObject, String path)
        {
            DebugLogger.LogStart("CommonUtility", "UpdateContentInCollectionFileAndRedis");
            try
            {
                // A missing file throws here and is logged. An existing but empty file is left
                // unchanged, and UpdateCollectionSettingsIntoRedis is not called.
                String oldFileContent = File.ReadAllText(userSettingsFileTargetPath);
                DebugLogger.LogInfo("FilePath = " + userSettingsFileTargetPath);

                if (!string.IsNullOrEmpty(oldFileContent))
                {
                    // Replacing the entire old text with the new text yields serializeObject
                    // itself, so the next check tests whether the new content is non-empty. An
                    // empty serializeObject writes nothing.
                    String updatedFileContent = oldFileContent.Replace(oldFileContent, serializeObject);
                    if (!string.IsNullOrEmpty(updatedFileContent))
                    {
                        // The file is written before UpdateCollectionSettingsIntoRedis receives
                        // the path, so that call comes after the new content is on disk. If
                        // writing throws, that call is skipped.
                        File.WriteAllText(userSettingsFileTargetPath, updatedFileContent);
                        UpdateCollectionSettingsIntoRedis(CommonUtility.CONST_USER_SETTINGS, userSettingsFileTargetPath);
                        DebugLogger.LogInfo("Collection settings file Successfully updated");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonUtility", "UpdateContentInCollectionFileAndRedis");
        }
        /// <summary>
        /// Get User collection settings file updated content
        /// </summary>
        /// <param name="userSettingsFileTargetPath">User settings file path</param>
        /// <returns>Updated content</returns>
        private static string GetUserCollectionSettingsFileUpdatedContent(string userSettingsFileTargetPath)
        {
            DebugLogger.LogStart("CommonUtility", "GetUserCollectionSettingsFileUpdatedContent");
            // An empty string is the result for an unreadable file, for JSON that deserializes to
            // null, and for any exception during migration.
            String serializeObject = string.Empty;
            try
            {
                // The using block disposes the reader whether deserialization succeeds or throws.
                using ( var rdr = new StreamReader(userSettingsFileTargetPath))
                { 
                var rootSettings = JsonConvert.DeserializeObject<RootSettings>(rdr.ReadToEnd(), new JsonConverter[] { new ModuleConverter() });
                if (rootSettings != null)
                {
                    // A null CollectionSettings list throws here; the catch logs it and the empty
                    // string is returned.
                    foreach (var item in rootSettings.CollectionSettings)
                    {
                        if (item != null)
                        {
                            //BaselineSettings
                            if (item.UserSettings != null)
                            {
                                // Each as cast yields null for a missing or differently typed
                                // section, and each use below either checks for null or passes the
                                // value to a helper that does.
                                var baselineSettings = item.UserSettings.BaselineSettings as BaselineSettings;
                                var generalSettings = item.UserSettings.GeneralSettings as GeneralSettings;
                                var reviewManagement = item.UserSettings.ReviewManagementSettings as ReviewManagementSettings;
                                var versionManagement = item.UserSettings.VersionPackageSettings;

                                // Settings saved without AutoSaveSettings get a section with file
                                // auto-save set to true.
                                if (generalSettings != null && generalSettings.AutoSaveSettings == null)
                                    generalSettings.AutoSaveSettings = new Feature()
                                    {
                                        ConfigField = new List<ConfigField>()
                                        {
                                            new ConfigField() {Name = CONST_FILE_AUTO_SAVE , Value = "true"}
                                        },
                                        RelationLinkType = new List<RelationLinkType>()
                                    };

                                // A missing WorkItemConfigurations section is created here with
                                // only the show-compare-popup field, set to true.
                                if (generalSettings != null && generalSettings.WorkItemConfigurations == null)
                                    generalSettings.WorkItemConfigurations = new Feature()
                                    {
                                        ConfigField = new List<ConfigField>()
                                        {
                                            new ConfigField() {Name = CONST_SHOW_COMPARE_POPUP , Value = "true"}
                                        },
                                        RelationLinkType = new List<RelationLinkType>()
                                    };

                                // The move runs when the baseline still has either old field list,
                                // and also when there are no baseline settings at all. After a run
                                // both baseline lists are null, so an already migrated collection
                                // is not moved again. Without baseline settings the helpers do
                                // nothing and only the review fields are cleared.
                                if (baselineSettings == null || baselineSettings.WorkitemDisplayFields != null || baselineSettings.WiFieldsForCompareBaseline != null)
                                {
                                    // Copying must come before the nulling below, because the
                                    // helper appends the baseline's own ConfigField objects and
                                    // needs those lists while it reads them. Afterwards those
                                    // objects are reachable only from general settings.
                                    CopyWorkitemPropertiesFromBaselineSettingsToGeneralSettings(baselineSettings, generalSettings);
                                    // Every baseline section name is added to general settings
                                    // with Value true. The baseline SectionsConfigurations itself
                                    // is not cleared.
                                    SetSettingsConfigurationToGeneralSettings(baselineSettings, generalSettings);
                                    if (baselineSettings != null)
                                    {
                                        baselineSettings.WiFieldsForCompareBaseline = null;
                                        baselineSettings.WorkitemDisplayFields = null;
                                    }
                                    // Review management loses its own display fields and sections
                                    // too, leaving general settings as the only holder of these
                                    // settings.
                                    if (reviewManagement != null)
                                    {
                                        reviewManagement.WorkitemDisplayFields = null;
                                        reviewManagement.SectionsConfigurations = null;
                                    }
                                }
                            }
                        }
                    }
                    serializeObject = JsonConvert.SerializeObject(rootSettings);
                }
            }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonUtility", "GetUserCollectionSettingsFileUpdatedContent");
            return serializeObject;
        }
        /// <summary>
        /// Copy workitem properties to baseline settings
        /// </summary>
        /// <param name="oldGeneralSettings">Old General Settings</param>
        /// <param name="newBaselineSettings">Baseline Settings</param>
        private static void CopyWorkitemPropertiesToBaselineSettings(GeneralSettings oldGeneralSettings, BaselineSettings newBaselineSettings)
        {
            try
            {
                // Converts the old single-field form, a comma-separated string inside
                // WorkItemProperties, into one ConfigField per entry on the baseline settings.
                // Nothing happens unless both objects and WorkItemProperties exist.
                if (oldGeneralSettings != null && newBaselineSettings != null && oldGeneralSettings.WorkItemProperties != null)
                {
                    List<ConfigField> configFields = oldGeneralSettings.WorkItemProperties.ConfigField;
                    ConfigField displayFields = null;
                    ConfigField compareDisplayFields = null;
                    if (configFields != null)
                    {
                        // Names are matched case-insensitively by lowering both sides, and Find
                        // returns the first match, so only the first of any duplicate names is
                        // used.
                        displayFields = configFields.Find(field => string.Compare(field.Name.ToLower(), CONST_WORKITEM_DISPLAY_PROPERTIES.ToLower(), StringComparison.CurrentCulture) == 0);
                        compareDisplayFields = configFields.Find(field => string.Compare(field.Name.ToLower(), CONST_WORKITEM_DISPLAY_PROPERTIES_FOR_COMPARE.ToLower(), StringComparison.CurrentCulture) == 0);
                    }

                    // Both target features are created even when the matching source field is
                    // missing, so after a run that gets this far they are not null.
                    if (newBaselineSettings.WorkitemDisplayFields == null)
                        newBaselineSettings.WorkitemDisplayFields = new Feature() { ConfigField = new List<ConfigField>(), RelationLinkType = new List<RelationLinkType>() };

                    if (displayFields != null && !string.IsNullOrEmpty(displayFields.Value))
                    {
                        // Example: Value "Title,State" adds two fields with empty Name and Values
                        // Title and State. Pieces are neither trimmed nor filtered, so "Title,
                        // State" gives " State" and "A,,B" adds an empty value.
                        foreach (string displayField in displayFields.Value.Split(','))
                        {
                            // Name is left empty, and the field reference name is carried only in
                            // Value.
                            ConfigField displayConfigField = new ConfigField() { Name = "", Value = displayField };
                            newBaselineSettings.WorkitemDisplayFields.ConfigField.Add(displayConfigField);
                        }
                    }

                    if (newBaselineSettings.WiFieldsForCompareBaseline == null)
                        newBaselineSettings.WiFieldsForCompareBaseline = new Feature() { ConfigField = new List<ConfigField>(), RelationLinkType = new List<RelationLinkType>() };

                    if (compareDisplayFields != null && !string.IsNullOrEmpty(compareDisplayFields.Value))
                    {
                        foreach (string displayField in compareDisplayFields.Value.Split(','))
                        {
                            ConfigField displayConfigField = new ConfigField() { Name = "", Value = displayField };
                            newBaselineSettings.WiFieldsForCompareBaseline.ConfigField.Add(displayConfigField);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the baseline settings may be left partly
                // filled.
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Copy workitem properties to general settings
        /// </summary>
        /// <param name="oldGeneralSettings">Old General Settings</param>
        /// <param name="newGeneralSettings">New General Settings</param>
        private static void CopyWorkitemPropertiesToGeneralSettings(GeneralSettings oldGeneralSettings, GeneralSettings newGeneralSettings)
        {
            try
            {
                // Performs the same split-by-comma conversion as the baseline variant above, but
                // fills WorkitemDisplayFields and WiFieldsForCompare on the general settings.
                if (oldGeneralSettings != null && newGeneralSettings != null && oldGeneralSettings.WorkItemProperties != null)
                {
                    List<ConfigField> configFields = oldGeneralSettings.WorkItemProperties.ConfigField;
                    ConfigField displayFields = null;
                    ConfigField compareDisplayFields = null;
                    if (configFields != null)
                    {
                        displayFields = configFields.Find(field => string.Compare(field.Name.ToLower(), CONST_WORKITEM_DISPLAY_PROPERTIES.ToLower(), StringComparison.CurrentCulture) == 0);
                        compareDisplayFields = configFields.Find(field => string.Compare(field.Name.ToLower(), CONST_WORKITEM_DISPLAY_PROPERTIES_FOR_COMPARE.ToLower(), StringComparison.CurrentCulture) == 0);
                    }

                    if (newGeneralSettings.WorkitemDisplayFields == null)
                        newGeneralSettings.WorkitemDisplayFields = new Feature() { ConfigField = new List<ConfigField>(), RelationLinkType = new List<RelationLinkType>() };

                    // Entries are appended to whatever the target list already holds, so calling
                    // this twice with the same source duplicates every entry.
                    if (displayFields != null && !string.IsNullOrEmpty(displayFields.Value))
                    {
                        foreach (string displayField in displayFields.Value.Split(','))
                        {
                            ConfigField displayConfigField = new ConfigField() { Name = "", Value = displayField };
                            newGeneralSettings.WorkitemDisplayFields.ConfigField.Add(displayConfigField);
                        }
                    }

                    if (newGeneralSettings.WiFieldsForCompare == null)
                        newGeneralSettings.WiFieldsForCompare = new Feature() { ConfigField = new List<ConfigField>(), RelationLinkType = new List<RelationLinkType>() };

                    if (compareDisplayFields != null && !string.IsNullOrEmpty(compareDisplayFields.Value))
                    {
                        foreach (string displayField in compareDisplayFields.Value.Split(','))
                        {
                            ConfigField displayConfigField = new ConfigField() { Name = "", Value = displayField };
                            newGeneralSettings.WiFieldsForCompare.ConfigField.Add(displayConfigField);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Copy workitem properties from baseline settings to general settings
        /// </summary>
        /// <param name="baselineSettings">Baseline settings</param>
        /// <param name="generalSettings">General settings</param>
        private static void CopyWorkitemPropertiesFromBaselineSettingsToGeneralSettings(BaselineSettings baselineSettings, GeneralSettings generalSettings)
        {
            try
            {
                // Display and compare fields are each moved when present on the baseline.
                if (baselineSettings != null && generalSettings != null)
                {
                    // The null-conditional reads leave a list null when its baseline feature is
                    // missing, and that list is then skipped.
                    List<ConfigField> displayFields = baselineSettings.WorkitemDisplayFields?.ConfigField;
                    List<ConfigField> compareDisplayFields = baselineSettings.WiFieldsForCompareBaseline?.ConfigField;
                    if (displayFields != null && displayFields.Count > 0)
                    {
                        // A Feature created here has a null RelationLinkType, not the empty list
                        // the other helpers use.
                        if (generalSettings.WorkitemDisplayFields == null)
                            generalSettings.WorkitemDisplayFields = new Feature() { ConfigField = new List<ConfigField>(), RelationLinkType = null };

                        foreach (ConfigField displayField in displayFields)
                        {
                            // The same objects are added, not copies, so both lists share them
                            // until the caller nulls the baseline features. Entries already in
                            // general settings are kept, so a name can end up listed twice.
                            generalSettings.WorkitemDisplayFields.ConfigField.Add(displayField);
                        }
                    }
                    if (compareDisplayFields != null && compareDisplayFields.Count > 0)
                    {
                        if (generalSettings.WiFieldsForCompare == null)
                            generalSettings.WiFieldsForCompare = new Feature() { ConfigField = new List<ConfigField>(), RelationLinkType = null };

                        foreach (ConfigField displayField in compareDisplayFields)
                        {
                            generalSettings.WiFieldsForCompare.ConfigField.Add(displayField);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Set settings configuration to general settings
        /// </summary>
        /// <param name="baselineSettings">Baseline settings</param>
        /// <param name="generalSettings">General settings</param>
        private static void SetSettingsConfigurationToGeneralSettings(BaselineSettings baselineSettings, GeneralSettings generalSettings)
        {
            try
            {
                // Turns every baseline section into a general-settings section flag, creating the
                // target feature when needed.
                if (baselineSettings != null && generalSettings != null && baselineSettings.SectionsConfigurations != null)
                {
                    List<ConfigField> settings = baselineSettings.SectionsConfigurations.ConfigField;

                    if (generalSettings.SectionsConfigurations == null)
                        generalSettings.SectionsConfigurations = new Feature() { ConfigField = new List<ConfigField>(), RelationLinkType = new List<RelationLinkType>() };

                    foreach (ConfigField configField in settings)
                    {
                        // Value is true whatever the baseline value was. Example: a baseline field
                        // (Summary, false) becomes (Summary, true). Entries are appended, so names
                        // already present in general settings can appear twice.
                        ConfigField settingField = new ConfigField() { Name = configField.Name, Value = "true" };
                        generalSettings.SectionsConfigurations.ConfigField.Add(settingField);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }
        /// <summary>
        /// Copy Baseline settings from user setting file
        /// </summary>
        /// <param name="oldBaselineSettings">Old Baseline Settings</param>
        /// <param name="newBaselineSettings">New Baseline Settings</param>
        private static void CopyBaselineSettingsFromUserSettingFile(BaselineSettings oldBaselineSettings, BaselineSettings newBaselineSettings)
        {
            try
            {
                // Only CopyBaseline is carried over, and every other property of the new baseline
                // settings keeps its value. Either argument being null makes this a no-op.
                if (oldBaselineSettings != null && newBaselineSettings != null)
                {
                    newBaselineSettings.CopyBaseline = oldBaselineSettings.CopyBaseline;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }
        #endregion
    }
}
