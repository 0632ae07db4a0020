using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Licensing contract. Query values for bool and LicenseType are converted by the dispatcher,
    /// so a value it cannot parse fails before the method runs.
    /// </summary>
    [ServiceContract]
    public interface ILicenseService
    {
        /// <summary>
        /// Validate License
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="isStakeHolderLicense"></param>
        /// <param name="isAzureLicense"></param>
        /// <param name="isLicenseActivationDialog">Indicated weather validation called from imte dilog for rechck the new license values</param>
        /// <returns>Returns an instance of LicenceInfo</returns>
        [OperationContract(Name = "ValidateLicense")]
        [WebInvoke(UriTemplate = "/validate?userName={userName}&isStakeHolderLicense={isStakeHolderLicense}&isAzureLicense={isAzureLicense}&isLicenseActivationDialog={isLicenseActivationDialog}", Method = "GET")]
        LicenseInfo ValidateLicense(string userName, bool isStakeHolderLicense, bool isAzureLicense, bool isLicenseActivationDialog);

        ////Centralized Services

        /// <summary>
        /// Activate Floating/Standalone License
        /// </summary>
        /// <param name="licenseType">0->Standalone | 1->Floating | 2->OfflineFloating | 3->OfflineStandalone</param>
        /// <param name="userName">user name</param>
        /// <param name="licenseServerURL">License Server URL (Only for Floating)</param>
        /// <returns></returns>
        [OperationContract(Name = "ActivateLicense")]
        [WebInvoke(UriTemplate = "/activate?licenseType={licenseType}&userName={userName}&licenseServerURL={licenseServerURL}", Method = "GET")]
        LicenseInfo ActivateLicense(LicenseType licenseType, string userName, string licenseServerURL);

        /// <summary>
        /// Uses GET and takes all its input from the query string, so there is no body.
        /// </summary>
        [OperationContract(Name = "UnRegisterFloatingLicense")]
        [WebInvoke(UriTemplate = "/unregisterfloating?licenseType={licenseType}&userName={userName}", Method = "GET")]
        bool UnRegisterFloatingLicense(LicenseType licenseType, string userName);

        /// <summary>
        /// Generate Offline Licenses
        /// </summary>
        /// <returns>Steram returns path of request file with serialize info of the license server</returns>
        [OperationContract(Name = "GenerateOfflineLicenseRequestFile")]
        [WebInvoke(UriTemplate = "/generateoffline?userName={userName}", Method = "GET")]
        Stream GenerateOfflineLicenseRequestFile(string userName);

        /// <summary>
        /// Called form the client side for upload the response file for the offline license generation purpose.
        /// </summary>
        /// <param name="uploadfileinfo">Response File</param>
        /// <param name="userName"></param>
        /// <returns>returns the bool response weather offline imn\plementation of license generation is successfully executed or not</returns>
        [OperationContract(Name = "UploadOfflineLicenseResponseFile")]
        [WebInvoke(UriTemplate = "/uploadfile?userName={userName}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        LicenseInfo UploadOfflineLicenseResponseFile(UploadFile uploadfileinfo, string userName);

        /// <summary>
        /// forcedSync must be a literal the bool converter accepts, such as true or false.
        /// </summary>
        [OperationContract(Name = "UpdateLicenseInfo")]
        [WebInvoke(UriTemplate = "/updatelicenseinfo?userName={userName}&forcedSync={forcedSync}", Method = "GET")]
        bool UpdateLicenseInfo(string userName, bool forcedSync);

        /// <summary>
        /// Returns the users holding reserved floating seats for the given user's license.
        /// </summary>
        [OperationContract(Name = "GetFloatingUsersList")]
        [WebInvoke(UriTemplate = "/getfloatinguserslist?userName={userName}", Method = "GET")]
        List<ReservedSeatUserInfo> GetFloatingUsersList(string userName);

        /// <summary>
        /// Clears license information
        /// </summary>
        /// <returns>Returns status</returns>
        [OperationContract(Name = "ClearLicenseInfo")]
        [WebInvoke(UriTemplate = "/clearLicenseInfo?userName={userName}&licenseType={licenseType}", Method = "GET")]
        WAStatusCode ClearLicenseInfo(string userName, LicenseType licenseType);
    }
}
