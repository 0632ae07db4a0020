// Stands in for the licensing library Torrarix.LM (licence server client). This stand-in ALWAYS refuses:
// there is no key, no trial, no seat; every licence operation answers Failed. Only defining the product succeeds.
namespace Torrarix.LM
{
    using System;
    using System.Collections.Generic;
    using LicenseType = torneTo.Web.Common.LicenseType;

    public enum OperationStatusTypes { Success, Successful = Success, Failed, InvalidInput, NoRecord }

    public class OperationResult
    {
        public OperationResult(OperationStatusTypes status) : this(status, null) { }
        public OperationResult(OperationStatusTypes status, string message) { OperationStatus = status; Message = message; }
        public OperationStatusTypes OperationStatus { get; set; }
        public string Message { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>The licence kinds the library knows, as the program's LicenseType values.</summary>
    public static class LicenseTypes
    {
        public const LicenseType Trial = LicenseType.Trial;
        public const LicenseType StandAlone = LicenseType.StandAlone;
        public const LicenseType NetworkNode = LicenseType.NetworkNode;
    }

    public interface IRegistry { string BackupFilePath { get; set; } }

    /// <summary>Licence registry kept in Redis by the real library; here it only records its backup file.</summary>
    public class RedisRegistry : IRegistry
    {
        public RedisRegistry(int productId, int majorVersion, int minorVersion, int buildVersion) { }
        public string BackupFilePath { get; set; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(bool isDefault) { }
        public int Id { get; set; }
        public string Name { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int BuildVersion { get; set; }
        public string EncryptionKey { get; set; }
        public string GUID { get; set; }
        public string PublicKey { get; set; }
        public string TrialLicenseKey { get; set; }
        public string LicenseFilePath { get; set; }
        public string HostID { get; set; }
        public Model.ProxyInformation ProxyCredentials { get; set; }
        public IRegistry RegistryUtility { get; set; }
        public string LoadBalancerTrustedStoragePath { get; set; }
    }

    public interface ILicense
    {
        Uri ServerWebServiceUrl { get; set; }
        Uri FloatingWebServiceUrl { get; set; }
        LicenseType LicenseType { get; }
        int DaysLeftInExpiry { get; }
        bool IsTrialLicenseExpired { get; }
        bool IsAlreadyRegistered { get; }
        bool IsAllFloatingSeatReserved { get; }
        string ServerIdentifier { get; }
        Dictionary<string, string> VendorDictionary { get; }
        OperationResult DefineProduct(ProductDefinition productDefinition);
        OperationResult GetLicenseStatus();
        OperationResult GetEnabledFeatures();
        OperationResult ValidateLicense(LicenseType licenseType, string licenseKey, string userName, string motherBoardSerial);
        OperationResult IsUserRegistered(string userName);
        OperationResult UnRegisterFloatingLicense();
        OperationResult ClearLicense(string userName);
        OperationResult SyncData(bool forcedSync);
        OperationResult OfflineFileSaveLocation(string filePath);
        OperationResult CreateOfflineActivationKey(ProductDefinition productDefinition, Uri serverUrl, string licenseKey, string userName, string motherBoardSerial, string reserved, string filePath);
    }

    public static class LicenseInvoker
    {
        public static ILicense License { get { return new RefusingLicense(); } }

        private class RefusingLicense : ILicense
        {
            private const string Refused = "The licence server refused: no licence is available.";
            private ProductDefinition mProduct;

            public Uri ServerWebServiceUrl { get; set; }
            public Uri FloatingWebServiceUrl { get; set; }
            public LicenseType LicenseType { get { return LicenseType.None; } }
            public int DaysLeftInExpiry { get { return -2; } }
            public bool IsTrialLicenseExpired { get { return true; } }
            public bool IsAlreadyRegistered { get { return false; } }
            public bool IsAllFloatingSeatReserved { get { return false; } }
            public string ServerIdentifier { get { return string.Empty; } }
            public Dictionary<string, string> VendorDictionary { get; } = new Dictionary<string, string>();

            public OperationResult DefineProduct(ProductDefinition productDefinition)
            {
                mProduct = productDefinition;
                return new OperationResult(productDefinition == null ? OperationStatusTypes.InvalidInput : OperationStatusTypes.Success);
            }

            private OperationResult Refuse(object tag = null)
            {
                return new OperationResult(OperationStatusTypes.Failed, mProduct == null ? "No product defined." : Refused) { Tag = tag };
            }

            public OperationResult GetLicenseStatus() { return Refuse(); }
            public OperationResult GetEnabledFeatures() { return Refuse(new string[0]); }
            public OperationResult ValidateLicense(LicenseType licenseType, string licenseKey, string userName, string motherBoardSerial) { return Refuse(); }
            public OperationResult IsUserRegistered(string userName) { return Refuse(LicenseType.None); }
            public OperationResult UnRegisterFloatingLicense() { return Refuse(); }
            public OperationResult ClearLicense(string userName) { return Refuse(); }
            public OperationResult SyncData(bool forcedSync) { return Refuse(); }
            public OperationResult OfflineFileSaveLocation(string filePath) { return Refuse(); }
            public OperationResult CreateOfflineActivationKey(ProductDefinition productDefinition, Uri serverUrl, string licenseKey, string userName, string motherBoardSerial, string reserved, string filePath) { return Refuse(); }
        }
    }
}

namespace Torrarix.LM.Model
{
    public class ProxyInformation
    {
        public string HostName { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }
}
