/*
 * Data contracts for document properties: a single property, a list of them, and a wrapper holding
 * that list, each serialized under the names set in its attributes.
 */
namespace torneTo.Web.Common.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>A document property (quick part) of a generated document: its name, field and value.</summary>
    [Serializable]
    [DataContract(Name = "documentPropertyModel", Namespace = "")]
    public class DocumentPropertyModel
    {
        [DataMember(Name = "propertyName")]
        public string PropertyName { get; set; }
        [DataMember(Name = "propertyRefName")]
        public string PropertyRefName { get; set; }
        [DataMember(Name = "propertyValue")]
        public string PropertyValue { get; set; }
        /// <summary>
        /// DocPropertyScope has only View, the value 0, so an unset scope also reads as View.
        /// </summary>
        [DataMember(Name = "propertyScope")]
        public DocPropertyScope PropertyScope { get; set; }
        [DataMember(Name = "isSelected")]
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// CollectionDataContract serializes the list itself as "documentPropertyModels" instead of as
    /// an object with members.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "documentPropertyModels", Namespace = "")]
    public class DocumentPropertyModels : List<DocumentPropertyModel>
    {
    }

    /// <summary>The document properties of a document.</summary>
    [Serializable]
    [DataContract(Name = "documentPropertyModelCollection", Namespace = "")]
    public class DocumentPropertyModelCollection
    {
        /// <summary>
        /// Stays null unless set; the wrapper does not create an empty list.
        /// </summary>
        [DataMember(Name = "documentProperties")]
        public DocumentPropertyModels DocumentProperties { get; set; }
    }

    /// <summary>Where a document property comes from.</summary>
    public enum DocPropertyScope
    {
        /// <summary>
        /// Takes the value 0, the default of any unset DocPropertyScope.
        /// </summary>
        View
    }
}
