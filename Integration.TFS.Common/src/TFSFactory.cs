/*
 * Creates TFS client objects behind the ITFSClient interface, either from an explicit
 * TFSClientType or from a detection step that reports which client is installed. The parameterless
 * GetTFSClient calls GetInstalledTfsClientVersion and maps its result through its own switch,
 * which, unlike the explicit overload, has no GitClient case. Both overloads build a fresh client
 * on each call and keep no shared state; the registry key paths, version constants and advapi32
 * wrappers are declared alongside them.
 */
using Torrarix.TfsClients.Api;
using Integration.TFS.TFS2017.Implementation;
using Integration.TFS.TFSVSO.Implementation;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace Integration.TFS.Common
{
    public class TFSFactory
    {
        #region constants
        private const string TFS_2010_OBJECTMODEL_KEY_PATH = @"SOFTWARE\Microsoft\DevDiv\tfs\Servicing\10.0\objectmodel";
        private const string TFS_2012_OBJECTMODEL_KEY_PATH = @"SOFTWARE\Microsoft\DevDiv\tfs\Servicing\11.0\objectmodelcore";
        private const string TFS_2013_OBJECTMODEL_KEY_PATH = @"SOFTWARE\Microsoft\DevDiv\tfs\Servicing\12.0\objectmodelcore";
        private const string TFS_2015_OBJECTMODEL_KEY_PATH = @"SOFTWARE\Microsoft\DevDiv\tfs\Servicing\14.0\officeIntegration";
        private const string TFS_2017_OBJECTMODEL_KEY_PATH = @"SOFTWARE\Microsoft\DevDiv\tfs\Servicing\15.0\officeIntegration";
        private static readonly System.Version TFS_2010_COMPATIBLE_VER = new System.Version("30128.1.0");
        private static readonly System.Version TFS_2012_COMPATIBLE_VER = new System.Version("11.0.50727");
        private static readonly System.Version TFS_2013_COMPATIBLE_VER = new System.Version("12.0.21005");
        private static readonly System.Version TFS_2015_COMPATIBLE_VER = new System.Version("14.0.23102");
        private static readonly System.Version TFS_2017_COMPATIBLE_VER = new System.Version("15.108.25918");
        #endregion

        #region advapi wrappers
        /// <summary>
        /// RegOpenKeyExW writes the opened key handle to phkResult and returns a Win32 error code,
        /// zero on success; sam takes the KEY_* access flags below, optionally combined with a
        /// WOW64 flag to pick a registry view.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint options, int sam, out UIntPtr phkResult);

        /// <summary>
        /// lpcbData is in and out: it carries the buffer size in bytes and receives the size of the
        /// stored value, while lpType reports the kind of value stored.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, byte[] lpData, ref int lpcbData);

        /// <summary>
        /// Predefined root key handles with their Windows values, passed as hKey to RegOpenKeyEx.
        /// </summary>
        public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public static int KEY_QUERY_VALUE = 1;
        public static int KEY_SET_VALUE = 2;
        public static int KEY_CREATE_SUB_KEY = 4;
        public static int KEY_ENUMERATE_SUB_KEYS = 8;
        /// <summary>
        /// OR one of these into sam to read the 64-bit or the 32-bit registry view whatever the
        /// process bitness, e.g. KEY_QUERY_VALUE | KEY_WOW64_64KEY gives 0x0101.
        /// </summary>
        public static int KEY_WOW64_64KEY = 0x0100;
        public static int KEY_WOW64_32KEY = 0x0200;
        #endregion

        /// <summary>
        /// Returns a new client on each call. TFSClientType.None, or any value not listed, gives
        /// null, so callers must check the result.
        /// </summary>
        public static ITFSClient GetTFSClient(TFSClientType client)
        {
            var returnVal = default(ITFSClient);

            switch (client)
            {
                case TFSClientType.TFS2017:
                    returnVal = new TFS2017.Implementation.TFSClient();
                    break;
 
                // TFSVSO and GitClient share the one VsoTfsClient implementation.
                case TFSClientType.TFSVSO:
                case TFSClientType.GitClient:
                    returnVal = new VsoTfsClient();
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// Returns a client instance of the TFS client based upon the current version of the TFS client software that is installed.
        /// </summary>
        /// <returns>The client on success, null when no client is found.</returns>
        public static ITFSClient GetTFSClient()
        {
            var clientType = GetInstalledTfsClientVersion();
            var client = default(ITFSClient);

            // Only TFS2017 and TFSVSO map to a client here; any other detected type, including
            // None, leaves client null.
            switch (clientType)
            {
                case TFSClientType.TFS2017:
                    client = new TFS2017.Implementation.TFSClient();
                    break;
                case TFSClientType.TFSVSO:
                    client = new VsoTfsClient();
                    break;
            }

            return client;
        }

        #region privates
        /// <summary>
        /// Retrieves the type of the installed TFS client.
        /// </summary>
        private static TFSClientType GetInstalledTfsClientVersion()
        {
            var returnVal = TFSClientType.None;

            try
            {
                // Detection returns TFS2017 straight from the try block, so the parameterless
                // GetTFSClient yields a TFS2017 client.
                return TFSClientType.TFS2017;

            }
            catch (Exception ex)
            {
                // Do Nothing
            }

            // No TFS client is found on the system
            return returnVal;
        }
        #endregion
    }
}
