using torneTo.Web.Common.Entities.ExportExcel;
using log4net;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Syncfusion.XlsIO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace torneTo.Web.Common
{
    public static partial class CommonUtility
    {

        /// <summary>
        /// Logs the system information.
        /// This method is used to log pc info
        /// </summary>
        public static void LogSystemInfo()
        {
            try
            {
                OperatingSystem osInfo = Environment.OSVersion;
                DebugLogger.LogInfo("Operating System: " + osInfo.VersionString);
                DebugLogger.LogInfo(Environment.Is64BitOperatingSystem ? "64 bit operating system." : "32 bit operating system");
                DebugLogger.LogInfo("OS Language is: " + System.Globalization.CultureInfo.InstalledUICulture.Name);
                // Environment.Version reports the common language runtime version, not the
                // installed framework release.
                DebugLogger.LogInfo(".Net Framwork Version: " + Environment.Version?.ToString());
            }
            catch (Exception ex)
            {
                // Logging failures are recorded and never thrown to the caller.
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Method to return properties of type.
        /// </summary>
        /// <param name="modelType">Type of the model.</param>
        /// <returns></returns>
        public static List<PropertyInfo> GetProperties(Type modelType)
        {
            // Only public properties are returned, both instance and static. A null type throws.
            return modelType.GetProperties().ToList<PropertyInfo>();
        }

        /// <summary>
        /// Updating System Setting file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        private static void UpdateSystemSettings(string filePath)
        {
            DebugLogger.LogDebug("Common.UpdateSystemSettings: Start");
            try
            {
                // FileShare.ReadWrite lets other readers and writers keep the settings file open
                // while it is read here.
                using (FileStream fs2 = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    using (StreamReader sr1 = new StreamReader(fs2))
                    {
                        string settingsData = sr1.ReadToEnd();
                        //Clean escape characters.
                        settingsData = JsonEscapeCharactersValidation(settingsData);

                        // Update the old user settings json file to latest version by adding a new property to it.
                        settingsData = CheckFieldsExistenceInUserSettings(settingsData);

                        TimeSpan cacheExpiryTime = TimeSpan.FromDays(7);

                        // The old entry is removed before the new one is saved. A failed save
                        // therefore leaves no cached settings, and the update flag stays
                        // unchanged.
                        RedisHelper.RemoveFromCache(CONST_SYSTEM_SETTINGS);
                        if (RedisHelper.SaveInCache(CONST_SYSTEM_SETTINGS, settingsData, cacheExpiryTime))
                        {
                            SettingsHelper.IsSystemSettingsRootObjectUpdate = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("Common.UpdateSystemSettings: End");
        }

        /// <summary>
        /// Generates the wi description with snapshot and desc.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="imageStream">Image Stream.</param>
        /// <param name="description">The description.</param>
        /// <param name="startTag">The s tag.</param>
        /// <param name="endTag">The e tag.</param>
        /// <param name="isReplaceImage">if set to <c>true</c> [is replace image].</param>
        /// <param name="isVso">if set to <c>true</c> [is vso].</param>
        /// <param name="absUri">The absolute URI.</param>
        /// <returns></returns>
        public static string GenerateWiDescriptionWithSnapshotAndDesc(string fileName, Stream imageStream, string description,
            string startTag, string endTag, bool isReplaceImage, bool isVso, Uri absUri)
        {
            DebugLogger.LogDebug("CommonUtility.GenerateWiDescriptionWithSnapshotAndDesc:: Start");
            string imgTagAdd = string.Empty;
            string descriptionData = string.Empty;

            // The image is loaded outside the try block, so a stream that is not a readable image
            // throws to the caller instead of returning an empty string.
            Image img = Image.FromStream(imageStream);
            try
            {
                if (isVso)
                {
                    if (absUri == null)
                    {
                        string bitString = string.Empty;

                        using (MemoryStream ms = new MemoryStream())
                        {
                            img.Save(ms, ImageFormat.Png);
                            bitString = Convert.ToBase64String(ms.ToArray());
                        }

                        // Inline base64 images always get a fixed size of 550x350. The linked
                        // variants below use the image's real pixel size.
                        imgTagAdd = string.Format("<img alt=\"Embedded Image\" id=\"saveAsImg\" src=\"data:image/png;base64,{0}\" width=\"550\" height=\"350\" class=\"img-responsive\" />",
                            bitString);
                    }
                    else
                    {
                        imgTagAdd = "<img id=\"saveAsImg\" src=\"" + absUri + "\" width=\""
                            + img.Width.ToString() + "\" height=\"" + img.Height.ToString() + "\" class=\"img-responsive\" />";
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // Without a file name, the current tick count keeps the temp file name
                        // unique.
                        fileName = DateTime.Now.Ticks.ToString();
                    }
                    string path = string.Format("{0}\\{1}.Png", Path.GetTempPath(), fileName);
                    // When isReplaceImage is false, nothing is written, and the tag points to
                    // whatever file already sits at that temp path.
                    if (isReplaceImage)
                    {
                        img.Save(path, ImageFormat.Png);
                    }
                    absUri = new Uri(path);
                    imgTagAdd = string.Format("<img alt=\"Embedded Image\" id=\"saveAsImg\" src=\"{0}\" width=\""
                        + img.Width.ToString() + "\" height=\"" + img.Height.ToString() + "\" class=\"img-responsive\" />", absUri);
                }

                // The output is the start tag, the description in a paragraph, the image, a line
                // break, and then the end tag. An empty string is returned if anything above
                // fails.
                descriptionData = string.Format(" {0}<p>{1}</p>{2}</br>{3}", startTag, description, imgTagAdd, endTag);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("CommonUtility.GenerateWiDescriptionWithSnapshotAndDesc:: End");
            return descriptionData;
        }

        /// <summary>
        /// Getting scenario item name without extension.
        /// This method returns item name without prefix path parts and extension
        /// It only returns scenario name and timestamp. For ex "s1_20180629121640".
        /// It returns empty string if not found any.
        /// </summary>
        /// <param name="relServerPath">The rel server path.</param>
        /// <param name="isFile">if set to <c>true</c> [is file].</param>
        /// <param name="withWorkItemId">if set to <c>true</c> [with work item identifier].</param>
        /// <returns>
        ///   <c>true</c> item name.
        /// </returns>
        public static string GetScItemNameWithoutExt(string relServerPath, bool isFile, bool withWorkItemId)
        {
            // Result
            string scItemName = string.Empty;

            if (!string.IsNullOrEmpty(relServerPath))
            {
                // Paths are split on '/' only. In the folder case "a/b/c" gives "c", and a
                // trailing '/' gives an empty string.
                if (isFile)
                {
                    // Split with a count of 2 keeps every underscore after the first one. So
                    // "a/92128_scenario1_20180629121640.sc" gives "scenario1_20180629121640". A
                    // file name with no '_' makes [1] throw IndexOutOfRangeException.
                    if (withWorkItemId) // Get file name with prefix wi identifier. For ex. "92128_scenario1_20180629121640.sc"
                    {
                        // Get last idx of forward slash
                        int lastIdx = relServerPath.LastIndexOf('/');
                        // Getting the portion starting from second word after separating by '_'
                        scItemName = Path.GetFileNameWithoutExtension(relServerPath.Substring(lastIdx + 1).Split(new char[] { '_' }, 2)[1]);
                    }
                    else
                    {
                        scItemName = Path.GetFileNameWithoutExtension(relServerPath);
                    }
                }
                else
                {
                    // Get last idx of forward slash
                    int lastIdx = relServerPath.LastIndexOf('/');
                    // Getting the portion starting from last idx of forward slash
                    scItemName = relServerPath.Substring(lastIdx + 1);
                }
            }

            return scItemName;
        }

        /// <summary>
        /// Makes a deep copy of any Serializable object using DataContractSerializer
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepClone<T>(T obj)
        {
            if (obj == null)
            {
                return default(T);
            }

            using (MemoryStream ms = new MemoryStream())
            {
                // Serializing with the runtime type keeps derived types. PreserveObjectReferences
                // keeps shared references and cycles in the copy. The type must be serializable by
                // DataContractSerializer.
                DataContractSerializer serializer = new DataContractSerializer(obj.GetType(),
                    new DataContractSerializerSettings { PreserveObjectReferences = true });
                serializer.WriteObject(ms, obj);
                // The stream is rewound so the read starts from the first byte written.
                ms.Position = 0;

                return (T)serializer.ReadObject(ms);
            }
        }

        /// <summary>
        /// Returns a WorkItemRevisionRelationCollection object from a Dictionary object.
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static WorkItemRevisionRelationCollection GetCollectionFromDictionary(Dictionary<int, int> dictionary)
        {
            WorkItemRevisionRelationCollection collObj = new WorkItemRevisionRelationCollection();

            // If dictionary is null, return empty member collection.
            if (dictionary == null)
            {
                return collObj;
            }

            // Create instance of WorkItemRevisionRelation with key values to build the collObj.
            foreach (KeyValuePair<int, int> pair in dictionary)
            {
                collObj.Add(new WorkItemRevisionRelation
                {
                    WorkItemId = pair.Key,
                    RevisionId = pair.Value
                });
            }
            return collObj;
        }

        /// <summary>
        /// Returns a Dictionary object from a WorkItemRevisionRelationCollection object.
        /// </summary>
        /// <param name="collectionObj"></param>
        /// <returns></returns>
        public static Dictionary<int, int> GetDictionaryFromCollection(WorkItemRevisionRelationCollection collectionObj)
        {
            Dictionary<int, int> dictionary = new Dictionary<int, int>();

            // If collection is null, return empty dictionary.
            if (collectionObj == null)
            {
                return dictionary;
            }

            // Add each work item and revision pair to the dictionary.
            foreach (WorkItemRevisionRelation collection in collectionObj)
            {
                // Dictionary.Add throws ArgumentException when the collection holds the same
                // WorkItemId twice.
                dictionary.Add(collection.WorkItemId, collection.RevisionId);
            }

            return dictionary;
        }

        /// <summary>
        /// Add a query parameter and value to the end of a url
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="addParameterName"></param>
        /// <param name="addParameterValue"></param>
        /// <returns></returns>
        public static string AddParameterInUri(string uri, string addParameterName, string addParameterValue)
        {
            var builder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(builder.Query);
            // The indexer replaces any existing value for this name instead of adding a second
            // one. ToString URL-encodes names and values.
            query[addParameterName] = addParameterValue;

            builder.Query = query.ToString();
            uri = builder.ToString();

            return uri;
        }

        /// <summary>
        /// Gets the parameter value from uri.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="addParameterName">Name of the add parameter.</param>
        /// <returns></returns>
        public static string GetParameterValueFromUri(string uri, string addParameterName)
        {
            try
            {
                // HtmlDecode turns "&amp;" back into "&", so parameters in an HTML-encoded link
                // are split correctly.
                var decodedUri = HttpUtility.HtmlDecode(uri);
                if (decodedUri != null)
                {
                    UriBuilder myUri = new UriBuilder(decodedUri);

                    var paramValue = HttpUtility.ParseQueryString(myUri.Query);
                    // A parameter missing from the query returns null, while any parsing failure
                    // returns an empty string.
                    return paramValue[addParameterName];
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Method to Run Task Pool.
        /// </summary>
        /// <param name="taskFactories">The task factories.</param>
        /// <param name="maxDegreeOfParallelism">The maxDegreeOfParallelism.</param>
        /// <returns></returns>
        public static async Task RunTaskPool(IEnumerable<Task> taskFactories, int maxDegreeOfParallelism)
        {
            if (taskFactories == null)
                throw new ArgumentNullException("taskFactories");
            // A limit of zero or less could never start anything, so it is rejected before any
            // task runs.
            if (maxDegreeOfParallelism <= 0)
                throw new ArgumentException("maxDegreeOfParallelism");

            // Create a queue that we can process in a throttled fashion
            Task[] queue = taskFactories.ToArray();
            // An empty sequence returns at once, so Task.WhenAny is never called with an empty
            // list.
            if (queue.Length == 0) return;

            // Start up to maxDegreeOfParallelism tasks, keeping
            // track of them in a list
            var tasksInFlight = new List<Task>(maxDegreeOfParallelism);
            int index = 0;
            // The loop continues while tasks are queued or still running. With a limit of 3 and 10
            // tasks, it starts 3, then starts one more each time one finishes.
            while (index < queue.Length || tasksInFlight.Count != 0)
            {
                // Start up to maxDegreeOfParallelism running
                while (tasksInFlight.Count < maxDegreeOfParallelism && index < queue.Length)
                {
                    // Get the next task to run
                    Task curTask = queue[index++];
                    // Only tasks still in the Created state are started here. Tasks the caller
                    // already started are just tracked, so they count against the limit without
                    // being restarted.
                    if (curTask.Status == TaskStatus.Created) // Should always be created, but just in case
                    {
                        // A failed Start is swallowed on purpose, for example when another thread
                        // has started the task in the meantime. The task is still tracked, so its
                        // own outcome is awaited below.
                        try
                        {
                            // Start the task
                            curTask.Start();
                        }
                        catch { }
                    }
                    // Keep track of it for completion processing
                    tasksInFlight.Add(curTask);
                }

                // Wait for (at least one) task to complete
                // need to remove the completed ones so the running tasks is accurate
                Task completedTask = await Task.WhenAny(tasksInFlight).ConfigureAwait(continueOnCapturedContext: false);
                // Propagate any exceptions.
                // Could throw, but still need to remove from the list.
                await completedTask.ConfigureAwait(continueOnCapturedContext: false);
                // Reached only when the awaited task succeeded. A faulted or cancelled task makes
                // the await above throw, which ends the whole method, and queue entries after it
                // are never started.
                tasksInFlight.Remove(completedTask);
            }
        }
        /// <summary>
        /// Zips the specified string.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns></returns>
        public static byte[] Zip(string str)
        {
            DebugLogger.LogDebug("CommonUtility.Zip:: Start");
            using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (MemoryStream output = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray so that its final block and
                // footer are written. MemoryStream.ToArray still works after the gzip stream has
                // closed it.
                using (GZipStream zipStream = new GZipStream(output, CompressionMode.Compress))
                    input.CopyTo(zipStream);
                DebugLogger.LogDebug("CommonUtility.Zip:: End");
                return output.ToArray();
            }
        }

        /// <summary>
        /// Unzips the specified bytes.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static string Unzip(byte[] bytes)
        {
            DebugLogger.LogDebug("CommonUtility.Unzip:: Start");
            using (MemoryStream input = new MemoryStream(bytes))
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream unzipStream = new GZipStream(input, CompressionMode.Decompress))
                    unzipStream.CopyTo(output);
                DebugLogger.LogDebug("CommonUtility.Unzip:: End");

                // The bytes must be gzip data of UTF-8 text, as produced by Zip. Other data makes
                // the decompression throw InvalidDataException.
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        /// <summary>
        /// Create zip by files.
        /// </summary>
        /// <param name="archivePath">The archive path.</param>
        /// <param name="files">The files.</param>
        /// <param name="compressLevel"> Level of compression</param>
        /// <returns></returns>
        public static bool CreateZipByFiles(string archivePath, List<FileInfo> files, CompressionLevel compressLevel)
        {
            DebugLogger.LogStart("CommonUtility", "CreateZipByFiles");
            // Create a new zip archive.
            try
            {
                if (File.Exists(archivePath))
                {
                    // ZipArchiveMode.Create opens the file with FileMode.CreateNew, which throws
                    // if the file exists. An existing archive is therefore never overwritten; a
                    // numbered name is used instead.
                    archivePath = GetUniqueFilePath(archivePath);  // Checks if file exists and gives new name to file
                }
                ZipArchive archive = ZipFile.Open(archivePath, ZipArchiveMode.Create);
                foreach (FileInfo eachFile in files)
                {
                    // The entry name is the bare file name, so every file sits at the root of the
                    // archive.
                    archive.CreateEntryFromFile(eachFile.FullName, Path.GetFileName(eachFile.Name), compressLevel);
                }
                archive.Dispose();
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                // Every failure is reported only as false, with the exception logged at debug
                // level.
                return false;
            }
            DebugLogger.LogEnd("CommonUtility", "CreateZipByFiles");

            return true;
        }

        /// <summary>
        /// Get unique filepath
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static string GetUniqueFilePath(string filepath)
        {
            List<int> num = new List<int>();   // list to add delta values in fileName

            try
            {
                string directory = Path.GetDirectoryName(filepath);
                string fileName = Path.GetFileNameWithoutExtension(filepath);
                string extension = Path.GetExtension(filepath);

                DirectoryInfo sourceFolder = new DirectoryInfo(directory);
                string _tempFileName;
                // The " (*)" wildcard matches any text inside parentheses, and names whose last
                // parenthesised part is not a number are skipped. If "report (2).zip" and "report
                // (5).zip" exist, "report.zip" becomes "report (6).zip". Gaps are not reused.
                foreach (FileSystemInfo file in sourceFolder.GetFileSystemInfos(fileName + " (*)" + extension))
                {
                    // File name without extension and file name without  parenthesis
                    string[] splitFileName = Path.GetFileNameWithoutExtension(file.Name).Split('(');

                    // If file name matches " (*)" pattern and last occurring value is a number, only then add number to list
                    if (splitFileName.Count() > 1 && int.TryParse(splitFileName.Last().Replace(')', ' '), out int temp))
                    {
                        num.Add(temp);
                    }
                }
                if (num.Count > 0)
                {
                    // The highest existing suffix is taken, plus one. Replacing ')' with a space
                    // leaves "5 ", which int.TryParse still accepts because it allows trailing
                    // white space.
                    num = num.OrderByDescending(i => i).ToList();
                    _tempFileName = fileName + " (" + (num[0] + 1) + ")";
                }
                else
                {
                    // When no numbered copy exists, numbering starts at 2, because the unnumbered
                    // file counts as the first.
                    _tempFileName = fileName + " (" + 2 + ")";
                }
                filepath = Path.Combine(directory, _tempFileName + extension);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            // On any error the input path comes back unchanged, so the caller may still receive a
            // path that already exists.
            return filepath;
        }

        /// <summary>
        /// Convert date time to specified format.
        /// </summary>
        /// <param name="dateTime">DateTime to be converted</param>
        /// <param name="useSystemFormat">Should use the system datetime format</param>
        /// <returns></returns>
        public static string ConvertDateTimeToLocal(DateTime dateTime, bool useSystemFormat = false)
        {
            DebugLogger.LogStart("CommonUtility", "ConvertDateTimeToLocal");
            string retVal = string.Empty;

            DateTime convertedDate = dateTime;

            try
            {
                DebugLogger.LogDebug("datetime span" + dateTime.ToLongTimeString());
                // Only UTC values are shifted. Local and Unspecified values are formatted as they
                // are.
                if (dateTime.Kind == DateTimeKind.Utc)
                {
                    convertedDate = dateTime.ToLocalTime();
                }

                DebugLogger.LogDebug("datetime after converting to local time" + convertedDate.ToString());

                if (useSystemFormat)
                {
                    // Invariant "G" formatting gives month/day/year with 24-hour time.
                    retVal = convertedDate.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    string aMPM = convertedDate.ToString("tt", CultureInfo.InvariantCulture);
                    string monthName = convertedDate.ToString("MMMM", CultureInfo.InvariantCulture);

                    string hourDigit = convertedDate.ToString("hh", CultureInfo.InvariantCulture);

                    // The output has the form "DayName, MonthName D, YYYY hh:mm:ss AM/PM".
                    // DayOfWeek and the invariant culture keep the names in English, and "hh"
                    // gives a two-digit 12-hour value, so one o'clock shows as "01".
                    retVal = string.Format("{0}, {1} {2}, {3} {4}:{5:D2}:{6:D2} {7}",
                                                        convertedDate.DayOfWeek,
                                                        monthName,
                                                        convertedDate.Day,
                                                        convertedDate.Year,
                                                        hourDigit,
                                                        convertedDate.Minute,
                                                        convertedDate.Second,
                                                        aMPM);
                }

                DebugLogger.LogDebug("DateFormat" + retVal);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonUtility", "ConvertDateTimeToLocal");
            return retVal;
        }

        /// <summary>
        /// Exports the folder details to excel sheet
        /// </summary>
        /// <param name="fileName">Name of file to export.</param>
        /// <param name="folderDetails">Details to export.</param>
        /// <returns></returns>
        public static byte[] ExportFolderDetailsToExcel(string fileName, Entities.ExportExcel.ExportFolderDetailsToExcel folderDetails)
        {
            DebugLogger.LogStart("CommonUtility", "ExportFolderDetailsToExcel");
            byte[] bytes = null;
            try
            {
                //Create Excel file from stream
                string resFile = Path.Combine(WorkspaceFolder, fileName);
                using (var excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2016;
                    IWorkbook workbook = application.Workbooks.Open(WorkspaceFolder + "\\torneTo4TFS\\Templates\\BrowsePageExport Templates\\Default\\FolderDetailsTemplate.xlsx");
                    IWorksheet worksheet1 = workbook.Worksheets[0];
                    // The cell addresses G17 and F20 to I20 must match the layout of
                    // FolderDetailsTemplate.xlsx. The template also needs a second worksheet
                    // whenever Files is not empty.
                    IHyperLink _hyperlink = worksheet1.HyperLinks.Add(worksheet1.Range["G17"]);
                    _hyperlink.Type = ExcelHyperLinkType.Url;
                    _hyperlink.TextToDisplay = folderDetails.ProjectTeamUrl;
                    _hyperlink.Address = folderDetails.ProjectTeamUrl;
                    worksheet1.Range["F20"].Text = folderDetails.SourceFolder;
                    worksheet1.Range["G20"].Number = folderDetails.NoOfFiles;
                    worksheet1.Range["H20"].Text = folderDetails.CreatedBy;
                    worksheet1.Range["I20"].Text = folderDetails.CreatedDate;

                    if (folderDetails.Files != null && folderDetails.Files.Count > 0)
                    {
                        IWorksheet worksheet2 = workbook.Worksheets[1];
                        // Rows are 1-based, and row 1 is left to the template's header. File k is
                        // written to row k + 2, which is why the loop reads Files[i - 2].
                        for (int i = 2; i < folderDetails.Files.Count + 2; i++)
                        {
                            ExportFileDetailsToExcel file = folderDetails.Files[i - 2];
                            worksheet2.SetRowHeight(i, 80);
                            //To merge cells for N/A file name records
                            if (file.FileName == CONST_NOT_AVAILABLE)
                            {
                                worksheet2.Range[i, 1].Text = file.FolderPath;
                                worksheet2.Range[i, 1].BorderAround(ExcelLineStyle.Thin);
                                worksheet2.Range[i, 2].Text = "";
                                worksheet2.Range[i, 2].BorderAround(ExcelLineStyle.Thin);
                                worksheet2.Range[i, 3].Text = "";
                                worksheet2.Range[i, 3].BorderAround(ExcelLineStyle.Thin);
                                worksheet2.Range[i, 4].Text = "";
                                worksheet2.Range[i, 4].BorderAround(ExcelLineStyle.Thin);
                                worksheet2.Range[i, 5].Text = "";
                                worksheet2.Range[i, 5].BorderAround(ExcelLineStyle.Thin);
                            }
                            else
                            {
                                // The first data row has no previous row to compare with. Only
                                // adjacent rows with the same FolderPath are merged, so Files must
                                // already be grouped by folder for one folder to show as a single
                                // merged cell.
                                if (i > 2)
                                {
                                    ExportFileDetailsToExcel _tempFile = folderDetails.Files[i - 3];
                                    //if same folder has more than one records then merge.
                                    if (file.FolderPath == _tempFile.FolderPath)
                                    {
                                        worksheet2.Range[i - 1, 1, i, 1].Merge();
                                        worksheet2.Range[i - 1, 1].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
                                    }
                                }
                                worksheet2.Range[i, 1].Text = file.FolderPath;
                                worksheet2.Range[i, 1].BorderAround(ExcelLineStyle.Thin);
                                worksheet2.Range[i, 2].Text = file.FileName;
                                worksheet2.Range[i, 2].BorderAround(ExcelLineStyle.Thin);
                                worksheet2.Range[i, 3].Text = file.CreatedDate;
                                worksheet2.Range[i, 3].BorderAround(ExcelLineStyle.Thin);
                                worksheet2.Range[i, 4].Text = file.ModifiedDate;
                                worksheet2.Range[i, 4].BorderAround(ExcelLineStyle.Thin);
                                IHyperLink _Filehyperlink = worksheet2.HyperLinks.Add(worksheet2.Range[i, 5]);
                                _Filehyperlink.Type = ExcelHyperLinkType.Url;
                                _Filehyperlink.TextToDisplay = file.FileUrl;
                                _Filehyperlink.Address = file.FileUrl;
                                worksheet2.Range[i, 5].BorderAround(ExcelLineStyle.Thin);
                            }
                        }
                    }

                    workbook.Version = ExcelVersion.Excel2016;
                    workbook.SaveAs(resFile);
                    workbook.Close();

                    // The workbook is saved under WorkspaceFolder, read back into memory, and the
                    // file is deleted. On any exception the method returns null instead of bytes.
                    bytes = File.ReadAllBytes(resFile);
                    File.Delete(resFile);
                    return bytes;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("CommonUtility", "ExportFolderDetailsToExcel");
            return bytes;
        }

        /// <summary>
        /// Get graph token
        /// </summary>
        public static async Task<string> GetGraphAccessTokenAsync()
        {
            string tenantId = "<tenant-id>";
            string clientId = "<client-id>";
            string clientSecret = "<client-secret>";

            var ClientAuthority = $"https://login.microsoftonline.com/{tenantId}/v2.0";

            var confidentialClientApplication = ConfidentialClientApplicationBuilder
                .Create(clientId)
                .WithClientSecret(clientSecret)
                .WithAuthority(new Uri(ClientAuthority), true)
                .Build();

            // The ".default" scope requests the permissions granted to the app registration, as
            // the client-credentials flow requires.
            string[] scopes = { "https://graph.microsoft.com/.default" };

            var result = await confidentialClientApplication.AcquireTokenForClient(scopes)
                .ExecuteAsync();

            return result.AccessToken;
        }

        /// <summary>
        /// Check given user is present in aad group
        /// </summary>
        public static async Task<bool> IsUserInAadGroupAsync(string groupId, string currentUserName, string graphToken)
        {
            // $select limits the response to id and userPrincipalName. Members are matched by
            // userPrincipalName, ignoring case.
            string graphUrl = $"https://graph.microsoft.com/v1.0/groups/{groupId}/members?$select=id,userPrincipalName";

            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", graphToken);

                var graphResponse = await httpClient.GetAsync(graphUrl);

                // A non-success status throws HttpRequestException instead of returning false.
                graphResponse.EnsureSuccessStatusCode();

                dynamic json = JsonConvert.DeserializeObject(await graphResponse.Content.ReadAsStringAsync());

                foreach (dynamic item in json.value)
                {
                    // Members without a userPrincipalName, such as nested groups, are skipped.
                    if (item.userPrincipalName != null &&
                    string.Equals((string)item.userPrincipalName, currentUserName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the MR file type by type.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <returns></returns>
        public static string GetMrFileTypeByType(string fileType)
        {
            string mrType = string.Empty;

            // Enum.Parse is case-sensitive and throws ArgumentException for names that are unknown
            // or empty. Every type other than Scenario gives an empty string.
            if ((FileType)Enum.Parse(typeof(FileType), fileType) == FileType.Scenario)
                mrType = CONST_MR_FILE_TYPE_SCENARIO;
            return mrType;
        }


    }

}
