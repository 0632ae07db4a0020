using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using HtmlAgilityPack;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Helpers of CommonUtility that the other parts call: file kinds and template folders, ids,
    /// files and folders, AES strings, and small list and HTML utilities.
    /// </summary>
    public static partial class CommonUtility
    {
        public const string CONST_SMARTDOCS_FILE_EXTENSION = ".smd";
        public const string CONST_BASELINING_FILE_EXTENSION = ".baseline";
        public const string CONST_REVIEW_MANAGEMENT_FILE_EXTENSION = ".rvw";
        public const string CONST_SMARTNOTE_FILE_EXTENSION = ".snt";
        public const string CONST_QWIZARD_FILE_EXTENSION = ".qwz";
        public const string CONST_ALICEBOT_FILE_EXTENSION = ".abt";
        public const string CONST_VERSION_MANAGEMENT_FILE_EXTENSION = ".vaf";
        public const string CONST_MONGO_COL_NAME_CONFIG_PARAM = "ProjectConfigureParams";
        public const string CONST_GIT_CREDENTIALS_GUID = "5d1e7c0a-3b9f-4e21-9a6d-2f8c4b7e1a90";
        private const string CONST_TEMPLATES_FOLDER = "Templates";
        private const string CONST_MY_TEMPLATES_FOLDER = "My Templates";

        /// <summary>The MR4DevOpsApplicationMode setting (how this instance of the program runs).</summary>
        public static string MR4DevOpsApplicationMode => ConfigurationManager.AppSettings["MR4DevOpsApplicationMode"];

        /// <summary>The MR4DevOpsApplicationMode setting, under the name some callers use.</summary>
        public static string DalvoRoApplicationMode => MR4DevOpsApplicationMode;

        public static void SetLoggerInstance(ILogger logger)
        {
            ErrorHandlerUtility.SetLogger(logger);
        }

        /// <summary>The test steps of a test case as an HTML table (step, action, expected result);
        /// a shared step's own steps follow it, numbered under it.</summary>
        public static string GetHtmlOfTestCaseField(TestCaseDetailedInfo testCase)
        {
            return GetTestStepsHtml(testCase, true);
        }

        /// <summary>As GetHtmlOfTestCaseField, with the steps' plain text, so revisions compare by text.</summary>
        public static string GetHtmlOfTestCaseFieldForRevision(TestCaseDetailedInfo testCase)
        {
            return GetTestStepsHtml(testCase, false);
        }

        private static string GetTestStepsHtml(TestCaseDetailedInfo testCase, bool innerHtml)
        {
            if (testCase?.Steps == null || testCase.Steps.Count == 0)
            {
                return string.Empty;
            }
            var html = new StringBuilder("<table><tr><th>Step</th><th>Action</th><th>Expected Result</th></tr>");
            AppendTestSteps(html, testCase.Steps, string.Empty, innerHtml);
            return html.Append("</table>").ToString();
        }

        private static void AppendTestSteps(StringBuilder html, List<TestCasesStep> steps, string prefix, bool innerHtml)
        {
            for (int i = 0; i < steps.Count; i++)
            {
                TestCasesStep step = steps[i];
                string number = prefix + (i + 1);
                string action = innerHtml && !string.IsNullOrEmpty(step.ActionInnerHtml) ? step.ActionInnerHtml : System.Web.HttpUtility.HtmlEncode(step.Action);
                string expected = innerHtml && !string.IsNullOrEmpty(step.ExpectedResultInnerHtml) ? step.ExpectedResultInnerHtml : System.Web.HttpUtility.HtmlEncode(step.ExpectedResult);
                html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", number, action, expected);
                if (step.SharedSteps != null && step.SharedSteps.Count > 0)
                {
                    AppendTestSteps(html, step.SharedSteps, number + ".", innerHtml);
                }
            }
        }

        /// <summary>The parameter values of a test case as an HTML table: one column per parameter,
        /// one row per iteration.</summary>
        public static string GenerateHtmlOfTestCaseParameterField(TestCaseDetailedInfo testCase)
        {
            Dictionary<string, List<string>> values = testCase?.ParameterValues?.ParamValues;
            if (values == null || values.Count == 0)
            {
                return string.Empty;
            }
            var html = new StringBuilder("<table><tr>");
            foreach (string name in values.Keys)
            {
                html.AppendFormat("<th>{0}</th>", System.Web.HttpUtility.HtmlEncode(name));
            }
            html.Append("</tr>");
            int rows = values.Values.Max(v => v?.Count ?? 0);
            for (int row = 0; row < rows; row++)
            {
                html.Append("<tr>");
                foreach (List<string> column in values.Values)
                {
                    html.AppendFormat("<td>{0}</td>", column != null && row < column.Count ? System.Web.HttpUtility.HtmlEncode(column[row]) : string.Empty);
                }
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }

        /// <summary>The connection state saved under a session's key; Disconnected when none or unknown.</summary>
        public static bool GetProjectStatus(string connectionFlag, out ProjectStatus projectStatus)
        {
            if (Enum.TryParse(connectionFlag, out projectStatus))
            {
                return true;
            }
            projectStatus = ProjectStatus.Disconnected;
            return false;
        }

        /// <summary>The extension of a kind of file (a FileType name, any case); empty for other kinds.</summary>
        public static string GetFileExtension(string fileType)
        {
            FileType type;
            if (!Enum.TryParse(fileType, true, out type))
            {
                return string.Empty;
            }
            switch (type)
            {
                case FileType.SmartDocs: return CONST_SMARTDOCS_FILE_EXTENSION;
                case FileType.Baselining: return CONST_BASELINING_FILE_EXTENSION;
                // The simulation's pages and scenarios, as its tree (FormJS) names them.
                case FileType.Simulation: return ".html";
                case FileType.Scenario: return ".htm";
                case FileType.ReviewManagement: return CONST_REVIEW_MANAGEMENT_FILE_EXTENSION;
                case FileType.SmartNote: return CONST_SMARTNOTE_FILE_EXTENSION;
                case FileType.QWizard: return CONST_QWIZARD_FILE_EXTENSION;
                case FileType.AliceBot: return CONST_ALICEBOT_FILE_EXTENSION;
                case FileType.VariantManagement: return CONST_VERSION_MANAGEMENT_FILE_EXTENSION;
                case FileType.Word: return ".docx";
                case FileType.Excel: return ".xlsx";
                default: return string.Empty;
            }
        }

        /// <summary>The folder of a module's templates inside each template root.</summary>
        private static string GetTemplateModuleFolder(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.QWizard: return CONST_QWIZARD_SAVE_AS_TEMPLATE_FOLDER;
                case FileType.Reporting: return CONST_REPORTING_TEMPLATE_FOLDER;
                case FileType.SmartNote: return CONST_SMARTNOTE_TEMPLATE_FOLDER;
                case FileType.SmartDocs: return CONST_SMARTDOCS_TEMPLATE_FOLDER;
                case FileType.AliceBot: return CONST_ALICEBOT_TEMPLATE_FOLDER;
                case FileType.VariantManagement: return CONST_VERSION_PACKAGE_TEMPLATE_FOLDER;
                default: return fileType.ToString();
            }
        }

        private static string GetTemplateRootPath(string root, FileType fileType)
        {
            return string.Format("{0}\\{1}\\{2}\\{3}", WorkspaceFolder, "torneTo4TFS", root, GetTemplateModuleFolder(fileType));
        }

        public static string GetTemplateFolderPath(FileType fileType) => GetTemplateRootPath(CONST_TEMPLATES_FOLDER, fileType);

        public static string GetMyTemplateFolderPath(FileType fileType) => GetTemplateRootPath(CONST_MY_TEMPLATES_FOLDER, fileType);

        public static string GetMyUploadedWordTemplateFolderPath() => GetTemplateRootPath(CONST_MY_TEMPLATES_FOLDER, FileType.Word);

        public static string GetMyUploadedExcelTemplateFolderPath() => GetTemplateRootPath(CONST_MY_TEMPLATES_FOLDER, FileType.Excel);

        public static string GetMyTemplateFolderName(FileType fileType) => CONST_MY_TEMPLATES_FOLDER;

        public static string GetMetaTemplateFolderName(FileType fileType) => CONST_MY_META_TEMPLATE_FOLDER;

        public static string GetRecycleBinTemplateFolderName(FileType fileType) => CONST_RECYCLE_BIN_TEMPLATE_FOLDER;

        /// <summary>The folder name of a module's smart report parts (its template folder name).</summary>
        public static string GetSmartReportPartsRootFolderPath(FileType fileType) => GetTemplateModuleFolder(fileType);

        /// <summary>The module (FileType name) whose smart report parts sit in the named folder.</summary>
        public static string GetSmartReportPartsMappedRootFolderPath(string folderName)
        {
            foreach (FileType fileType in Enum.GetValues(typeof(FileType)))
            {
                if (string.Equals(GetTemplateModuleFolder(fileType), folderName, StringComparison.OrdinalIgnoreCase))
                {
                    return fileType.ToString();
                }
            }
            return folderName;
        }

        /// <summary>A server path without its first (root) folder: "$/Root/a/b" gives "a/b".</summary>
        public static string GetPathWithoutRootName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string[] parts = path.Replace('\\', '/').TrimStart('$').Trim('/').Split('/');
            return string.Join("/", parts.Skip(1));
        }

        /// <summary>An id usable as a MongoDB name: without braces and hyphens.</summary>
        public static string GetMongoCompatibleId(string id)
        {
            return id?.Replace("{", string.Empty).Replace("}", string.Empty).Replace("-", string.Empty);
        }

        /// <summary>A team or project id written as "{guid}" without its braces.</summary>
        public static string ExtractIdForTeamAndProject(string id)
        {
            if (!string.IsNullOrEmpty(id) && id.StartsWith("{"))
            {
                id = id.Substring(1, id.Length - 2);
            }
            return id;
        }

        /// <summary>The admin panel's read-only work-item fields of a collection.</summary>
        public static Feature GetReadOnlyFieldsFromAdminPanelReadOnlySection(string collectionId)
        {
            RootSettings rootSettings = SettingsHelper.iG4TFSSettings;
            CollectionSettings collectionSetting = rootSettings?.CollectionSettings?.Find(cs => string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0);
            GeneralSettings generalSettings = (collectionSetting?.UserSettings?.GeneralSettings ?? rootSettings?.UserSettings?.GeneralSettings) as GeneralSettings;
            return generalSettings?.WorkitemReadonlyFields;
        }

        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite)
        {
            using (Stream stream = File.Open(filePath, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, objectToWrite);
            }
        }

        /// <summary>The object kept in the file, or the default when the file isn't there yet or can't be read.</summary>
        public static T ReadFromBinaryFile<T>(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return default(T);
            }
            using (Stream stream = File.Open(filePath, FileMode.Open))
            {
                try
                {
                    return (T)new BinaryFormatter().Deserialize(stream);
                }
                catch (SerializationException)
                {
                    return default(T);
                }
            }
        }

        public static T XmlDeserializeFromString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static void CreateDirectory(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>The temp folder where downloads are put together.</summary>
        public static string GetTempDownloadFolder() => Path.Combine(WorkspaceFolder, "TempDownloads");

        /// <summary>A new, empty folder of its own under the given folder.</summary>
        public static string GetUniqueDownloadFolderPath(string folderPath)
        {
            string uniqueFolderPath = Path.Combine(folderPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(uniqueFolderPath);
            return uniqueFolderPath;
        }

        public static string RemoveSpecialCharactersFromFileName(string fileName)
        {
            return string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));
        }

        public static bool IsValidUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>A byte count as text with its unit: 1536 gives "1.5 KB".</summary>
        public static string SizeSuffix(long value, int decimalPlaces = 1)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            int unit = 0;
            decimal size = Math.Abs(value);
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format("{0} {1}", Math.Round(size * Math.Sign(value), decimalPlaces), units[unit]);
        }

        /// <summary>The list in consecutive pieces of at most nSize items.</summary>
        public static IEnumerable<List<T>> SplitList<T>(List<T> items, int nSize = 100)
        {
            for (int i = 0; i < items.Count; i += nSize)
            {
                yield return items.GetRange(i, Math.Min(nSize, items.Count - i));
            }
        }

        /// <summary>The outer HTML and the given attribute of every node the XPath selects.</summary>
        public static List<Tuple<string, string>> GetAllTagsFromHTML(string html, string xpath, string attributeName)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html ?? string.Empty);
            HtmlNodeCollection nodes = document.DocumentNode.SelectNodes(xpath);
            return nodes == null ? new List<Tuple<string, string>>() : nodes.Select(n => Tuple.Create(n.OuterHtml, n.GetAttributeValue(attributeName, string.Empty))).ToList();
        }

        /// <summary>Whether a WIQL operator takes a parenthesised list: "In" or "Not In", in any letter case.</summary>
        public static bool IsWiqlListOperator(string wiqlOperator)
        {
            if (string.IsNullOrEmpty(wiqlOperator))
                return false;
            string op = wiqlOperator.Trim();
            return op.Equals("In", StringComparison.OrdinalIgnoreCase) || op.Equals("Not In", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether the path, resolved, lies inside the folder; a sibling folder whose name starts the same is not inside.</summary>
        public static bool IsPathInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The value as an XPath string literal: quoted with ' or ", or built with concat() when it holds both.</summary>
        public static string ToXPathLiteral(string value)
        {
            if (value == null) return "''";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>Encrypts text with AES-256 (CBC) under a Base64 key and init vector; returns Base64.</summary>
        public static string EncryptStringAES256(string plainText, string keyBase64, string ivBase64)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Convert.FromBase64String(keyBase64), Convert.FromBase64String(ivBase64)))
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        public static string DescryptCipherTextAES256(string cipherText, string keyBase64, string ivBase64)
        {
            return DescryptCipherTextAES256(Convert.FromBase64String(cipherText), keyBase64, ivBase64);
        }

        public static string DescryptCipherTextAES256(byte[] cipherBytes, string keyBase64, string ivBase64)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Convert.FromBase64String(keyBase64), Convert.FromBase64String(ivBase64)))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }
    }
}
