/*
 * Backs the sign-in form. UserModels carries the server address, email, password, domain, token
 * and option flags, with data annotations that drive required-field checks, display names and a
 * custom check. Its string accessors normalize input: they trim on read, and the server address is
 * also cleaned on write. RestrictDomain rejects any email value that contains a backslash, on the
 * server through IsValid and in the browser through the rule it publishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel.DataAnnotations;
using torneTo.Web.UI.Resources;
using System.Web.Mvc;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    // Model for logging in and signing up new users
    public class UserModels
    {
        /// <summary>
        /// These backing fields start null. The getters pass null through unchanged and return a
        /// trimmed copy otherwise.
        /// </summary>
        private string mTfsUrl = null;
        private string mEmailAddress = null;
        private string mUserDomain = null;

        /// <summary>
        /// Defaults to DateTime.MaxValue, so an expiry that was never set compares as later than
        /// any real time.
        /// </summary>
        private DateTime tokenDateTime = DateTime.MaxValue;

        [Required(ErrorMessageResourceName = "ValidationMsgTFSServerURL", ErrorMessageResourceType = typeof(User))]
        public string TFSServerURL
        {
            get
            {
                return mTfsUrl == null ? mTfsUrl : mTfsUrl.Trim();
            }
            set
            {
                // Backslashes in the server URL are turned into forward slashes
                if (value != null && value.Contains("\\")) {
                    value = value.Replace("\\", "/");
                }
                mTfsUrl = value;
                if(!string.IsNullOrEmpty(mTfsUrl) && mTfsUrl.EndsWith("/"))
                    mTfsUrl = mTfsUrl.Remove(mTfsUrl.Length - 1);
            }
        }

        [Required(ErrorMessageResourceName = "ValidationMsgEmail", ErrorMessageResourceType = typeof(User))]
        [RestrictDomain(ErrorMessageResourceName = "ValidationMsgRestrictDomain", ErrorMessageResourceType = typeof(User))]
        // Allow the user to authenticate TFS using PAT token
        public string EmailAddress 
        {
            get
            {
                return mEmailAddress == null ? mEmailAddress : mEmailAddress.Trim();
            }
            set
            {
                mEmailAddress = value; 
            }
        }

        [Required(ErrorMessageResourceName = "ValidationMsgPassword", ErrorMessageResourceType = typeof(User))]
        [DataType(DataType.Password)]
        // Allow the user to authenticate TFS using PAT token
        [AllowHtml]
        public string Password { get; set; }

        /// <summary>
        /// A plain flag; nothing in this class reads it or changes Password based on it.
        /// </summary>
        public bool IsPasswordEncrpted { get; set; }

        public string OAuthAccessToken { get; set; }

        public DateTime OAuthTokenExpireDateTime{ 
            get{
                return tokenDateTime;
            }
            set
            {
                tokenDateTime = value;
            }
        }
        [Display(Name = "lblRememberMe", ResourceType = typeof(User))]
        public bool RememberMe { get; set; }

        [Display(Name = "lblStakeHolder", ResourceType = typeof(User))]
        public bool StakeHolderUser { get; set; }

        public string UserDomain 
        {
            get
            {
                return mUserDomain == null ? mUserDomain : mUserDomain.Trim();
            }
            set
            {
                mUserDomain = value;
            }
        }
    }

    /// <summary>
    /// Validation attribute applied to EmailAddress that fails when the value contains a backslash.
    /// </summary>
    public class RestrictDomain : ValidationAttribute, IClientValidatable
    {
        public RestrictDomain()
        {

        }
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // dont reqire domain name to attach alm server

            if (Convert.ToString(value).Contains("\\"))
            {
                // FormatErrorMessage fills the resource message with the property's display name.
                return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));

            }
            else
            {
                return ValidationResult.Success;
            }
        }

        /// <summary>
        /// Publishes one client rule under the name restrictdomain, using the same resource message
        /// as the server check.
        /// </summary>
        public IEnumerable<ModelClientValidationRule> GetClientValidationRules(ModelMetadata metadata, ControllerContext context)
        {
            var rule = new ModelClientValidationRule();
            rule.ValidationType = "restrictdomain";
            rule.ErrorMessage = Resources.User.ValidationMsgRestrictDomain;
            // Passes the single backslash character as the rule's param value, matching the
            // character IsValid looks for.
            rule.ValidationParameters.Add("param", "\\");

            return new List<ModelClientValidationRule>
            {
                rule
            };
        }
    }
}
