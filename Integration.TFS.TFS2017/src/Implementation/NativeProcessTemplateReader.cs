/*
 * Reads XML from a team project's process template on a TFS server. A constructor finds the
 * template through the project's properties and unpacks its zip into a new temp folder. The query
 * methods then run XPath against either an extracted file or a work item type's DisplayForm.
 * Parsed documents are kept in an in-memory map keyed by lowercase name, and also stored as XML
 * strings in one Redis JSON map per project, which the three-argument constructor preloads.
 * Failures are logged, not thrown, and a null extraction path marks a failed server lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System.IO;
using System.IO.Compression;
using torneTo.Web.Common;
using Newtonsoft.Json;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class NativeProcessTemplateReader
    {
        #region Fields

        /// <summary>
        /// Work item type definitions searched by name; assigned only by the three-argument
        /// constructor.
        /// </summary>
        private WorkItemTypeCollection mWorkItemTypes;
        /// <summary>
        /// Parsed XML keyed by lowercase file name (from EvaluateXPath) or lowercase work item type
        /// name (from EvaluateXPathInWorkItemType); both kinds share this map and the one cached
        /// JSON map.
        /// </summary>
        private Dictionary<string, XmlDocument> mTemplates = new Dictionary<string, XmlDocument>();
        /// <summary>
        /// Per-instance temp folder named after the current tick count. It is set to null when the
        /// server lookup fails, which makes EvaluateXPath return null and IsProcessTemplateLoaded
        /// false.
        /// </summary>
        private string mProcessTemplateExtractionPath = Path.Combine(Path.GetTempPath(), DateTime.Now.Ticks.ToString());
        /// <summary>
        /// Redis key of the JSON map from name to XML text; set only by the three-argument
        /// constructor.
        /// </summary>
        private string mProcessTemplateKey = string.Empty;
        private const string CONST_PROCESS_TEMPLATE = "Process Template";
        private const string CONST_PROCESS_TEMPLATE_TYPE = "ProcessTemplateType";
        #endregion

        #region Ctors

        /// <summary>
        /// Finds the template by the display name held in the 'Process Template' property and
        /// extracts it. It neither reads the cache nor assigns the cache key or the work item
        /// types.
        /// </summary>
        public NativeProcessTemplateReader(TfsTeamProjectCollection server, string projectUri)
        {
            try
            {
                  //Find the collection, team project, of interest
                IProcessTemplates processTemplate =
                     server.GetService(
                        typeof(IProcessTemplates)
                     ) as IProcessTemplates;
                  //Find the team project properties, of interest
                ICommonStructureService css
                     = server.GetService<ICommonStructureService>();
                string name = string.Empty, uri = string.Empty;
                int status = 0;
                ProjectProperty[] properties = null;
                css.GetProjectProperties(projectUri, out name, out uri, out status, out properties);
                // SingleOrDefault throws if the property occurs more than once; the catch then
                // treats that as a failed lookup.
                var templateNameProjectProperty = properties.Where(c => c.Name == CONST_PROCESS_TEMPLATE).SingleOrDefault();
                if (templateNameProjectProperty == null)
                {
                    Helper.Log(LogLevel.Debug, @"TFS project template associated with project has been upgraded or deleted.");
                    return;
                }

                // Exact, case-sensitive match of header name against the property value.
                TemplateHeader templateHeader = processTemplate.TemplateHeaders().Where(c => c.Name == templateNameProjectProperty.Value).SingleOrDefault();
                if (templateHeader == null)
                {
                    mProcessTemplateExtractionPath = null;
                    Helper.Log(LogLevel.Debug, string.Format(@"TFS project template named: '{0}' associated with project has been upgraded or deleted.", templateNameProjectProperty.Value));
                    return;
                }
                // The template arrives as a zip archive path; unpacking it under the extraction
                // folder lets EvaluateXPath resolve relative file paths against that folder.
                var templateZip = processTemplate.GetTemplateData(templateHeader.TemplateId);

                ZipFile.ExtractToDirectory(templateZip, mProcessTemplateExtractionPath);
            }
            catch (Exception y)
            {
                // Any failure, including duplicate matches or extraction errors, nulls the path so
                // later queries return null.
                mProcessTemplateExtractionPath = null;
                Helper.Log(LogLevel.Debug, y);
            }
        }

        /// <summary>
        /// Preloads cached documents for the project, then repeats the server lookup and
        /// extraction. The lookup prefers the 'ProcessTemplateType' property matched against
        /// template type ids, and falls back to the 'Process Template' display name.
        /// </summary>
        public NativeProcessTemplateReader(TfsTeamProjectCollection server, string projectUri, WorkItemTypeCollection workItemTypeDefinitions)
        {
            mTemplates = new Dictionary<string, XmlDocument>();
            mProcessTemplateExtractionPath = Path.Combine(Path.GetTempPath(), DateTime.Now.Ticks.ToString());
            mProcessTemplateKey = string.Empty;
            DebugLogger.LogDebug("NativeProcessTemplateReader.NativeProcessTemplateReader() :: START");
            // For a project URI U the key is U followed by '||ProcessTemplate', so every instance
            // for the same project reads and writes one cache entry.
            var nativeProcessTemplateKey = projectUri + "||ProcessTemplate";
            DebugLogger.LogDebug("NativeProcessTemplateKey : " + nativeProcessTemplateKey);

            mProcessTemplateKey = nativeProcessTemplateKey;
            mWorkItemTypes = workItemTypeDefinitions;

            // A cached key loads the cached entries first. The template is still extracted from
            // the server below, so EvaluateXPath can read files not yet held in the cache.
            if (RedisHelper.KeyExist(nativeProcessTemplateKey))
            {
                try
                {
                    DebugLogger.LogDebug("Read Process Template from Redis :: Start");
                    // The cached value is a JSON object mapping lowercase names to XML text; each
                    // entry is reparsed into an XmlDocument below.
                    var cachedTemplates = JsonConvert.DeserializeObject<Dictionary<string, string>>(RedisHelper.LoadFromCache(nativeProcessTemplateKey));
                    Dictionary<string, XmlDocument> processTemplateResult = new Dictionary<string, XmlDocument>();
                    foreach (var i in cachedTemplates)
                    {
                        var templateXmlStr = i.Value;
                        XmlDocument processTemplateXml = new XmlDocument();
                        processTemplateXml.LoadXml(templateXmlStr);
                        processTemplateResult.Add(i.Key, processTemplateXml);
                    }
                    // Swapped in only after every entry parses; one bad entry sends control to the
                    // catch and leaves the map empty, so documents are reloaded from disk or the
                    // type definitions.
                    mTemplates = processTemplateResult;
                    DebugLogger.LogDebug("Read Process Template from Redis :: End");
                }
                catch (Exception e)
                {
                    DebugLogger.LogDebug((e.InnerException ?? e));
                }
            }
            // The path was just assigned from Path.Combine, so this block runs on every
            // construction.
            if (mProcessTemplateExtractionPath != null)
            {
                try
                {
                //Find the collection, team project, of interest
                IProcessTemplates processTemplate =
                     server.GetService(
                        typeof(IProcessTemplates)
                     ) as IProcessTemplates;
                //Find the team project properties, of interest
                ICommonStructureService css
                     = server.GetService<ICommonStructureService>();
                string teamProjectName = string.Empty;
                string projectUri1 = string.Empty;
                int projectState = 0;
                var isProcessTemplateNameCheck = false;
                TemplateHeader templateHeader = null;
                ProjectProperty[] properties = null;
                css.GetProjectProperties(projectUri, out teamProjectName, out projectUri1, out projectState, out properties);
                // First choice is the property holding the template's type id.
                var templateNameProjectProperty = properties.Where(c => c.Name == CONST_PROCESS_TEMPLATE_TYPE).SingleOrDefault();

                if (templateNameProjectProperty == null)
                {
                    // Fallback to the display-name property; the flag switches the header match
                    // below from type id to name.
                    templateNameProjectProperty = properties.Where(c => string.Compare(c.Name, CONST_PROCESS_TEMPLATE, StringComparison.CurrentCulture) == 0).SingleOrDefault();
                    isProcessTemplateNameCheck = true;
                }

                if (templateNameProjectProperty == null)
                {
                    Helper.Log(LogLevel.Debug, @"TFS project template associated with project has been upgraded or deleted.");
                }
                else
                {
                if (isProcessTemplateNameCheck)
                {
                    // string.Compare with CurrentCulture is case-sensitive, so names differing
                    // only in case do not match.
                    templateHeader = processTemplate.TemplateHeaders().Where(c => string.Compare(c.Name, templateNameProjectProperty.Value, StringComparison.CurrentCulture) == 0).SingleOrDefault();
                    if (templateHeader != null)
                    {
                        var message = string.Format("TFS project associated with processTemplate: '{0}' ", templateHeader.Name);
                        Helper.Log(LogLevel.Info, message);
                    }
                }
                else
                {
                    // Each header's version is fetched to compare its TypeId, as a string, with
                    // the property value.
                    templateHeader = processTemplate.TemplateHeaders().Where(c => c.GetVersion().TypeId.ToString() == templateNameProjectProperty.Value).SingleOrDefault();
                    if (templateHeader != null)
                    {
                        var message = string.Format("TFS project associated with processTemplate: '{0}' ", templateHeader.Name);
                        Helper.Log(LogLevel.Info, message);
                    }
                }

                if (templateHeader == null)
                {
                    // Nulling the path here, unlike the missing-property branch, makes the
                    // instance report that no template is loaded.
                    mProcessTemplateExtractionPath = null;
                    Helper.Log(LogLevel.Debug, string.Format(@"TFS project template named: '{0}' associated with project has been upgraded or deleted.", templateNameProjectProperty.Value));
                }
                else
                {
                var templateZip = processTemplate.GetTemplateData(templateHeader.TemplateId);

                ZipFile.ExtractToDirectory(templateZip, mProcessTemplateExtractionPath);

                // Seeds the cache with an empty map when it is absent, so later readers take the
                // cache branch and the key exists for EvaluateXPath to extend. Files are added to
                // the cache only as they are first queried.
                if (!RedisHelper.KeyExist(nativeProcessTemplateKey))
                    RedisHelper.SaveInCache(nativeProcessTemplateKey, JsonConvert.SerializeObject(new Dictionary<string, string>()));
                }
                }
                }
                catch (Exception y)
                {
                    mProcessTemplateExtractionPath = null;
                    Helper.Log(LogLevel.Debug, y);
                }
            }
            DebugLogger.LogDebug("NativeProcessTemplateReader.NativeProcessTemplateReader() :: END");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs an XPath over an extracted template file, given its path relative to the extraction
        /// folder. Returns the matches, or null when the lookup failed, the file is missing or any
        /// step throws.
        /// </summary>
        public XmlNodeList EvaluateXPath(string filePath, string xPath)
        {
            if (mProcessTemplateExtractionPath == null)
                return null;

            var filePathString = Path.Combine(mProcessTemplateExtractionPath, filePath);

            // Only the file name keys the caches: 'WorkItem
            // Tracking/Process/ProcessConfiguration.xml' is stored as 'processconfiguration.xml',
            // so same-named files in different folders share one entry.
            var fileName = Path.GetFileName(filePathString);

            XmlDocument temp = null;
            XmlNodeList nodes = null;
            try
            {
                // Memory is checked first, including entries preloaded from Redis, which are
                // served without touching the extracted folder.
                if (mTemplates.ContainsKey(fileName.ToLower()))
                {
                    temp = mTemplates[fileName.ToLower()];
                }
                else
                {
                    // The cached map is read before the disk check so a newly loaded file can be
                    // appended to it and the whole map written back.
                    Dictionary<string, string> cachedProcessTemplate = JsonConvert.DeserializeObject<Dictionary<string, string>>(RedisHelper.LoadFromCache(mProcessTemplateKey));

                    if (File.Exists(filePathString))
                    {
                        temp = new XmlDocument();
                        temp.Load(filePathString);
                        mTemplates.Add(fileName.ToLower(), temp);

                        cachedProcessTemplate.Add(fileName.ToLower(), temp.OuterXml);
                        // Rewrites the entire map with a 24-hour expiry, so each newly read file
                        // renews the key's lifetime.
                        RedisHelper.SaveInCache(mProcessTemplateKey, JsonConvert.SerializeObject(cachedProcessTemplate), new TimeSpan(24, 0, 0));
                    }
                    else
                    {
                        Helper.Log(LogLevel.Debug, "Process Template file: " + filePathString + " doest not exist.");
                    }
                    
                }
                // temp stays null for a missing file, giving a null result.
                if (temp != null)
                {
                    nodes = temp.SelectNodes(xPath);
                }
            }
            catch (Exception pe)
            {
                Helper.Log(LogLevel.Debug, pe);
            }
            return nodes;
        }

        /// <summary>
        /// Runs an XPath over a work item type's form XML, taken from memory or else from the
        /// type's DisplayForm, and adds a newly loaded form to memory and the cached map. The
        /// result starts as Failed with null data and becomes Success with the selected nodes only
        /// if the XPath runs.
        /// </summary>
        public OperationResult
        EvaluateXPathInWorkItemType(string workItemTypeName, string xPath)
        {
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed, null);
            XmlDocument workitemXmlDoc = null;
           
                try
                {
                    // The lookup is lowercased, so 'Bug' and 'bug' share an entry, while the type
                    // search below matches the name exactly.
                    if (mTemplates.ContainsKey(workItemTypeName.ToLower()))
                    {
                        workitemXmlDoc = mTemplates[workItemTypeName.ToLower()];
                        opResult = new OperationResult(OperationStatusTypes.Success, workitemXmlDoc.SelectNodes(xPath));
                    }
                    else
                    {
                        workitemXmlDoc = LoadWorkItemDefinitionsFromProject(workItemTypeName);
                        if (workitemXmlDoc != null)
                        {
                            Dictionary<string, string> processTemplateResult = new Dictionary<string, string>();

                            // Starts from an empty map when the key is absent, so this call can
                            // create the cache entry itself.
                            if (RedisHelper.KeyExist(mProcessTemplateKey))
                            {
                                processTemplateResult = JsonConvert.DeserializeObject<Dictionary<string, string>>(RedisHelper.LoadFromCache(mProcessTemplateKey));
                            }
                            
                            // Another instance may already have cached this type while it is
                            // missing from memory here; assigning instead of adding avoids a
                            // duplicate-key exception.
                            if (processTemplateResult.ContainsKey(workItemTypeName.ToLower()))
                            {
                                DebugLogger.LogDebug("NativeProcessTemplateReader processTemplateStr key is already exist");
                                processTemplateResult[workItemTypeName.ToLower()] = workitemXmlDoc.OuterXml;
                            }
                            else
                            {
                                processTemplateResult.Add(workItemTypeName.ToLower(), workitemXmlDoc.OuterXml);
                            }

                            mTemplates.Add(workItemTypeName.ToLower(), workitemXmlDoc);
                            
                            // The full map is written back with a 24-hour expiry, renewing the
                            // entry for all documents it holds.
                            RedisHelper.SaveInCache(mProcessTemplateKey, JsonConvert.SerializeObject(processTemplateResult), new TimeSpan(24, 0, 0));

                            opResult = new OperationResult(OperationStatusTypes.Success, workitemXmlDoc.SelectNodes(xPath));

                        }
                    }
                }
                catch (Exception pe)
                {
                    Helper.Log(LogLevel.Debug, pe);
                }
           

            return opResult;
        }

        /// <summary>
        /// Scans the collection for the first type whose name matches exactly and parses its
        /// DisplayForm XML. A match that fails to parse is logged and the scan continues; null
        /// means no match parsed.
        /// </summary>
        private XmlDocument LoadWorkItemDefinitionsFromProject(string workItemType)
        {
            foreach (WorkItemType wit in mWorkItemTypes.OfType<WorkItemType>())
            {
                try
                {
                    if (wit != null)
                    {
                        if (wit.Name == workItemType)
                        {
                            string sText = wit.DisplayForm;
                            // load it into our new XML doc
                            XmlDocument xdoc = new XmlDocument();
                            xdoc.LoadXml(sText);
                            return xdoc;
                        }
                    }
                }
                catch (Exception pe)
                {
                    Helper.Log(LogLevel.Debug, pe);
                }
            }
            return null;
        }

        /// <summary>
        /// True whenever the server lookup did not fail. This includes the missing-property exits,
        /// where the path is kept but no files were extracted.
        /// </summary>
        public bool IsProcessTemplateLoaded
        {
            get
            {
                return mProcessTemplateExtractionPath != null;
            }
        }

        #endregion
    }
}
