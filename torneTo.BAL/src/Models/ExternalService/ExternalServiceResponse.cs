/*
 * Shapes the external service answers with. ExternalServiceResult<T> pairs a typed result with a
 * ResponseError, and each non-generic subclass fixes T and gives the contract a fixed name.
 * BaseLineResponse and SmartDocsResponse are the entries of the two folder listings. Every member
 * travels under its DataMember name with no XML namespace.
 */
namespace torneTo.BAL.Models.ExternalService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using torneTo.Web.Common;

    /// <summary>
    /// What went wrong in an external-service call: a name, a numeric code and a message.
    /// </summary>
    [DataContract(Name = "error", Namespace = "")]
    public class ResponseError
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Code is an int, so a missing code reads as 0.
        /// </summary>
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// The answer of an external-service call: its result, or an error.
    /// </summary>
    [DataContract(Namespace = "")]
    public class ExternalServiceResult<T>
    {
        /// <summary>
        /// Both members are plain properties, and nothing here stops Result and Error from being
        /// set together.
        /// </summary>
        [DataMember(Name = "result")]
        public T Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    /// <summary>
    /// The answer of an external-service call: a text result, or an error.
    /// </summary>
    [DataContract(Name = "ExternalServiceResponse", Namespace = "")]
    public class ExternalServiceResponse : ExternalServiceResult<string> { }

    /// <summary>
    /// Without a Name, the generic base would get a contract name generated from its type argument.
    /// Like ExternalServiceResponse above, these subclasses pin one stable name per result type.
    /// </summary>
    [DataContract(Name = "ExternalServiceBaselineInfos", Namespace = "")]
    public class ExternalServiceBaselineInfos : ExternalServiceResult<List<WebApiBaselineInfo>> { }

    [DataContract(Name = "ExternalServiceGetAllBaselines", Namespace = "")]
    public class ExternalServiceGetAllBaselines : ExternalServiceResult<List<BaseLineResponse>> { }

    [DataContract(Name = "ExternalServiceGetAllSmartDocs", Namespace = "")]
    public class ExternalServiceGetAllSmartDocs : ExternalServiceResult<List<SmartDocsResponse>> { }

    [DataContract(Name = "ExternalServiceCopiedWorkItems", Namespace = "")]
    public class ExternalServiceCopiedWorkItems : ExternalServiceResult<List<WebApiBaselineWorkItemInfo>> { }

    [DataContract(Name = "ExternalServiceReviewIds", Namespace = "")]
    public class ExternalServiceReviewIds : ExternalServiceResult<List<int>> { }

    [DataContract(Name = "ExternalServiceReviewDetails", Namespace = "")]
    public class ExternalServiceReviewDetails : ExternalServiceResult<List<ReviewRequestDetails>> { }

    /// <summary>
    /// One baseline file of a folder listing.
    /// </summary>
    [DataContract(Name = "baseline", Namespace = "")]
    public class BaseLineResponse
    {
        /// <summary>
        /// FileId is a Guid, so a missing fileId reads as Guid.Empty.
        /// </summary>
        [DataMember(Name = "fileId")]
        public Guid FileId { get; set; }

        [DataMember(Name = "baselineLabel")]
        public string BaselineLabel { get; set; }

        [DataMember(Name = "folderName")]
        public string FolderName { get; set; }

        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// CreatedDate is a string, not a DateTime, so deserialization parses no date and keeps
        /// whatever text the sender wrote.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "isDeleted")]
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// One live-document file of a folder listing.
    /// </summary>
    [DataContract(Name = "smartDoc", Namespace = "")]
    public class SmartDocsResponse
    {
        /// <summary>
        /// Same layout as BaseLineResponse, with docName and folder in place of baselineLabel and
        /// folderName.
        /// </summary>
        [DataMember(Name = "fileId")]
        public Guid FileId { get; set; }

        [DataMember(Name = "docName")]
        public string DocName { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        [DataMember(Name = "createdDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "isDeleted")]
        public bool IsDeleted { get; set; }
    }
}
