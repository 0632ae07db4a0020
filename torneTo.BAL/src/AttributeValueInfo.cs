/*
 * Holds one raw attribute string with the rules it must meet, and derives parsed views of it on
 * every read. The allowed value type picks the parsing: conditions are split at "==" or "!=" into
 * an identifier and a value, integers are checked, and object-or-string values become a variable
 * name when one can be extracted. Value and Identifier both call Operator first, so all three
 * follow the current AttributeValue. Nothing is cached, so changing AttributeValue changes every
 * derived property.
 */
using System.Collections.Generic;

using torneTo.Web.Common;

namespace torneTo.BAL
{
    internal class AttributeValueInfo
    {
        /// <summary>
        /// A flags value; combinations such as Object | String are tested by exact equality, so a
        /// combined flag takes a different branch than either flag alone.
        /// </summary>
        internal SymbolValueType AllowedValueType
        {
            get;
            set;
        }

        internal OperatorEnum AllowedOperators
        {
            get;
            set;
        }

        /// <summary>
        /// Identifier compares the lowercased identifier against this list, so an entry containing
        /// upper-case letters can never match.
        /// </summary>
        internal List<string> AllowedIdentifiers
        {
            get;
            set;
        }

        internal string AttributeValue
        {
            get;
            set;
        }

        /// <summary>
        /// Only Condition values yield an operator; every other type gives None. When Equal is
        /// among the allowed operators only "==" is searched for, and "!=" is searched for only
        /// when Equal is not allowed, so allowed NotEqual and value "a==b" gives None.
        /// </summary>
        internal OperatorEnum Operator
        {
            get
            {
                OperatorEnum opEnum = OperatorEnum.None;
                if (AllowedValueType == SymbolValueType.Condition)
                {
                    if ((AllowedOperators & OperatorEnum.Equal) == OperatorEnum.Equal)
                    {
                        if (AttributeValue.Contains("=="))
                        {
                            opEnum = OperatorEnum.Equal;
                        }
                    }
                    else if ((AllowedOperators & OperatorEnum.NotEqual) == OperatorEnum.NotEqual)
                    {
                        if (AttributeValue.Contains("!="))
                        {
                            opEnum = OperatorEnum.NotEqual;
                        }
                    }
                }

                return opEnum;
            }
        }

        /// <summary>
        /// A condition yields the untrimmed text after the operator: "status == done" gives "
        /// done", and "a==b==c" gives "b" because Split cuts at every occurrence. A condition with
        /// no recognised operator returns the raw text.
        /// </summary>
        internal string Value
        {
            get
            {
                string value = AttributeValue;
                if (AllowedValueType == SymbolValueType.Condition)
                {
                    if (Operator == OperatorEnum.Equal)
                    {
                        var attributeValueSplit = AttributeValue.Split(new string[] { "==" }, System.StringSplitOptions.None);
                        if (attributeValueSplit.Length > 1)
                        {
                            value = attributeValueSplit[1];
                        }
                    }
                    else if (Operator == OperatorEnum.NotEqual)
                    {
                        var attributeValueSplit = AttributeValue.Split(new string[] { "!=" }, System.StringSplitOptions.None);
                        if (attributeValueSplit.Length > 1)
                        {
                            value = attributeValueSplit[1];
                        }
                    }
                }
                else if (AllowedValueType == SymbolValueType.String)
                {
                    //do nothing, because string stays string
                }
                else if (AllowedValueType == (SymbolValueType.Object | SymbolValueType.String))
                {
                    // If no variable name can be extracted, the raw text is kept as a plain
                    // string.
                    string varName = UseContentIntermediateLang.ExtractVariableNameFromAttributeValue(AttributeValue);
                    if (!string.IsNullOrEmpty(varName))
                    {
                        value = varName;
                    }
                }
                else if (AllowedValueType == SymbolValueType.Integer)
                {
                    int integerValue;
                    // A valid integer comes back in its original text, not reformatted; an invalid
                    // one, including null, becomes empty so callers can test IsNullOrEmpty before
                    // parsing.
                    if (!int.TryParse(AttributeValue, out integerValue))
                    {
                        DebugLogger.LogInfo("Attribute value is not a valid integer value.");
                        value = string.Empty;
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Returns the text before the operator in its original case when its lowercased form is
        /// listed, so "Status==done" is checked as "status" and returned as "Status". An unlisted
        /// identifier gives an empty string; a value without a recognised operator comes back
        /// unchanged.
        /// </summary>
        internal string Identifier
        {
            get
            {
                string value = AttributeValue;
                if (AllowedValueType == SymbolValueType.Condition)
                {
                    if (Operator == OperatorEnum.Equal)
                    {
                        var attributeValueSplit = AttributeValue.Split(new string[] { "==" }, System.StringSplitOptions.None);
                        if (attributeValueSplit.Length > 1)
                        {
                            value = attributeValueSplit[0];
                            if (!AllowedIdentifiers.Contains(value.ToLower()))
                            {
                                DebugLogger.LogInfo("Invalid Identifier.");
                                value = string.Empty;
                            }
                        }
                    }
                    else if (Operator == OperatorEnum.NotEqual)
                    {
                        var attributeValueSplit = AttributeValue.Split(new string[] { "!=" }, System.StringSplitOptions.None);
                        if (attributeValueSplit.Length > 1)
                        {
                            value = attributeValueSplit[0];
                            if (!AllowedIdentifiers.Contains(value.ToLower()))
                            {
                                DebugLogger.LogInfo("Invalid Identifier.");
                                value = string.Empty;
                            }
                        }
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Resolves Object and Object | String to Object when a variable name can be extracted from
        /// the value, otherwise to String; every other type is returned as is.
        /// </summary>
        internal SymbolValueType ValueType
        {
            get
            {
                SymbolValueType valueType = AllowedValueType;
                if (AllowedValueType == SymbolValueType.Object)
                {
                    if (string.IsNullOrEmpty(UseContentIntermediateLang.ExtractVariableNameFromAttributeValue(AttributeValue)))
                    {
                        valueType = SymbolValueType.String;
                    }
                    else
                    {
                        valueType = SymbolValueType.Object;
                    }
                }
                if (AllowedValueType == (SymbolValueType.Object | SymbolValueType.String))
                {
                    if (string.IsNullOrEmpty(UseContentIntermediateLang.ExtractVariableNameFromAttributeValue(AttributeValue)))
                    {
                        valueType = SymbolValueType.String;
                    }
                    else
                    {
                        valueType = SymbolValueType.Object;
                    }
                }

                return valueType;
            }
        }
    }
}
