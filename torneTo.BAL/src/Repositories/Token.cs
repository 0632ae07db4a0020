/*
 * Serializable data contract carrying one token's id, plain-text form, HTML form and TokenType.
 */
using torneTo.BAL.Repositories;
using HtmlAgilityPack;
using torneTo.Web.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.Serialization;

namespace torneTo.BAL.Repositories {
    [DataContract]
    public class Token {

        [DataMember(Name="Id")]
        public string Id { get; set;}

        /// <summary>
        /// The DataMember names fix the serialized keys, so TextValue travels as "Text" and
        /// HTMLValue as "HTML" rather than under their property names.
        /// </summary>
        [DataMember(Name="Text")]
        public string TextValue { get; set; }

        [DataMember(Name="HTML")]
        public string HTMLValue { get; set; }

        [DataMember(Name="Type")]
        public TokenType Type { get; set; }

        public Token(){

        }
    }
    }
