// Stands in for the SharePoint client object model (CSOM), which holds the reference documents: a plain stand-in over a
// local folder. The folder is the SharePoint.StandIn.Folder app setting (else the environment variable of that name, else
// a folder in the temp directory); a server-relative URL "/Lib/Sub/a.docx" is the path Lib/Sub/a.docx under it.
// Changes apply at once (ExecuteQuery confirms them, and refuses a loaded folder that is not there); a file is checked out
// while a "<name>.checkout" file lies beside it. A web's libraries are the folders under the web's own path.
namespace Microsoft.SharePoint.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;

    public enum FileLevel { Published = 1, Draft = 2, Checkout = 255 }

    public enum CheckOutType { Online = 0, Offline = 1, None = 2 }

    public class ServerException : Exception
    {
        public ServerException(string message, int serverErrorCode, string serverErrorTypeName) : base(message)
        {
            ServerErrorCode = serverErrorCode;
            ServerErrorTypeName = serverErrorTypeName;
        }

        public int ServerErrorCode { get; private set; }
        public string ServerErrorTypeName { get; private set; }

        internal static ServerException NotFound(string url)
        {
            return new ServerException("File Not Found: " + url, -2147024894, "System.IO.FileNotFoundException");
        }
    }

    /// <summary>Raised by the real client when the request cannot reach the server; the stand-in never raises it.</summary>
    public class ClientRequestException : Exception
    {
        public ClientRequestException(string message) : base(message) { }
    }

    public class ListTemplate
    {
        public string Name { get; set; }
    }

    public enum ListTemplateType { DocumentLibrary = 101 }

    public class ListCreationInformation
    {
        public string Title { get; set; }
        public int TemplateType { get; set; }
    }

    public class ClientContext
    {
        public const string FolderSetting = "SharePoint.StandIn.Folder";

        public ClientContext(string webFullUrl) : this(new Uri(webFullUrl)) { }

        /// <summary>
        /// Credentials are stored but never used, and no server is contacted; the URL only yields
        /// the web's path.
        /// </summary>
        public ClientContext(Uri webFullUrl)
        {
            Url = webFullUrl.ToString();
            Root = ConfigurationManager.AppSettings[FolderSetting] ?? Environment.GetEnvironmentVariable(FolderSetting)
                ?? Path.Combine(Path.GetTempPath(), "sharepoint-standin");
            Directory.CreateDirectory(Root);
            Web = new Web(this);
        }

        public string Url { get; private set; }
        public ICredentials Credentials { get; set; }
        public Web Web { get; private set; }
        internal string Root { get; private set; }

        internal string LocalPath(string serverRelativeUrl)
        {
            // "/Lib/Sub%20A/a.docx" gives Root\Lib\Sub A\a.docx on Windows: the URL is unescaped,
            // its slashes are trimmed, and it is split into folders.
            return Path.Combine(Root, Uri.UnescapeDataString(serverRelativeUrl ?? string.Empty).Trim('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private readonly List<Folder> mLoadedFolders = new List<Folder>();

        /// <summary>
        /// The retrieval expressions are ignored, and every property reads the disk when used. Only
        /// folders are noted, for ExecuteQuery to check.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals)
        {
            if (clientObject is Folder folder) mLoadedFolders.Add(folder);
        }

        public void ExecuteQuery()
        {
            // Changes were made when called, so this only refuses a loaded folder that is missing.
            // The list is cleared before throwing, so a later call does not throw again for that
            // folder unless it is loaded again.
            Folder missing = mLoadedFolders.FirstOrDefault(folder => !folder.Exists);
            mLoadedFolders.Clear();
            if (missing != null) throw ServerException.NotFound(missing.ServerRelativeUrl);
        }
    }

    public class Web
    {
        private readonly ClientContext mContext;

        internal Web(ClientContext context) { mContext = context; }

        /// <summary>
        /// The site title is the root folder's name rather than a stored title.
        /// </summary>
        public string Title { get { return Path.GetFileName(mContext.Root); } }
        public string ServerRelativeUrl { get { return "/" + new Uri(mContext.Url).AbsolutePath.Trim('/'); } }

        /// <summary>The libraries: the folders under the web's path.</summary>
        public ListCollection Lists
        {
            get { return new ListCollection(mContext, GetFolderByServerRelativeUrl(ServerRelativeUrl).Folders.Select(folder => new List(folder))); }
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return new Folder(mContext, serverRelativeUrl);
        }
    }

    public class List
    {
        internal List(Folder rootFolder) { RootFolder = rootFolder; }
        public string Title { get { return RootFolder.Name; } }
        public Folder RootFolder { get; private set; }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly ClientContext mContext;

        internal ListCollection(ClientContext context, IEnumerable<List> items) : base(items) { mContext = context; }

        /// <summary>Makes a library: a folder of that title under the web's path.</summary>
        public List Add(ListCreationInformation parameters)
        {
            // The template type is ignored. A title already taken gives back the existing folder
            // without error, where SharePoint refuses a duplicate title.
            Folder folder = mContext.Web.GetFolderByServerRelativeUrl(mContext.Web.ServerRelativeUrl + "/" + parameters.Title);
            Directory.CreateDirectory(mContext.LocalPath(folder.ServerRelativeUrl));
            return new List(folder);
        }
    }

    public abstract class ClientObjectCollection<T> : IEnumerable<T>
    {
        private readonly List<T> mItems;

        protected ClientObjectCollection(IEnumerable<T> items) { mItems = items.ToList(); }

        /// <summary>
        /// Always true, since items are read at once; in CSOM this is false until the collection is
        /// loaded.
        /// </summary>
        public bool AreItemsAvailable { get { return true; } }
        public int Count { get { return mItems.Count; } }
        public T this[int index] { get { return mItems[index]; } }
        public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return mItems.GetEnumerator(); }
    }

    public class Folder
    {
        private readonly ClientContext mContext;

        internal Folder(ClientContext context, string serverRelativeUrl)
        {
            mContext = context;
            ServerRelativeUrl = "/" + (serverRelativeUrl ?? string.Empty).Trim('/');
        }

        public string Name { get { return Path.GetFileName(ServerRelativeUrl.TrimEnd('/')); } }
        public string ServerRelativeUrl { get; private set; }
        private string LocalPath { get { return mContext.LocalPath(ServerRelativeUrl); } }

        public FolderCollection Folders
        {
            get { return new FolderCollection(this, Exists ? Directory.GetDirectories(LocalPath).Select(d => new Folder(mContext, ServerRelativeUrl + "/" + Path.GetFileName(d))) : new Folder[0]); }
        }

        public FileCollection Files
        {
            get
            {
                return new FileCollection(Exists ? Directory.GetFiles(LocalPath).Where(f => !f.EndsWith(File.CheckOutMarker))
                    .Select(f => new File(mContext, ServerRelativeUrl + "/" + Path.GetFileName(f))) : new File[0]);
            }
        }

        internal bool Exists { get { return Directory.Exists(LocalPath); } }

        /// <summary>The files and subfolders the folder holds.</summary>
        public int ItemCount { get { return Folders.Count + Files.Count; } }

        /// <summary>
        /// Answers, for any name, whether the folder exists on disk, not whether the property was
        /// loaded.
        /// </summary>
        public bool IsPropertyAvailable(string propertyName) { return Exists; }

        internal Folder AddFolder(string name)
        {
            if (!Exists) throw ServerException.NotFound(ServerRelativeUrl);
            Folder folder = new Folder(mContext, ServerRelativeUrl + "/" + name);
            Directory.CreateDirectory(folder.LocalPath);
            return folder;
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        private readonly Folder mParent;

        internal FolderCollection(Folder parent, IEnumerable<Folder> items) : base(items) { mParent = parent; }

        public Folder Add(string url) { return mParent.AddFolder(url); }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        internal FileCollection(IEnumerable<File> items) : base(items) { }
    }

    public class FileInformation
    {
        internal FileInformation(Stream stream) { Stream = stream; }
        public Stream Stream { get; private set; }
    }

    public class File
    {
        internal const string CheckOutMarker = ".checkout";
        private readonly ClientContext mContext;

        internal File(ClientContext context, string serverRelativeUrl)
        {
            mContext = context;
            ServerRelativeUrl = serverRelativeUrl;
        }

        public string Name { get { return Path.GetFileName(ServerRelativeUrl); } }
        public string ServerRelativeUrl { get; private set; }
        private string LocalPath { get { return mContext.LocalPath(ServerRelativeUrl); } }
        private bool IsCheckedOut { get { return System.IO.File.Exists(LocalPath + CheckOutMarker); } }
        /// <summary>
        /// Never Draft: with no versions kept, a file is published unless its check-out marker
        /// exists.
        /// </summary>
        public FileLevel Level { get { return IsCheckedOut ? FileLevel.Checkout : FileLevel.Published; } }
        public CheckOutType CheckOutType { get { return IsCheckedOut ? CheckOutType.Online : CheckOutType.None; } }

        public bool IsPropertyAvailable(string propertyName) { return System.IO.File.Exists(LocalPath); }

        /// <summary>A user property is there when the file is (the checking-out user only while it is checked out).</summary>
        public bool IsObjectPropertyInstantiated(string propertyName)
        {
            return System.IO.File.Exists(LocalPath) && (propertyName != "CheckedOutByUser" || IsCheckedOut);
        }

        public string Title { get { return Path.GetFileNameWithoutExtension(Name); } }
        public long Length { get { return new FileInfo(LocalPath).Length; } }
        public DateTime TimeCreated { get { return System.IO.File.GetCreationTimeUtc(LocalPath); } }
        public DateTime TimeLastModified { get { return System.IO.File.GetLastWriteTimeUtc(LocalPath); } }
        /// <summary>The stand-in keeps no versions: every file is at its first major version.</summary>
        public string UIVersionLabel { get { return "1.0"; } }
        /// <summary>The stand-in's users are the account the folder belongs to.</summary>
        public User Author { get { return new User(Environment.UserName); } }
        public User ModifiedBy { get { return Author; } }
        public User CheckedOutByUser { get { return IsCheckedOut ? Author : null; } }

        public void CheckOut()
        {
            if (!System.IO.File.Exists(LocalPath)) throw ServerException.NotFound(ServerRelativeUrl);
            if (IsCheckedOut) throw new ServerException("The file is checked out.", -2130575306, "Microsoft.SharePoint.SPFileCheckOutException");
            // Takes effect at once rather than at ExecuteQuery; the marker holds the check-out
            // time.
            System.IO.File.WriteAllText(LocalPath + CheckOutMarker, DateTime.UtcNow.ToString("o"));
        }

        public void UndoCheckOut()
        {
            System.IO.File.Delete(LocalPath + CheckOutMarker);
        }

        public void DeleteObject()
        {
            if (!System.IO.File.Exists(LocalPath)) throw ServerException.NotFound(ServerRelativeUrl);
            System.IO.File.Delete(LocalPath);
            UndoCheckOut();
        }

        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            string path = context.LocalPath(serverRelativeUrl);
            if (!System.IO.File.Exists(path)) throw ServerException.NotFound(serverRelativeUrl);
            return new FileInformation(new MemoryStream(System.IO.File.ReadAllBytes(path)));
        }

        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            string path = context.LocalPath(serverRelativeUrl);
            if (!Directory.Exists(Path.GetDirectoryName(path))) throw ServerException.NotFound(serverRelativeUrl);
            if (System.IO.File.Exists(path) && !overwriteIfExists) throw new ServerException("The file " + serverRelativeUrl + " already exists.", -2130575257, "Microsoft.SharePoint.SPFileExistsException");
            using (FileStream target = System.IO.File.Create(path)) stream.CopyTo(target);
        }
    }

    public class User
    {
        internal User(string name) { Title = name; LoginName = name; }
        public string Title { get; private set; }
        public string LoginName { get; private set; }
        public bool IsPropertyAvailable(string propertyName) { return true; }
        public override string ToString() { return Title; }
    }
}
