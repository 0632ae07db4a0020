/*
 * Two plain data holders: TokenMetaInfoParameters carries an id, symbol kind and value given
 * through its constructor, and Token is a data-contract type whose three strings are serialized
 * under the member names Id, Text and HTML.
 */
namespace torneTo.BAL
{
    internal class TokenMetaInfoParameters
    {
        public TokenMetaInfoParameters(string id, SymbolEnums type, string value)
        {
            this.Id = id;
            this.Type = type;
            this.Value = value;
        }

        public string Id { get; set; }

        public SymbolEnums Type { get; set; }

        public string Value { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute]
    public class Token
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "Id")]
        public string Id { get; set; }

        /// <summary>
        /// Serialized as Text, not TextValue, so renaming the property leaves the serialized name
        /// unchanged.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "Text")]
        public string TextValue { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "HTML")]
        public string HTMLValue { get; set; }
    }
}
