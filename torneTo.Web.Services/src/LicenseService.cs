/*
 * Serves the licensing service contract by combining a licensing library object, LicenseRepository
 * lookups, an in-memory table of floating-seat users and a users file on disk. ValidateLicense
 * answers in a fixed order: a stakeholder shortcut, then node-lock and Azure checks through the
 * repository, then the library itself. When no license type results and the call is not from the
 * activation dialog, it falls back to stakeholder rights. Most library-based operations first call
 * DefineLicense, which sets the product definition and server URLs, and only then query status,
 * validate, sync, release or clear. Floating seats are counted per user in
 * Global.LicenseUserInstancesList, whose tuple holds the instance count, last UTC update, feature
 * codes and floating server URL. AddUserIntoFloatingList and UnRegisterFloatingLicense raise and
 * lower that count, and a new user is also appended to the file at Global.LicenseUsersListPath,
 * which CheckoutFloatingLicense trims through RemoveUserFromFloatingList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using System.ServiceModel.Activation;
using System.Net.Configuration;
using System.Net.Mail;
using Torrarix.LM;
using torneTo.Web.Services.Common;
using System.Threading.Tasks;
using System.Web;
using torneTo.Web.Common.Entities;
using torneTo.BAL;
using OperationResult = Torrarix.LM.OperationResult;
using OperationStatusTypes = Torrarix.LM.OperationStatusTypes;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Exceptions that leave an operation, such as the WebFaultException faults raised while
    /// uploading an offline response or a ProfileCount parse error in ValidateLicense, go to the
    /// ErrorHandler type named here, with fault contracts not enforced.
    /// </summary>
    [ErrorBehavior(ErrorHandlerType = typeof(ErrorHandler), EnforceFaultContract = false)]
    public class LicenseService : ILicenseService
    {
        #region Constants Definition

        /// <summary>
        /// Passed to DebugLogger.LogStart and LogEnd so that each method's entry and exit log lines
        /// carry this class name.
        /// </summary>
        const string CONST_CLASS_NAME = "LicenseService";

        /// <summary>
        /// Resolved through HttpContext.Current.Server.MapPath, so GetAllowedFeatures and
        /// GetAllFeatures need a live HTTP request. The same file supplies the trial list, the
        /// licensed list and the full feature list used for stakeholder filtering.
        /// </summary>
        const string CONST_MAPPING_FILE_REL_PATH = "~/bin/App_Data/ProductFeaturesMapping.xml";        
        /// <summary>
        /// Read by GetStakeHolderAllowedOperations with the reader's encrypted mode switched on,
        /// unlike the product mapping file, which is opened with the plain constructor.
        /// </summary>
        const string CONST_MAPPING_STAKE_HOLDER_FILE_REL_PATH = "~/bin/App_Data/StakeHolderFeaturesMapping.xml";

        const string CONST_MAPPING_STAKE_HOLDER_FILE_REL_PATH_DEBUG = "~/App_Data/StakeHolderFeaturesMapping.xml";

        const string CONST_STAKE_HOLDER_FILE_ENCRPT_KEY = "STAKE_HOLDER_FILE_ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Keys looked up in license.VendorDictionary. PlanId is copied as text. ProfileCount is
        /// parsed with Convert.ToInt16, so its value must be a whole number from -32768 to 32767:
        /// for example, "40000" throws OverflowException and "abc" throws FormatException.
        /// </summary>
        const string CONST_LICENSE_PLAN_ID = "PlanId";
        const string CONST_LICENSE_PROFILE_COUNT = "ProfileCount";

        /// <summary>
        /// {0} is filled with the result of ExtractServerIdentifierFromUrl, so a floating URL
        /// without an instances segment puts "Unknown Server" into the subject.
        /// </summary>
        const string CONST_FLOATING_LICENSE_EMAIL_SUBJECT = "Floating License Limit Reached on Floating Server {0}";
        /// <summary>
        /// HTML body filled by string.Format with, in order, the user name, the server identifier,
        /// the UTC time text and the seat count. The markup uses no literal braces, and this
        /// matters because string.Format reads any brace as a placeholder: any CSS block added here
        /// needs {{ and }}.
        /// </summary>
        const string CONST_FLOATING_LICENSE_EMAIL_CONTENT = @"
        <div style='font-family: Arial, sans-serif; font-size: 12pt; color: #333;'>
        <p>Dear Team,</p>
        <p>The following floating license server has reached its maximum seat limit.</p>
        <p><strong>Details:</strong></p>
        <ul style='margin-left: 20px;'>
        <li><strong>User Name:</strong> {0}</li>
        <li><strong>Server Identifier:</strong> {1}</li>
        <li><strong>Date & Time:</strong> {2}</li>
        <li><strong>Total Seats Acquired:</strong> {3}</li>
        <li><strong>Current Status:</strong> No additional licenses available</li>
        </ul>        
        <p><em>This notification is intended for internal use only.</em></p>
        </div>";

        /// <summary>
        /// A static list shared by all requests. The notification code builds a new list from it
        /// for each email instead of handing this instance to the send call.
        /// </summary>
        private static readonly List<string> CONST_FLOATING_LICENSE_EMAIL_RECIPIENTS = new List<string>{ @"alert@licensing-vendor.example" };

        #endregion

        #region Public Methods(ILicenseService)

        /// <summary>
        /// To validate license
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public LicenseInfo ValidateLicense(string userName, bool isStakeHolderLicense, bool isAzureLicense, bool isLicenseActivationDialog)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "ValidateLicense");          

            // One repository instance serves the node-lock and both Azure lookups below. The
            // library-based path further down does not use it.
            LicenseRepository licRepository = new LicenseRepository();

            torneTo.Web.Common.OperationResult operationResult = new torneTo.Web.Common.OperationResult(torneTo.Web.Common.OperationStatusTypes.Failed);

            // Start time in ticks, which are 100 ns units. Each return path subtracts this from
            // the current ticks and logs the difference.
            long lValidateLicenseTime = DateTime.Now.Ticks;

            LicenseInfo licInfo = new LicenseInfo();

            #region Stake Holder License Type Validation

            // Stakeholder requests never reach the license library or the repository. The answer
            // is built only from the stakeholder and product mapping files, with DaysLeft -1 and
            // LicenseValidated true. Outside this method's fallback, no other path sets
            // LicenseValidated in ValidateLicense.
            if (isStakeHolderLicense)
            {
                DebugLogger.LogInfo("isStakeHolderLicense is set to true");
                licInfo.DaysLeft = -1;
                licInfo.IsAllFloatingSeatReserved = false;
                licInfo.IsTrialExpired = false;
                licInfo.LicenseActivationFailedMessage = null;
                licInfo.LicenseValidated = true;
                licInfo.ProductActivated = true;
                licInfo.ProductDefined = true;
                licInfo.LicenseType = LicenseType.StakeHolder;
                // AllowedFeatures is filled only when GetStakeHolderAllowedOperations returned at
                // least one entry. An empty list, which is also what that method returns after a
                // read error, leaves AllowedFeatures as the LicenseInfo was constructed.
                licInfo.StakeHolderOperations = GetStakeHolderAllowedOperations();
                if (licInfo.StakeHolderOperations.Count > 0)
                {
                    licInfo.AllowedFeatures = GetStakeHolderAllowedFeatures(licInfo.StakeHolderOperations);
                }
                lValidateLicenseTime = DateTime.Now.Ticks - lValidateLicenseTime;
                // The tick difference is wrapped in a DateTime counted from year 1, and only its
                // minute, second and millisecond parts are printed. For a 1.5 s call the
                // 15,000,000 ticks read as 0 minute, 1 second, 500 millisecond.
                DebugLogger.LogInfo("Time taken to validate license is: " + (new DateTime(lValidateLicenseTime).Minute).ToString() + "minute " + (new DateTime(lValidateLicenseTime).Second).ToString() + "second " + (new DateTime(lValidateLicenseTime).Millisecond).ToString() + "millisecond.");
                DebugLogger.LogEnd(CONST_CLASS_NAME, "ValidateLicense");
                return licInfo;
            }
            #endregion

            #region NodeLocking License Type Validation
            // Global.NodeLockLicense switches on the repository-backed node-lock check. If that
            // lookup does not return Success, control falls through to the Azure and library
            // checks instead of returning.
            if (Global.NodeLockLicense)
            {
                operationResult = licRepository.GetLicenseStatus(userName);
                if (operationResult.OperationStatus == torneTo.Web.Common.OperationStatusTypes.Success)
                {
                    // The repository result's Tag carries the LicenseInfo, which is returned as
                    // is. A NodeLockingFloating type sets Global.NodeLockFloating, which makes
                    // GetFloatingUsersList add the repository's node-lock users.
                    // RemoveUsersFromNLFloatingList clears the flag again when the repository
                    // reports NotFound.
                    licInfo = operationResult.Tag as LicenseInfo;
                    if (licInfo.LicenseType == LicenseType.NodeLockingFloating)
                    {
                        Global.NodeLockFloating = true;
                    }
                    lValidateLicenseTime = DateTime.Now.Ticks - lValidateLicenseTime;
                    DebugLogger.LogInfo("Time taken to validate license is: " + (new DateTime(lValidateLicenseTime).Minute).ToString() + "minute " + (new DateTime(lValidateLicenseTime).Second).ToString() + "second " + (new DateTime(lValidateLicenseTime).Millisecond).ToString() + "millisecond.");
                    DebugLogger.LogEnd(CONST_CLASS_NAME, "ValidateLicense");
                    return licInfo;
                }
            }
            #endregion

            #region Copilot License Type Validation
            // With isAzureLicense set, the repository's Azure status is tried first. If that does
            // not succeed, the Azure standalone status below is tried. The library path runs only
            // when both lookups fail or the flag is false.
            if (isAzureLicense)
            {
                operationResult = licRepository.GetAzureLicenseStatus(userName);
                if (operationResult.OperationStatus == torneTo.Web.Common.OperationStatusTypes.Success)
                {
                    licInfo = operationResult.Tag as LicenseInfo;
                    lValidateLicenseTime = DateTime.Now.Ticks - lValidateLicenseTime;
                    DebugLogger.LogInfo("Time taken to validate license is: " + (new DateTime(lValidateLicenseTime).Minute).ToString() + "minute " + (new DateTime(lValidateLicenseTime).Second).ToString() + "second " + (new DateTime(lValidateLicenseTime).Millisecond).ToString() + "millisecond.");
                    DebugLogger.LogEnd(CONST_CLASS_NAME, "ValidateLicense");
                    return licInfo;
                }
            }
            #endregion

            #region Copilot Standalone License Type Validation

            // The second Azure lookup runs only when the first one returned no Success. Its
            // LicenseInfo is returned unchanged, like the first.
            if (isAzureLicense)
            {
                operationResult = licRepository.GetAzureCopilotStandAloneLicenseStatus(userName);
                if (operationResult.OperationStatus == torneTo.Web.Common.OperationStatusTypes.Success)
                {
                    licInfo = operationResult.Tag as LicenseInfo;
                    lValidateLicenseTime = DateTime.Now.Ticks - lValidateLicenseTime;
                    DebugLogger.LogInfo("Time taken to validate license is: " + (new DateTime(lValidateLicenseTime).Minute).ToString() + "minute " + (new DateTime(lValidateLicenseTime).Second).ToString() + "second " + (new DateTime(lValidateLicenseTime).Millisecond).ToString() + "millisecond.");
                    DebugLogger.LogEnd(CONST_CLASS_NAME, "ValidateLicense");
                    return licInfo;
                }
            }
            #endregion
            // From here the library object is used. DefineLicense must succeed before
            // GetLicenseStatus is asked. Passing an empty floating URL leaves
            // FloatingWebServiceUrl as the library object already holds it, and the NetworkNode
            // branch below reads that value.
            ILicense license = LicenseInvoker.License;
            OperationResult definitionResult = DefineLicense(license, userName, "");

            if (definitionResult.OperationStatus == OperationStatusTypes.Success)
            {
                bool isLicenseVerified = false;

                OperationResult result = license.GetLicenseStatus();
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    // For a floating (NetworkNode) license with a good status, the user is
                    // recorded in the seat table under the license's own floating URL. Each
                    // successful validation therefore raises that user's instance count by one,
                    // and UnRegisterFloatingLicense lowers it.
                    if (license.LicenseType == LicenseTypes.NetworkNode)
                    {
                        DebugLogger.LogInfo("LicenseService.ValidateLicense:: " + license.LicenseType.ToString() + " License Type has been found");

                        // The feature codes stored with a new seat-table entry come from this
                        // query as raw license codes, not through the mapping file.
                        OperationResult result1 = license.GetEnabledFeatures();
                        if (result1.OperationStatus == OperationStatusTypes.Success)
                        {
                            string[] features = result1.Tag as string[];
                            string licenseServerURL = license.FloatingWebServiceUrl.ToString();
                            if (features != null)
                            {
                                if (AddUserIntoFloatingList(userName, features.ToList<string>(), licenseServerURL))
                                {
                                    DebugLogger.LogInfo("LicenseService.ValidateLicense.AddUserIntoFloatingList:: Successfully added or updated user");
                                }
                            }
                        }
                    }
                    // Any Success from GetLicenseStatus counts as verified, even when the feature
                    // query or the seat recording above did not succeed.
                    isLicenseVerified = true;
                }

                if (isLicenseVerified)
                {
                    // Trial licenses get the mapping file's trial feature list. An expired trial
                    // reports LicenseType None, which lets the stakeholder fallback at the end of
                    // the method take over unless the call comes from the activation dialog.
                    if (license.LicenseType == LicenseTypes.Trial)
                    {
                        if (license.IsTrialLicenseExpired)
                        {
                            licInfo.ProductActivated = false;
                            licInfo.DaysLeft = -1;
                            licInfo.LicenseType = LicenseType.None;
                            licInfo.ProductDefined = true;
                            licInfo.IsTrialExpired = true;
                        }
                        else
                        {
                            licInfo.ProductActivated = true;
                            licInfo.DaysLeft = license.DaysLeftInExpiry;
                            licInfo.LicenseType = license.LicenseType;
                            licInfo.ProductDefined = true;
                            licInfo.AllowedFeatures = GetAllowedFeatures(true, license);
                           
                        }
                    }
                    else
                    {                     
                        //check if license is expired
                        if (license.DaysLeftInExpiry == -2)
                        {
                            // A DaysLeftInExpiry of -2 is the value this code treats as expired.
                            // The license type is still reported, but the product is marked not
                            // activated, DaysLeft becomes -1 and IsTrialExpired is set.
                            licInfo.ProductActivated = false;
                            licInfo.DaysLeft = -1;
                            licInfo.LicenseType = license.LicenseType;
                            licInfo.ProductDefined = true;
                            licInfo.IsTrialExpired = true;
                        }
                        else  //license not expired
                        {
                            licInfo.ProductActivated = true;
                            licInfo.DaysLeft = license.DaysLeftInExpiry;
                            licInfo.LicenseType = license.LicenseType;
                            licInfo.ProductDefined = true;
                            // Non-trial features are the license's enabled codes passed through
                            // the product mapping reader. The license's ServerIdentifier is copied
                            // only on this path.
                            licInfo.AllowedFeatures = GetAllowedFeatures(false, license);
                            licInfo.ServerIdentifier = license.ServerIdentifier;
                            // Vendor values are optional: PlanId and ProfileCount are copied only
                            // when their keys exist. A ProfileCount outside the Int16 range or not
                            // numeric throws out of ValidateLicense, because the method has no try
                            // block around this step.
                            if (license.VendorDictionary.Count > 0)
                            {
                                if (license.VendorDictionary.ContainsKey(CONST_LICENSE_PLAN_ID))
                                {
                                    licInfo.PlanId = license.VendorDictionary[CONST_LICENSE_PLAN_ID];
                                }
                                if (license.VendorDictionary.ContainsKey(CONST_LICENSE_PROFILE_COUNT))
                                {
                                    licInfo.ProfileCount = Convert.ToInt16(license.VendorDictionary[CONST_LICENSE_PROFILE_COUNT]);
                                }

                            }

                        }
                    }
                }
                else
                {
                    // When a floating license fails its status check, the reserved-seat flag and
                    // the library's failure message are passed back. The current holders in the
                    // seat table are logged by name. The reported type is the library's, so the
                    // stakeholder fallback does not replace this answer unless that type is None.
                    if (license.LicenseType == LicenseTypes.NetworkNode)
                    {
                        licInfo.ProductActivated = false;
                        licInfo.DaysLeft = license.DaysLeftInExpiry;
                        licInfo.LicenseType = license.LicenseType;
                        licInfo.IsAllFloatingSeatReserved = license.IsAllFloatingSeatReserved;
                        var seatReservedlog = string.Empty;
                        if(Global.LicenseUserInstancesList.Keys.Count > 0)
                        {
                            // Seat-table keys joined with ';', for example "user1;user2". An empty
                            // table logs an empty string.
                            seatReservedlog = string.Join(";", Global.LicenseUserInstancesList.Select(x => x.Key).ToArray());
                        }
                        licInfo.LicenseActivationFailedMessage = result.Message;
                        DebugLogger.LogInfo("LicenseService.ValidateLicense::License Validation Failed: Seat(s) Reserved by: " + seatReservedlog);
                        licInfo.ProductDefined = true;
                        licInfo.IsTrialExpired = false;

                        #region Notification Email Code

                        try
                        {
                            // A notification goes out only when every floating seat is reserved
                            // and the caller set isAzureLicense. On this path, that means both
                            // Azure repository lookups above did not return Success.
                            if ((licInfo.IsAllFloatingSeatReserved) && (isAzureLicense)) 
                            {
                                // The email is sent on a thread-pool task, so the request returns
                                // without waiting. Failures inside the task are logged there. The
                                // outer catch covers only errors raised while starting the task.
                                Task.Run(() =>
                                {
                                    try
                                    {
                                        var notificationDetails = new torneTo.Web.Common.EmailInfo();
                                        // The seat count is the number of users
                                        // GetFloatingUsersList reports for this user's floating
                                        // server at the moment the task runs, including any
                                        // node-lock floating users it appends.
                                        int seatsAcquired = GetFloatingUsersList(userName).Count;
                                        notificationDetails.EmailTo = new System.Collections.Generic.List<string>(CONST_FLOATING_LICENSE_EMAIL_RECIPIENTS);
                                        string serverIdentifier = ExtractServerIdentifierFromUrl(license.FloatingWebServiceUrl);
                                        notificationDetails.EmailSubject = string.Format(CONST_FLOATING_LICENSE_EMAIL_SUBJECT, serverIdentifier);
                                        // The placeholder order must match
                                        // CONST_FLOATING_LICENSE_EMAIL_CONTENT: user name, server
                                        // identifier, UTC time in yyyy-MM-dd HH:mm:ss form with "
                                        // UTC" appended, then seat count.
                                        notificationDetails.EmailContent = string.Format(CONST_FLOATING_LICENSE_EMAIL_CONTENT, userName, serverIdentifier, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " UTC", seatsAcquired);
                                        // EmailTo is a copy of the recipient constant, so this
                                        // check stops the send only when that constant list is
                                        // empty.
                                        if (notificationDetails.EmailTo.Count > 0)
                                        {
                                            var smtpServerDetails = BALCommon.SMTPServerSettings;
                                            // The send result is not inspected. The info log after
                                            // it is written whenever SendEmail returns without
                                            // throwing.
                                            var sendResult = CommonUtility.SendEmail(smtpServerDetails, notificationDetails.EmailTo, notificationDetails.EmailContent, notificationDetails.EmailSubject, null, null);                                           
                                            DebugLogger.LogInfo("LicenseService.ValidateLicense::License Validation Failed: Notification email sent to all reserved user");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLogger.LogError("LicenseService.ValidateLicense::License Validation Failed: Error while sending notification email to all reserved user. " + ex.Message);
                                    }
                                });
                            }
                        }
                        catch (Exception tex)
                        {
                            DebugLogger.LogError("LicenseService.ValidateLicense::License Validation Failed: Error while creating task to send notification email to all reserved user. " + tex.Message);
                        }
                        #endregion
                    }
                    else
                    {
                        // On a non-floating status failure, only an expired trial changes the type
                        // to None and sets the expiry fields. Any other failure returns the
                        // LicenseInfo with ProductDefined set and its other fields as constructed.
                        licInfo.ProductDefined = true;
                        if (license.IsTrialLicenseExpired)
                        {
                            licInfo.ProductActivated = false;
                            licInfo.DaysLeft = -1;
                            licInfo.LicenseType = LicenseType.None;
                            licInfo.IsTrialExpired = true;
                        }
                    }

                }
            }
            else
            {
                // DefineLicense did not succeed, for example because the user name was empty.
                // Nothing was asked of the library, and the None type lets the fallback below
                // apply.
                licInfo.ProductActivated = false;
                licInfo.DaysLeft = -1;
                licInfo.LicenseType = LicenseType.None;
                licInfo.ProductDefined = false;

                DebugLogger.LogError(definitionResult.Message);

            }

            // if (!isLicenseActivationDialog) && LicenseType is none default fallback to Stakeholder
            //  LCS license type is none for network license if no sub-node available
            if (!isLicenseActivationDialog && licInfo.LicenseType == LicenseType.None)
            {
                // The fields set here mirror the stakeholder block at the top of the method, so
                // the two must be kept in step when a LicenseInfo field is added.
                DebugLogger.LogDebug("LicenseService.ValidateLicense.isLicenseActivationDialog.False");
                licInfo.DaysLeft = -1;
                licInfo.IsAllFloatingSeatReserved = false;
                licInfo.IsTrialExpired = false;
                licInfo.LicenseActivationFailedMessage = null;
                licInfo.LicenseValidated = true;
                licInfo.ProductActivated = true;
                licInfo.ProductDefined = true;
                licInfo.LicenseType = LicenseType.StakeHolder;
                licInfo.StakeHolderOperations = GetStakeHolderAllowedOperations();
                if (licInfo.StakeHolderOperations.Count > 0)
                {
                    licInfo.AllowedFeatures = GetStakeHolderAllowedFeatures(licInfo.StakeHolderOperations);
                }
                lValidateLicenseTime = DateTime.Now.Ticks - lValidateLicenseTime;
                DebugLogger.LogInfo("Time taken to validate license is: " + (new DateTime(lValidateLicenseTime).Minute).ToString() + "minute " + (new DateTime(lValidateLicenseTime).Second).ToString() + "second " + (new DateTime(lValidateLicenseTime).Millisecond).ToString() + "millisecond.");
                DebugLogger.LogEnd(CONST_CLASS_NAME, "ValidateLicense");
                return licInfo;
            }

            lValidateLicenseTime = DateTime.Now.Ticks - lValidateLicenseTime;
            DebugLogger.LogInfo("Time taken to validate license is: " + (new DateTime(lValidateLicenseTime).Minute).ToString() + "minute " + (new DateTime(lValidateLicenseTime).Second).ToString() + "second " + (new DateTime(lValidateLicenseTime).Millisecond).ToString() + "millisecond.");

            // if (isLicenseActivationDialog) && LicenseType is none do nothing for license activation dialog not to show as we are using local licensing for on-prem
            DebugLogger.LogEnd(CONST_CLASS_NAME, "ValidateLicense");
            // Reached when a license type other than None was found, or when the activation dialog
            // asked and the type is None.
            return licInfo;
        }

        /// <summary>
        /// To activate license
        /// </summary>
        /// <param name="licenseType"></param>
        /// <param name="userName"></param>
        /// <param name="licenseServerURL"></param>
        /// <returns></returns>
        public LicenseInfo ActivateLicense(LicenseType licenseType, string userName, string licenseServerURL)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "ActivateLicense");
            long lValidateLicenseTime = DateTime.Now.Ticks;

            LicenseInfo licInfo = new LicenseInfo();
            ILicense license = LicenseInvoker.License;
            // The caller's licenseServerURL goes to DefineLicense. A URL that is not absolute http
            // or https fails the definition, and its message is returned without any validation
            // call.
            OperationResult definitionResult = DefineLicense(license, userName, licenseServerURL);
            if (definitionResult.OperationStatus == OperationStatusTypes.Success)
            {
                // For trial requests, an expired trial is reported as None. A trial the library
                // already holds is reported with LicenseValidated false, because no new validation
                // runs. Otherwise the library is asked to validate a trial with empty key, user
                // and serial values.
                if (licenseType == LicenseType.Trial)
                {
                    if (license.IsTrialLicenseExpired)
                    {
                        licInfo.ProductActivated = false;
                        licInfo.LicenseValidated = false;
                        licInfo.DaysLeft = -1;
                        licInfo.LicenseType = LicenseType.None;
                        licInfo.ProductDefined = true;
                        licInfo.IsTrialExpired = true;
                    }
                    else if (license.IsAlreadyRegistered && license.LicenseType == LicenseTypes.Trial)
                    {
                        licInfo.ProductActivated = true;
                        licInfo.LicenseValidated = false;
                        licInfo.ProductDefined = true;
                        licInfo.DaysLeft = license.DaysLeftInExpiry;
                        licInfo.LicenseType = LicenseType.Trial;
                        licInfo.ProductDefined = true;
                        licInfo.IsTrialExpired = false;
                        licInfo.AllowedFeatures = GetAllowedFeatures(true, license);
                    }
                    else
                    {
                        OperationResult result = license.ValidateLicense(LicenseTypes.Trial, String.Empty, String.Empty, String.Empty);
                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            licInfo.ProductActivated = true;
                            licInfo.LicenseValidated = true;
                           
                            licInfo.DaysLeft = license.DaysLeftInExpiry;
                            licInfo.LicenseType = LicenseType.Trial;
                            licInfo.ProductDefined = true;
                            licInfo.IsTrialExpired = false;
                            licInfo.AllowedFeatures = GetAllowedFeatures(true, license);
                            DebugLogger.LogInfo("Trial Activated Successfully");
                        }
                        else
                        {
                            licInfo.ProductActivated = false;
                            licInfo.LicenseValidated = false;
                            licInfo.DaysLeft = license.DaysLeftInExpiry;
                            licInfo.LicenseType = LicenseType.None;
                            licInfo.ProductDefined = true;
                            licInfo.IsTrialExpired = false;
                            licInfo.LicenseActivationFailedMessage = result.Message;
                            DebugLogger.LogError("Failed to activated trial license because: " + result.Message);
                        }
                    }
                }
                else
                {
                    //License File generation
                    string key = HttpContext.Current.Request.Headers["lickey"];
                    // For non-trial types, the key comes from the "lickey" request header, not the
                    // URL, and is decrypted with CryptorEngine before use. The motherboard serial
                    // read through WMI is passed along as the hardware value.
                    string strKey = CryptorEngine.Decrypt(key, true);
                    string motherBoardSerial = GetMotherBoardSerial();

                    OperationResult result = null;
                    // Only StandAlone and NetworkNode are validated here. Any other non-trial type
                    // leaves result null, so the LicenseInfo is returned as constructed and
                    // nothing is logged.
                    if (licenseType == LicenseType.StandAlone)
                    {
                        result = license.ValidateLicense(LicenseTypes.StandAlone, strKey, userName, motherBoardSerial);
                        DebugLogger.LogDebug("Validating the license for stand alone license");
                    }
                    else if (licenseType == LicenseType.NetworkNode)
                    {
                        result = license.ValidateLicense(LicenseTypes.NetworkNode, strKey, userName, motherBoardSerial);
                        DebugLogger.LogDebug("Validating the license for network license");
                    }
                    if (result != null)
                    {
                        if (result.OperationStatus == OperationStatusTypes.Success)
                        {
                            //check if license is expired
                            if (license.DaysLeftInExpiry == -2)
                            {
                                // The library can report Success for a key whose term has ended. A
                                // DaysLeftInExpiry of -2 turns that into a failed activation for
                                // the caller, with the type the library holds.
                                licInfo.ProductActivated = false;
                                licInfo.LicenseValidated = false;
                                licInfo.DaysLeft = licInfo.DaysLeft;
                                licInfo.LicenseType = license.LicenseType;
                                licInfo.ProductDefined = true;
                                licInfo.LicenseActivationFailedMessage = "Key is expired.";
                            }
                            else  //license not expired
                            {
                                licInfo.ProductActivated = true;
                                licInfo.LicenseValidated = true;
                                licInfo.DaysLeft = license.DaysLeftInExpiry;
                                if (licenseType == LicenseType.StandAlone)
                                {
                                    licInfo.LicenseType = LicenseType.StandAlone;
                                }
                                else if (licenseType == LicenseType.NetworkNode)
                                {
                                    // A floating activation enters the user in the seat table
                                    // under the URL the caller supplied. GetFloatingUsersList
                                    // later groups users by that same URL.
                                    licInfo.LicenseType = LicenseType.NetworkNode;
                                    OperationResult result1 = license.GetEnabledFeatures();
                                    if (result1.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        string[] features = result1.Tag as string[];
                                        if (features != null)
                                        {
                                            if (AddUserIntoFloatingList(userName, features.ToList<string>(), licenseServerURL))
                                            {
                                                DebugLogger.LogInfo("LicenseService.ActivateLicense::AddUserIntoFloatingList:: Sucessfully added or updated user");
                                            }
                                        }
                                    }
                                }

                                licInfo.ProductDefined = true;
                                licInfo.IsTrialExpired = license.IsTrialLicenseExpired;
                                licInfo.AllowedFeatures = GetAllowedFeatures(false, license);
                                licInfo.ServerIdentifier = license.ServerIdentifier;
                                if (license.VendorDictionary.Count > 0)
                                {
                                    if (license.VendorDictionary.ContainsKey(CONST_LICENSE_PLAN_ID))
                                    {
                                        licInfo.PlanId = license.VendorDictionary[CONST_LICENSE_PLAN_ID];
                                    }
                                    if (license.VendorDictionary.ContainsKey(CONST_LICENSE_PROFILE_COUNT))
                                    {
                                        licInfo.ProfileCount = Convert.ToInt16(license.VendorDictionary[CONST_LICENSE_PROFILE_COUNT]);
                                    }

                                }
                            }
                        }
                        else
                        {
                            // A failed validation returns the library message and the
                            // reserved-seat flag. The reported type is whatever the library holds,
                            // not the type that was requested.
                            licInfo.ProductActivated = false;
                            licInfo.LicenseValidated = false;
                            licInfo.DaysLeft = licInfo.DaysLeft;
                            licInfo.LicenseType = license.LicenseType;
                            licInfo.ProductDefined = true;
                            licInfo.IsTrialExpired = license.IsTrialLicenseExpired;
                            licInfo.LicenseActivationFailedMessage = result.Message;
                            licInfo.IsAllFloatingSeatReserved = license.IsAllFloatingSeatReserved;
                        }
                        if (!string.IsNullOrEmpty(result.Message))
                        {
                            DebugLogger.LogError(result.Message);
                        }
                    }
                }
            }
            else
            {
                licInfo.ProductActivated = false;
                licInfo.LicenseValidated = false;
                licInfo.DaysLeft = -1;
                // On a definition failure, a NetworkNode request still reports NetworkNode, while
                // every other request reports None, and the definition message is returned as the
                // failure text.
                if (licenseType == LicenseType.NetworkNode)
                {
                    licInfo.LicenseType = LicenseType.NetworkNode;
                }
                else
                {
                    licInfo.LicenseType = LicenseType.None;
                }
                licInfo.ProductDefined = false;
                licInfo.LicenseActivationFailedMessage = definitionResult.Message;
                DebugLogger.LogError(definitionResult.Message);
            }

            lValidateLicenseTime = DateTime.Now.Ticks - lValidateLicenseTime;
            // The elapsed time is read the same way as in ValidateLicense, but only minutes and
            // seconds are printed.
            DebugLogger.LogInfo("Time taken to activate license is: " + (new DateTime(lValidateLicenseTime).Minute).ToString() + "mins and " + (new DateTime(lValidateLicenseTime).Second).ToString() + "secs.");
            DebugLogger.LogEnd(CONST_CLASS_NAME, "ActivateLicense");
            return licInfo;
        }

        /// <summary>
        /// To unregister floating license
        /// </summary>
        /// <param name="licenseType">license type</param>
        /// <param name="userName">domain\user</param>
        /// <returns></returns>
        public bool UnRegisterFloatingLicense(LicenseType licenseType, string userName)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "UnRegisterFloatingLicense");
            bool checkoutStatus = false;
            try
            {
                DebugLogger.LogInfo(string.Format("licenseType: {0}",licenseType));
                // Only NetworkNode and NodeLockingFloating are handled. Any other type returns
                // false without a library or repository call.
                switch (licenseType)
                {
                    case LicenseType.NetworkNode:
                        // Each open instance of a floating user holds one count. For example, a
                        // count of 3 becomes 2, the entry is stored with a fresh UTC time and true
                        // is returned with no library call. A count of 1 drops the entry and
                        // releases the seat through CheckoutFloatingLicense.
                        if (Global.LicenseUserInstancesList.ContainsKey(userName))
                        {
                            var val = Global.LicenseUserInstancesList[userName];
                            var instanceCount = val.Item1 - 1;
                            if (instanceCount >= 1)
                            {
                                Tuple<int, DateTime, List<string>, string> newTuple = new Tuple<int, DateTime, List<string>, string>(instanceCount, DateTime.UtcNow, val.Item3, val.Item4);
                                Global.LicenseUserInstancesList[userName] = newTuple;
                                if (instanceCount != 0)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                Global.LicenseUserInstancesList.Remove(userName);
                            }
                        }
                        // Reached when the user had no table entry or its last instance was just
                        // removed. The library release then decides the result.
                        checkoutStatus = CheckoutFloatingLicense(userName);
                        break;
                    case LicenseType.NodeLockingFloating:
                        LicenseRepository licRepository = new LicenseRepository();
                        // Node-lock floating seats are released through the repository, not
                        // through the library object.
                        checkoutStatus = licRepository.UnRegisterFloatingLicense(LicenseType.NodeLockingFloating, userName);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any error, including one from reading the users file during checkout, is logged
                // and reported as false.
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "UnRegisterFloatingLicense");
            return checkoutStatus;
        }        

        /// <summary>
        /// To generate offline license request file
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public Stream GenerateOfflineLicenseRequestFile(string userName)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "GenerateOfflineLicenseRequestFile");
            OperationResult result = null;
            Stream fileStream = null;

            try
            {
                //License File generation
                string key = HttpContext.Current.Request.Headers["lickey"];
                string licenseKey = CryptorEngine.Decrypt(key, true);
                string motherBoardSerial = GetMotherBoardSerial();
                long lValidateLicenseTime = DateTime.Now.Ticks;
                string fileName = Path.GetFileName(userName) + lValidateLicenseTime.ToString() + ".bin";
                string filePath = Path.GetTempPath() + fileName;
                ILicense license = LicenseInvoker.License;
                ProductDefinition productDefinition = LicenseUtility.GetProductDefinition(userName);

                Uri uri;
                // The offline request uses the same fixed device-services endpoint as
                // DefineLicense. It is set here directly because this method calls DefineProduct
                // itself rather than going through DefineLicense.
                string Server = "https://licensing-vendor.example:443/deviceservices";
                if (Uri.TryCreate(Server, UriKind.Absolute, out uri))
                {
                    license.ServerWebServiceUrl = uri;
                }
                license.DefineProduct(productDefinition);

                // The library writes the request file to filePath, and the Success status decides
                // whether that file is read back.
                result = license.CreateOfflineActivationKey(productDefinition, license.ServerWebServiceUrl, licenseKey, userName, motherBoardSerial, String.Empty, filePath);
                if(result.OperationStatus == OperationStatusTypes.Success && result != null)
                {
                    // The file is copied into memory and rewound to position 0 so that the
                    // response stream is read from its start. Any failure before this point leaves
                    // the method returning null.
                    fileStream = new MemoryStream();
                    using (Stream source = File.OpenRead(filePath))
                    {
                        source.CopyTo(fileStream);
                    }
                    fileStream.Position = 0;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "GenerateOfflineLicenseRequestFile");
            return fileStream;
        }

        /// <summary>
        /// To upload offline license request file (used for air gap environment)
        /// </summary>
        /// <param name="uploadfileinfo"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public LicenseInfo UploadOfflineLicenseResponseFile(torneTo.Web.Common.Entities.UploadFile uploadfileinfo, string userName)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "UploadOfflineLicenseResponseFile");
            LicenseInfo licInfo = new LicenseInfo();
            try
            {
                // A missing user name is reported as a fault carrying WAStatusCode.NoUserFound
                // with HTTP 500, before any file is written.
                if (string.IsNullOrEmpty(userName))
                {
                    ExceptionDetails ed = new ExceptionDetails();
                    ed.Status = (int)WAStatusCode.NoUserFound;   // "No user found!"
                    var ex = new WebFaultException<ExceptionDetails>(ed, System.Net.HttpStatusCode.InternalServerError);
                    throw ex;
                }

                long lFileName = DateTime.Now.Ticks;
                // The temp name is the uploaded file's name with any directory part dropped, then
                // the ticks and ".bin". For example, "resp.bin" with ticks 5000 gives
                // "resp.bin5000.bin".
                string fileName = Path.GetFileName(uploadfileinfo.FileName) + lFileName.ToString() + ".bin";
                string filePath = Path.GetTempPath() + fileName;

                OperationResult result = null;
                ILicense license = LicenseInvoker.License;
                OperationResult definitionResult = DefineLicense(license, userName, "");

                if (definitionResult.OperationStatus == OperationStatusTypes.Success)
                {
                    //Check if user is already registered over network node license 
                    //If true then license file shouldn't have impact on other floating sessions
                    //Implementing this valdiation here because: in versions 21.4.x and below - if any user applied stand alone license file(.bin) while has session over floating license. The session went out of control and throws multiple errors.
                    OperationResult operationResult = license.IsUserRegistered(userName);
                    // The upload proceeds when IsUserRegistered succeeds or when its Tag holds
                    // NetworkNode. Otherwise a CommonLicenseNotActivatingError fault is raised
                    // before the uploaded bytes are saved.
                    if (operationResult.OperationStatus != OperationStatusTypes.Success && (LicenseType)operationResult.Tag != LicenseType.NetworkNode)
                    {
                        ExceptionDetails ed = new ExceptionDetails();
                        ed.Status = (int)WAStatusCode.CommonLicenseNotActivatingError; //"License is not activated due to some reason. Please check error log!"
                        var ex = new WebFaultException<ExceptionDetails>(ed, System.Net.HttpStatusCode.InternalServerError);
                        throw ex;
                    }

                    byte[] buffer = uploadfileinfo.FileData;
                    // The bytes are written to disk first because the library receives the
                    // response through a file path in OfflineFileSaveLocation. A failed write is
                    // reported as OfflineFileNotSaved.
                    bool fileSaved = ConvertByteArrayToFile(filePath, buffer);
                    if (fileSaved)
                    {
                        result = license.OfflineFileSaveLocation(filePath);
                        if (result.OperationStatus == OperationStatusTypes.Success & result!=null)
                        {
                            OperationResult result1 = license.GetLicenseStatus();
                            if (result1 != null)
                            {
                                if (result1.OperationStatus == OperationStatusTypes.Success)
                                {
                                    // Only a floating license is accepted from a response file.
                                    // Any other type with a good status is reported as
                                    // ResponseFileVerificationFailed. A failed feature query
                                    // returns the LicenseInfo as constructed, without a fault.
                                    if (license.LicenseType == LicenseTypes.NetworkNode)
                                    {
                                        OperationResult result2 = license.GetEnabledFeatures();
                                        if (result2.OperationStatus == OperationStatusTypes.Success)
                                        {
                                            string[] features = result2.Tag as string[];
                                            if (features != null)
                                            {
                                                //check if license is expired
                                                if (license.DaysLeftInExpiry == -2)
                                                {
                                                    // This uses the same -2 expiry rule as
                                                    // ValidateLicense, but an expired floating response
                                                    // is still returned to the client rather than raised
                                                    // as a fault.
                                                    licInfo.ProductActivated = false;
                                                    licInfo.DaysLeft = -1;
                                                    licInfo.LicenseType = license.LicenseType;
                                                    licInfo.ProductDefined = true;
                                                    licInfo.IsTrialExpired = true;
                                                }
                                                else  //license not expired
                                                {
                                                    licInfo.ProductActivated = true;
                                                    licInfo.DaysLeft = license.DaysLeftInExpiry;
                                                    licInfo.LicenseType = license.LicenseType;
                                                    licInfo.ProductDefined = true;
                                                    licInfo.AllowedFeatures = GetAllowedFeatures(false, license);
                                                }
                                            }
                                            else
                                            {
                                                DebugLogger.LogWarn("No feature(s) has been found");
                                                ExceptionDetails ed = new ExceptionDetails();
                                                ed.Status = (int)WAStatusCode.NoLicenseFeaturesFound; //"Response file verification failed, due to invalid license feature(s)."
                                                var ex = new WebFaultException<ExceptionDetails>(ed, System.Net.HttpStatusCode.InternalServerError);
                                                throw ex;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DebugLogger.LogWarn(result1.Message);
                                        ExceptionDetails ed = new ExceptionDetails();
                                        ed.Status = (int)WAStatusCode.ResponseFileVerificationFailed; //"Response file verification failed.";
                                        ed.Details = result1.Message;
                                        var ex = new WebFaultException<ExceptionDetails>(ed, System.Net.HttpStatusCode.InternalServerError);
                                        throw ex;
                                    }
                                }
                                else
                                {
                                    DebugLogger.LogWarn(result1.Message);
                                    ExceptionDetails ed = new ExceptionDetails();
                                    ed.Status = (int)WAStatusCode.ResponseFileVerificationFailed; //"Response file verification failed.";
                                    ed.Details = result1.Message;
                                    var ex = new WebFaultException<ExceptionDetails>(ed, System.Net.HttpStatusCode.InternalServerError);
                                    throw ex;
                                }
                            }
                        }
                        else
                        {
                            ExceptionDetails ed = new ExceptionDetails();
                            ed.Status = (int)WAStatusCode.OfflineFileNotSaved; //"Response file not found due to some reasons.";
                            var ex = new WebFaultException<ExceptionDetails>(ed, System.Net.HttpStatusCode.InternalServerError);
                            throw ex;
                        }
                    }
                    else
                    {
                        ExceptionDetails ed = new ExceptionDetails();
                        ed.Status = (int)WAStatusCode.OfflineFileNotSaved; //"Response file not found due to some reasons.";
                        var ex = new WebFaultException<ExceptionDetails>(ed, System.Net.HttpStatusCode.InternalServerError);
                        throw ex;
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> webEx)
            {
                // Faults raised above are rethrown so that their status code and details reach the
                // client. Any other exception is only logged, and an empty LicenseInfo is
                // returned.
                throw webEx;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "UploadOfflineLicenseResponseFile");
            return licInfo;
        }

        /// <summary>
        /// To update license info
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="forcedSync"></param>
        /// <returns></returns>
        public bool UpdateLicenseInfo(string userName, bool forcedSync)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "UpdateLicenseInfo");
            DebugLogger.LogInfo("Acquiring updated license info for the user: " + userName);
            bool syncStatus = false;
            try
            {
                ILicense license = LicenseInvoker.License;
                OperationResult definitionResult = DefineLicense(license, userName, "");
                if (definitionResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // forcedSync is passed to SyncData unchanged. True is returned only when
                    // DefineLicense and the sync both succeed; a null sync result or any exception
                    // counts as failure.
                    OperationResult syncOperation = license.SyncData(forcedSync);
                    if (syncOperation != null)
                    {
                        if (syncOperation.OperationStatus == OperationStatusTypes.Success)
                        {
                            DebugLogger.LogInfo(syncOperation.Message);
                            syncStatus = true;
                        }
                        else
                        {
                            DebugLogger.LogWarn(syncOperation.Message);
                        }
                    }
                }
                else
                {
                    DebugLogger.LogWarn("Please define product defination.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "UpdateLicenseInfo");
            return syncStatus;
        }

        /// <summary>
        /// To get user name on license
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public List<ReservedSeatUserInfo> GetFloatingUsersList(string userName)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "GetFloatingUsersList");
            List<ReservedSeatUserInfo> lstusers = new List<ReservedSeatUserInfo>();
            torneTo.Web.Common.OperationResult operationResult = null;
            try
            {
                // An empty seat table skips the URL lookup and the grouping entirely, leaving only
                // node-lock floating users, if any.
                if (Global.LicenseUserInstancesList.Count > 0)
                {
                    string licenseServerURL = string.Empty;
                    // The user's own entry supplies the floating server URL. Without one, the
                    // library is asked with the lower-cased name whether the user is registered,
                    // and its FloatingWebServiceUrl is used. The table lookup itself uses the name
                    // as given.
                    if (Global.LicenseUserInstancesList.ContainsKey(userName))
                    {
                        var val = Global.LicenseUserInstancesList[userName];
                        licenseServerURL = val.Item4;
                    }
                    if (string.IsNullOrEmpty(licenseServerURL))
                    {
                        //Get netwrok node license server URL for input User
                        ILicense license = LicenseInvoker.License;
                        OperationResult definitionResult = DefineLicense(license, userName.ToLower(), "");
                        OperationResult result = license.IsUserRegistered(userName.ToLower());
                        if (result.OperationStatus == OperationStatusTypes.Success && !string.IsNullOrEmpty(license.FloatingWebServiceUrl.ToString()))
                        {
                            licenseServerURL = license.FloatingWebServiceUrl.ToString();
                        }
                    }
                    // Users are grouped by exact URL text. For example, with alice and carol on
                    // urlA and bob on urlB, asking for alice gives Sno 1 alice and Sno 2 carol, in
                    // the table's enumeration order.
                    int currentCount = 1;
                    foreach (KeyValuePair<string, Tuple<int, DateTime, List<string>, string>> kvp in Global.LicenseUserInstancesList)
                    {
                        var val = Global.LicenseUserInstancesList[kvp.Key];
                        if (String.Compare(val.Item4, licenseServerURL, StringComparison.CurrentCulture) == 0)
                        {
                            ReservedSeatUserInfo user = new ReservedSeatUserInfo()
                            {
                                Sno = currentCount,
                                Name = kvp.Key,
                                Elapsed_Time = val.Item2.ToString(),
                            };
                            lstusers.Add(user);
                            currentCount += 1;
                        }
                    }
                }
                // Node-lock floating users are appended after the table's users, with numbering
                // that restarts at 1, so Sno values can repeat in the combined list.
                if (Global.NodeLockFloating)
                {
                    LicenseRepository licRepository = new LicenseRepository();
                    operationResult = licRepository.GetNodeLockFloatingUsersList();
                    if (operationResult.OperationStatus == torneTo.Web.Common.OperationStatusTypes.Success)
                    {
                        List<NodeLockFloatingInfo> nlLicenseInfo = operationResult.Tag as List<NodeLockFloatingInfo>;
                        int currentCount = 1;
                        foreach (NodeLockFloatingInfo nlUser in nlLicenseInfo)
                        {
                            ReservedSeatUserInfo user = new ReservedSeatUserInfo()
                            {
                                Sno = currentCount,
                                Name = nlUser.UserName,
                                Elapsed_Time = nlUser.LastAccessDateTime.ToString(),
                            };
                            lstusers.Add(user);
                            currentCount += 1;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any error returns the users gathered up to that point.
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "GetFloatingUsersList");
            return lstusers;
        }

        /// <summary>
        /// To clear license
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public WAStatusCode ClearLicenseInfo(string userName, LicenseType licenseType)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "ClearLicenseInfo");
            // Both values start as failures, so any path that skips ClearLicense reports
            // CommonLicenseClearingError.
            WAStatusCode clearLicenseStatus = WAStatusCode.CommonLicenseClearingError;
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            bool isCheckOutStatus = true;
            try
            {
                // For floating licenses, the user's seat entry is dropped whatever its instance
                // count, and the seat is then released. A failed release blocks the clear below.
                if (licenseType == LicenseType.NetworkNode)
                {
                    //Remove Successfully checked-in users
                    //for Floating- Seat(s) Reserved by: "only remaing checkin users will display... all other users will be logout via clear license."
                    if (Global.LicenseUserInstancesList.ContainsKey(userName))
                    {
                        Global.LicenseUserInstancesList.Remove(userName);
                    }
                    //clear license will not remove any user until not checkedin . Let check the status of user and cleaing required license
                    if (!CheckoutFloatingLicense(userName))
                    {
                        isCheckOutStatus = false;
                    }
                }
                ILicense license = LicenseInvoker.License;
                OperationResult definitionResult = DefineLicense(license, userName, "");
                if (definitionResult.OperationStatus == OperationStatusTypes.Success && isCheckOutStatus)
                {
                    // ClearLicense runs only after a successful definition and, for NetworkNode, a
                    // successful release. Other license types go straight from definition to
                    // clear.
                    result = license.ClearLicense(userName);
                }
                else
                {
                    DebugLogger.LogError("Please define product defination OR License is not in checkout state.");
                }
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    clearLicenseStatus = WAStatusCode.Successful; //"License has been cleared successfully!";
                }
                else
                {
                    DebugLogger.LogError(result.Message);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
            }
            DebugLogger.LogInfo("clearLicenseStatus: " + clearLicenseStatus.ToString());
            DebugLogger.LogEnd(CONST_CLASS_NAME, "ClearLicenseInfo");
            return clearLicenseStatus;
        }

        /// <summary>
        /// To remove user from license user list
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool RemoveUserFromFloatingList(string userName)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "RemoveUserFromFloatingList");
            // Each line of the users file has the form "name|features". The first line whose name
            // part equals userName is the one removed, compared case-sensitively in the current
            // culture. A missing file makes ReadAllLines throw to the caller, because this read is
            // outside any try block.
            IEnumerable<string> lines = File.ReadAllLines(Global.LicenseUsersListPath);
            var lineNumber = 0;
            var isExists = false;
            foreach (var line in lines)
            {
                try
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        string[] user = line.Split('|');
                        if (user.Length == 0)
                        {
                            continue;
                        }
                        else if (String.Compare(user[0], userName, StringComparison.CurrentCulture) == 0)
                        {
                            isExists = true;
                            break;
                        }
                    }
                    // lineNumber counts every line before the match, empty lines included, so it
                    // equals the match's index in the file. With lines "a|x", "" and "b|y" and
                    // user "b", it ends at 2.
                    lineNumber++;
                }
                catch (Exception ex)
                {
                    torneTo.Web.Common.DebugLogger.LogError(ex);
                }
            }
            if (isExists)
            {
                try
                {
                    // The file is read again, the line at the found index is removed and the whole
                    // file is rewritten. On success the method returns before its end log.
                    List<string> list = new List<string>(File.ReadAllLines(Global.LicenseUsersListPath));
                    if (list.Count > 0)
                    {
                        list.RemoveAt(lineNumber);
                        File.WriteAllLines(Global.LicenseUsersListPath, list.ToArray());
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    torneTo.Web.Common.DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "RemoveUserFromFloatingList");
            return false;
        }

        #region Node Locking License Operations

        /// <summary>
        /// To update last access time for floating seats in node locking environment 
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool UpdateNLFloatingAccessTime(string userName)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "UpdateNLFloatingAccessTime");
            LicenseRepository licRepository = new LicenseRepository();
            // The repository updates the user's last access time, and its flag is returned
            // unchanged.
            bool checkoutStatus = licRepository.UpdateNLFloatingAccessTime(userName);
            DebugLogger.LogEnd(CONST_CLASS_NAME, "UpdateNLFloatingAccessTime");
            return checkoutStatus;
        }

        /// <summary>
        /// To remove users from node locking floating list after timeout
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public torneTo.Web.Common.OperationResult RemoveUsersFromNLFloatingList(String timeOut)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "RemoveUserFromNLFloatingList");
            LicenseRepository licRepository = new LicenseRepository();
            // timeOut is passed to the repository as text. A NotFound result clears
            // Global.NodeLockFloating, so GetFloatingUsersList stops querying node-lock users
            // until ValidateLicense sets the flag again.
            torneTo.Web.Common.OperationResult operationResult = licRepository.RemoveUsersFromNLFloatingList(timeOut);
            if (operationResult.OperationStatus == torneTo.Web.Common.OperationStatusTypes.NotFound)
            {
                DebugLogger.LogInfo(operationResult.Message);
                Global.NodeLockFloating = false;
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "RemoveUserFromNLFloatingList");
            return operationResult;
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// To get allowed features
        /// </summary>
        /// <param name="isTrial"></param>
        /// <param name="license"></param>
        /// <returns></returns>
        private List<string> GetAllowedFeatures(bool isTrial, ILicense license)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "GetAllowedFeatures");
            List<string> allowedFeaturesCodes = new List<string>();
            // Trial requests get the mapping file's trial list whatever the license holds.
            // Otherwise the license's enabled codes go through the same reader. A null license, a
            // failed feature query or a null feature array gives an empty list.
            if (isTrial)
            {
                string fileName = System.Web.HttpContext.Current.Server.MapPath(CONST_MAPPING_FILE_REL_PATH);
                ProductFeaturesMappingReader mappingReader = new ProductFeaturesMappingReader(fileName);
                allowedFeaturesCodes.AddRange(mappingReader.GetAllowedFeatures(true));
            }
            else
            {
                if (license != null)
                {
                    OperationResult opResult = license.GetEnabledFeatures();
                    if (opResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        string[] features = opResult.Tag as string[];
                        if (features != null)
                        {
                            string fileName = System.Web.HttpContext.Current.Server.MapPath(CONST_MAPPING_FILE_REL_PATH);
                            ProductFeaturesMappingReader mappingReader = new ProductFeaturesMappingReader(fileName);
                            allowedFeaturesCodes.AddRange(mappingReader.GetAllowedFeatures(false, features.ToList()));
                        }
                    }
                }
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "GetAllowedFeatures");
            return allowedFeaturesCodes;
        }

        /// <summary>
        /// To get stake holder allowed operations
        /// </summary>
        /// <returns></returns>
        private List<StakeHolderFeaturesAndOperations> GetStakeHolderAllowedOperations()
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "GetStakeHolderAllowedOperations");
            List<StakeHolderFeaturesAndOperations> listOfStakeHolderFeaturesAndOperations = new List<StakeHolderFeaturesAndOperations>();
            try
            {

                List<string> lstAllowedFeatures = new List<string>();
                Dictionary<string, bool> dicOperationsInfo = new Dictionary<string, bool>();
                string sFileName = string.Empty;

                sFileName = System.Web.HttpContext.Current.Server.MapPath(CONST_MAPPING_STAKE_HOLDER_FILE_REL_PATH);

                // The stakeholder file is opened in the reader's encrypted mode with the class
                // key. GetAllowedFeatures(true) gives the feature names, and
                // GetStakeHolderOperationsList gives operation names, each with an allowed flag.
                ProductFeaturesMappingReader mappingReader = new ProductFeaturesMappingReader(sFileName, true, CONST_STAKE_HOLDER_FILE_ENCRPT_KEY);
                lstAllowedFeatures.AddRange(mappingReader.GetAllowedFeatures(true));
                dicOperationsInfo = mappingReader.GetStakeHolderOperationsList();

                if (lstAllowedFeatures.Count > 0)
                {
                    foreach (string allowedfeature in lstAllowedFeatures)
                    {
                        StakeHolderFeaturesAndOperations objStakeHolderFeaturesAndOperations = new StakeHolderFeaturesAndOperations();
                        objStakeHolderFeaturesAndOperations.FeatureName = allowedfeature;
                        // Operations are matched to a feature by name prefix and split on their
                        // flag. For example, feature "Reports" with {"Reports.View": true,
                        // "Reports.Edit": false, "Plans.View": true} gets allowed ["Reports.View"]
                        // and not allowed ["Reports.Edit"]. Because the match is by prefix, a key
                        // can match several features.
                        List<string> lstActivateOperations = dicOperationsInfo.Where(x => x.Value && x.Key.StartsWith(allowedfeature)).Select(x => x.Key).ToList();
                        List<string> lstDeactivateOperations = dicOperationsInfo.Where(x => !x.Value && x.Key.StartsWith(allowedfeature)).Select(x => x.Key).ToList();
                        objStakeHolderFeaturesAndOperations.AllowedFeatures = lstActivateOperations;
                        objStakeHolderFeaturesAndOperations.NotAllowedFeatures = lstDeactivateOperations;
                        listOfStakeHolderFeaturesAndOperations.Add(objStakeHolderFeaturesAndOperations);
                    }
                }
            }
            catch (Exception ex)
            {
                // A read or parse error is logged and the list gathered so far is returned, which
                // is empty when the error comes from reading the file. An empty result makes
                // ValidateLicense skip AllowedFeatures.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(CONST_CLASS_NAME, "GetStakeHolderAllowedOperations");
            return listOfStakeHolderFeaturesAndOperations;
        }

        /// <summary>
        /// Keeps the stakeholder feature names that also appear in the full product list from
        /// GetAllFeatures, in stakeholder order, using exact case-sensitive matching. The product
        /// mapping file is read once per call, and an empty input returns an empty list.
        /// </summary>
        private List<string> GetStakeHolderAllowedFeatures(List<StakeHolderFeaturesAndOperations> lstStakeHolderFeaturesAndOperations)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "GetStakeHolderAllowedFeatures");
            List<string> lstAllowedFeatures = new List<string>();
            List<string> lstAllFeatures = GetAllFeatures();
            foreach (StakeHolderFeaturesAndOperations item in lstStakeHolderFeaturesAndOperations)
            {
                if (lstAllFeatures.Any(x => x.Equals(item.FeatureName)))
                {
                    lstAllowedFeatures.Add(item.FeatureName);
                }
            }

            DebugLogger.LogEnd(CONST_CLASS_NAME, "GetStakeHolderAllowedFeatures");
            return lstAllowedFeatures;
        }

        /// <summary>
        /// Reads the product mapping file with GetAllowedFeatures(true), the same list trial
        /// licenses receive, and uses it as the set of all known features.
        /// </summary>
        private List<string> GetAllFeatures()
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "GetAllFeatures");
            List<string> lstAllowedFeatures = new List<string>();
            string fileName = System.Web.HttpContext.Current.Server.MapPath(CONST_MAPPING_FILE_REL_PATH);
            ProductFeaturesMappingReader mappingReader = new ProductFeaturesMappingReader(fileName);
            lstAllowedFeatures.AddRange(mappingReader.GetAllowedFeatures(true));

            DebugLogger.LogEnd(CONST_CLASS_NAME, "GetAllFeatures");
            return lstAllowedFeatures;
        }

        /// <summary>
        /// To get mother boad serial no
        /// </summary>
        /// <returns></returns>
        private string GetMotherBoardSerial()
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "GetMotherBoardSerial");
            string motherboardSerialNo = string.Empty;
            try
            {
                // Get the serial number from WMI 
                System.Management.ManagementScope searcher = new System.Management.ManagementScope("\\\\" + System.Environment.MachineName + "\\root\\cimv2");
                // WMI on this machine's root\cimv2 namespace is asked for the Win32_BaseBoard
                // instance tagged "Base Board". Its SerialNumber, or an empty string on any
                // failure, is what ActivateLicense and the offline request pass to the library.
                searcher.Connect();

                System.Management.ManagementObject moBaseBoard = new System.Management.ManagementObject(searcher, new System.Management.ManagementPath("Win32_BaseBoard.Tag=\"Base Board\""), new System.Management.ObjectGetOptions());

                System.Management.PropertyDataCollection serialNumberProperty = moBaseBoard.Properties;
                System.Management.PropertyData desiredSerialProperty = serialNumberProperty["SerialNumber"];
                DebugLogger.LogInfo("Motherboard serial is: " + Convert.ToString(desiredSerialProperty.Value));
                motherboardSerialNo = Convert.ToString(desiredSerialProperty.Value);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "GetMotherBoardSerial");
            return motherboardSerialNo;
        }

        /// <summary>
        /// To define library license
        /// </summary>
        /// <param name="license"></param>
        /// <param name="userName"></param>
        /// <param name="licenseServerURL"></param>
        /// <returns></returns>
        private OperationResult DefineLicense(ILicense license, string userName, string licenseServerURL)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "DefineLicense");
            OperationResult operationResult = null;
            // An empty or null user name stops here with InvalidInput, so DefineProduct is never
            // reached without a user.
            if (string.IsNullOrEmpty(userName))
            {
                string strUserException = "The provided user name is null or empty.";
                DebugLogger.LogError(strUserException);
                operationResult = new OperationResult(OperationStatusTypes.InvalidInput, strUserException);
                return operationResult; //return early to avoid further operations
            }
            try
            {
                // The product definition is built per user, and the fixed device-services endpoint
                // is set on every call before any floating URL is considered.
                ProductDefinition productDefinition = LicenseUtility.GetProductDefinition(userName);
                Uri uri;
                string Server = "https://licensing-vendor.example:443/deviceservices";
                if (Uri.TryCreate(Server, UriKind.Absolute, out uri))
                {
                    license.ServerWebServiceUrl = uri;
                }

                // A floating URL is taken only when it is absolute and uses http or https. A
                // relative path or another scheme returns InvalidInput before DefineProduct, and
                // an empty value leaves FloatingWebServiceUrl unchanged.
                if (!string.IsNullOrEmpty(licenseServerURL))
                {
                    bool validUri = Uri.TryCreate(licenseServerURL, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
                    if (validUri)
                    {
                        license.FloatingWebServiceUrl = uri;
                    }
                    else
                    {
                        operationResult = new OperationResult(OperationStatusTypes.InvalidInput, "The provided floating server Url is not valid.");
                        return operationResult;
                    }
                }
                DebugLogger.LogInfo("productDefinition.UserName: " + productDefinition.HostID);
                // DefineProduct's result becomes the method's result. An exception anywhere in the
                // try block is logged and null is returned.
                operationResult = license.DefineProduct(productDefinition);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "DefineLicense");
            return operationResult;
        }

        /// <summary>
        /// To convert btye array to file
        /// </summary>
        /// <param name="_FileName"></param>
        /// <param name="_ByteArray"></param>
        /// <returns></returns>
        private bool ConvertByteArrayToFile(string _FileName, byte[] _ByteArray)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "ConvertByteArrayToFile");
            // FileMode.Create replaces any existing file of that name. A null array or any IO
            // error is logged and reported as false, which the upload turns into an
            // OfflineFileNotSaved fault.
            try
            {
                // Open file for writing
                FileStream _FileStream = new FileStream(_FileName, FileMode.Create, FileAccess.Write);
                // Writes a block of bytes to this stream using data from
                // a byte array.
                _FileStream.Write(_ByteArray, 0, _ByteArray.Length);

                // close file stream
                _FileStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "ConvertByteArrayToFile");
            return false;
        }

        /// <summary>
        /// To add user into list
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="lstAllowedFeaturesCodes"></param>
        /// <returns></returns>
        private bool AddUserIntoFloatingList(string userName, List<string> lstAllowedFeaturesCodes, string url)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "AddUserIntoFloatingList");
            bool isWrite = true;
            // For an existing user, the instance count goes up by one, the time is refreshed, the
            // original feature list is kept and the URL is replaced, while the users file is left
            // alone. For example, (2, t, [A], urlA) with url urlB becomes (3, now, [A], urlB).
            if (Global.LicenseUserInstancesList.ContainsKey(userName))
            {
                var val = Global.LicenseUserInstancesList[userName];
                var instanceCount = val.Item1 + 1;
                // The connected-users log text is built before the entry is updated, so it shows
                // the previous count for this user.
                var connectedUsers = string.Join(";", Global.LicenseUserInstancesList.Select(x => x.Key + "=" + x.Value?.ToString()).ToArray());
                Tuple<int, DateTime, List<string>, string> newTuple = new Tuple<int, DateTime, List<string>, string>(instanceCount, DateTime.UtcNow, val.Item3, url);
                Global.LicenseUserInstancesList[userName] = newTuple;
                DebugLogger.LogInfo("LicenseService.AddUserIntoFloatingList " + userName + ": User has been added in connected user list.");
                DebugLogger.LogInfo("LicenseService.AddUserIntoFloatingList List of Users with detail" + connectedUsers);
            }
            else
            {
                // A new user starts with a count of 1 and the given feature codes and URL. One
                // line is appended to the users file, for example "user1|A, B" for features A and
                // B, and RemoveUserFromFloatingList later finds it by the part before '|'.
                Tuple<int, DateTime, List<string>, string> newTuple = new Tuple<int, DateTime, List<string>, string>(1, DateTime.UtcNow, lstAllowedFeaturesCodes, url);
                Global.LicenseUserInstancesList.Add(userName, newTuple);
                var connectedUsers = string.Join(";", Global.LicenseUserInstancesList.Select(x => x.Key + "=" + x.Value?.ToString()).ToArray());
                var allowedFeatures = string.Join(", ", lstAllowedFeaturesCodes.ToArray());
                //To keep the license users record on file based on custom limitation
                try
                {
                    // CreateText and AppendText each write the same single line. The existence
                    // check only picks which call opens the file.
                    if (!File.Exists(Global.LicenseUsersListPath))
                    {
                        using (StreamWriter sw = System.IO.File.CreateText(Global.LicenseUsersListPath))
                        {
                            sw.WriteLine(userName + "|" + allowedFeatures);
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = System.IO.File.AppendText(Global.LicenseUsersListPath))
                        {
                            sw.WriteLine(userName + "|" + allowedFeatures);
                        }
                    }
                    DebugLogger.LogInfo("LicenseService.AddUserIntoFloatingList " + userName + ": User has been added in connected user list.");
                    DebugLogger.LogInfo("LicenseService.AddUserIntoFloatingList List of Users with detail" + connectedUsers);
                }
                catch (Exception ex)
                {
                    // A write failure returns false, but the entry added to the in-memory table
                    // above stays in place.
                    isWrite = false;
                    DebugLogger.LogError(ex);
                }
            }
            DebugLogger.LogEnd(CONST_CLASS_NAME, "AddUserIntoFloatingList");
            return isWrite;
        }

        /// <summary>
        /// To checkout floating license for input user
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        private bool CheckoutFloatingLicense(string userName)
        {
            DebugLogger.LogStart(CONST_CLASS_NAME, "CheckoutFloatingLicense");
            ILicense License = LicenseInvoker.License;
            bool isCheckOutStatus = false;
            // The definition is made without a floating URL, so the release uses whatever
            // FloatingWebServiceUrl the library object already holds.
            OperationResult definitionResult = DefineLicense(License, userName, "");
            if (definitionResult.OperationStatus == OperationStatusTypes.Success)
            {
                OperationResult result = License.UnRegisterFloatingLicense();
                if (result != null)
                {
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Success is decided by the library release alone. Removing the user's
                        // line from the users file is attempted afterwards, but its outcome only
                        // affects logging.
                        DebugLogger.LogInfo(result.Message);
                        DebugLogger.LogInfo("LicenseService.CheckoutFloatingLicense User:" + userName + " has been successfully checked-out.");
                        //Remove Users from txt file start
                        if (RemoveUserFromFloatingList(userName))
                        {
                            DebugLogger.LogInfo("LicenseService.CheckoutFloatingLicense.RemoveUserFromFloatingList User:" + userName + " has been successfully removed from list.");
                        }
                        //Remove Users from txt file end
                        isCheckOutStatus = true;
                    }
                    else
                    {
                        DebugLogger.LogWarn(result.Message);
                    }
                }
            }
            else
            {
                DebugLogger.LogWarn("Please define product defination.");
            }
            DebugLogger.LogInfo("isCheckOutStatus " + isCheckOutStatus.ToString());
            DebugLogger.LogEnd(CONST_CLASS_NAME, "CheckoutFloatingLicense");
            return isCheckOutStatus;
        }

        /// <summary>
        /// Extracts server identifier from floating web service URL
        /// </summary>
        /// <param name="floatingWebServiceUrl">The floating web service URL</param>
        /// <returns>Server identifier extracted from URL</returns>
        private string ExtractServerIdentifierFromUrl(Uri floatingWebServiceUrl)
        {
            try
            {
                // A null URL or an empty path gives "Unknown Server", which then appears in the
                // notification subject and body.
                if (floatingWebServiceUrl == null || string.IsNullOrEmpty(floatingWebServiceUrl.AbsolutePath))
                {
                    return "Unknown Server";
                }

                var url = floatingWebServiceUrl.AbsolutePath;
                // Path segments are scanned for "instances", ignoring case, and the segment after
                // it is returned. For example, "/api/Instances/srv-01/service" splits into [api,
                // Instances, srv-01, service] and gives "srv-01".
                var segments = url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                // The loop stops one short of the end so that segments[i + 1] always exists.
                // "instances" as the last segment therefore gives "Unknown Server".
                for (int i = 0; i < segments.Length - 1; i++)
                {
                    if (string.Equals(segments[i], "instances", StringComparison.OrdinalIgnoreCase))
                    {
                        return segments[i + 1];
                    }
                }
                return "Unknown Server";
            }
            catch (Exception ex)
            {
                DebugLogger.LogError($"ExtractServerIdentifierFromUrl failed: {ex.Message}");
                return "Unknown Server";
            }
        }
        #endregion
    }
}
