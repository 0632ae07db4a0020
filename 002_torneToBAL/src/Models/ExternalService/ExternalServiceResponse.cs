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

        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// The answer of an external-service call: a text result, or an error.
    /// </summary>
    [DataContract(Name = "ExternalServiceResponse", Namespace = "")]
    public class ExternalServiceResponse
    {
        [DataMember(Name = "result")]
        public string Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    [DataContract(Name = "ExternalServiceBaselineInfos", Namespace = "")]
    public class ExternalServiceBaselineInfos
    {
        [DataMember(Name = "result")]
        public List<WebApiBaselineInfo> Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    [DataContract(Name = "ExternalServiceGetAllBaselines", Namespace = "")]
    public class ExternalServiceGetAllBaselines
    {
        [DataMember(Name = "result")]
        public List<BaseLineResponse> Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    [DataContract(Name = "ExternalServiceGetAllSmartDocs", Namespace = "")]
    public class ExternalServiceGetAllSmartDocs
    {
        [DataMember(Name = "result")]
        public List<SmartDocsResponse> Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    [DataContract(Name = "ExternalServiceCopiedWorkItems", Namespace = "")]
    public class ExternalServiceCopiedWorkItems
    {
        [DataMember(Name = "result")]
        public List<WebApiBaselineWorkItemInfo> Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    [DataContract(Name = "ExternalServiceReviewIds", Namespace = "")]
    public class ExternalServiceReviewIds
    {
        [DataMember(Name = "result")]
        public List<int> Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    [DataContract(Name = "ExternalServiceReviewDetails", Namespace = "")]
    public class ExternalServiceReviewDetails
    {
        [DataMember(Name = "result")]
        public List<ReviewRequestDetails> Result { get; set; }

        [DataMember(Name = "error")]
        public ResponseError Error { get; set; }
    }

    /// <summary>
    /// One baseline file of a folder listing.
    /// </summary>
    [DataContract(Name = "baseline", Namespace = "")]
    public class BaseLineResponse
    {
        [DataMember(Name = "fileId")]
        public Guid FileId { get; set; }

        [DataMember(Name = "baselineLabel")]
        public string BaselineLabel { get; set; }

        [DataMember(Name = "folderName")]
        public string FolderName { get; set; }

        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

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
