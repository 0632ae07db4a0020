/*
 * Turns an ordered list of search parts into one MongoDB driver filter over documents of type T.
 * GenerateFilterDefinition walks the list once. Each SearchParam becomes a single comparison
 * chosen first by its operator and then by the type code of its declared value type. Each
 * SearchOperator sets the And or Or used to join every later comparison onto the filter built so
 * far. Nothing is kept between calls; the running filter and the last operator live only inside
 * one call, and null comes back when no part produced a filter.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common.Mongo;
using MongoDB.Driver;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common;

namespace Integration.Mongo.Utility
{
    /// <summary>
    /// Generic over the document type so every clause is built with Builders&lt;T&gt; and can be
    /// joined with &amp; and | against the same type; it has no fields.
    /// </summary>
    public static class MongoGenericUtility<T>
    {
        /// <summary>
        /// Reads searchParts in list order and returns one filter joining every param that produced
        /// a clause, e.g. [Status Eq "Open", And, Count Gt 3] gives Status == "Open" and Count &gt;
        /// 3. The list itself must not be null, since the foreach throws NullReferenceException
        /// before any part is read.
        /// </summary>
        public static FilterDefinition<T> GenerateFilterDefinition(List<ISearchPart> searchParts)
        {
            // The matching LogEnd sits just before the return, so it is not reached when a cast
            // below throws.
            DebugLogger.LogStart("MongoGenericUtility", "GenerateFilterDefinition");

            // The first. Start an empty like clause.
            FilterDefinition<T> serializedFilterDefinition = null;
            // SearchOperator instance...
            SearchOperator cSearchOperator = null;
            // Iterate all the search params
            foreach (ISearchPart cNowSearchPart in searchParts)
            {
                // Variant Filter
                FilterDefinition<T> filterDefinition = null;

                // Check if this is Validated Search Part
                if ((cNowSearchPart is SearchParam) == true)
                {
                    // Rebinding this local, rather than editing the part, lets the Guid conversion
                    // below swap in a new object without touching the caller's list.
                    SearchParam cNowSearchParam = (SearchParam)cNowSearchPart;
                    // A Guid member searched with its text (the repositories pass project ids as
                    // strings) is compared as that Guid.
                    Guid guidValue;
                    // GetProperty finds only a public property of T with exactly this name, so a
                    // dotted path or a differently cased name gives null and the text stays a
                    // string. Text that does not parse as a Guid also stays a string and is
                    // matched as text.
                    if (cNowSearchParam.Value is string && typeof(T).GetProperty(cNowSearchParam.Name)?.PropertyType == typeof(Guid) && Guid.TryParse((string)cNowSearchParam.Value, out guidValue))
                    {
                        // TypeofValue becomes typeof(Guid), whose type code is Object, so this
                        // param now reaches the Guid checks inside the Object cases. The original
                        // Operator is kept, so a Guid under a range operator finds no case and
                        // yields no clause.
                        cNowSearchParam = new SearchParam { Name = cNowSearchParam.Name, Value = guidValue, Operator = cNowSearchParam.Operator, TypeofValue = typeof(Guid) };
                    }

                    // Check Operator
                    switch (cNowSearchParam.Operator)
                    {
                        // Equal
                        case OperatorInParam.Equal:
                            // The case is picked from TypeofValue but the cast unboxes Value, so
                            // the two must agree: a long boxed under TypeofValue int throws
                            // InvalidCastException. A null TypeofValue gives TypeCode.Empty. Codes
                            // with no case, such as Int64 or Double, leave filterDefinition null,
                            // and the part adds nothing.
                            switch (Type.GetTypeCode(cNowSearchParam.TypeofValue))
                            {
                                case TypeCode.String:
                                    filterDefinition = Builders<T>.Filter.Eq<string>(cNowSearchParam.Name, (string)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Int32:
                                    filterDefinition = Builders<T>.Filter.Eq<int>(cNowSearchParam.Name, (int)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Char:
                                    filterDefinition = Builders<T>.Filter.Eq<char>(cNowSearchParam.Name, (char)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Decimal:
                                    filterDefinition = Builders<T>.Filter.Eq<decimal>(cNowSearchParam.Name, (decimal)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Boolean:
                                    filterDefinition = Builders<T>.Filter.Eq<bool>(cNowSearchParam.Name, (bool)cNowSearchParam.Value);
                                    break;
                                case TypeCode.DateTime:
                                    filterDefinition = Builders<T>.Filter.Eq<DateTime>(cNowSearchParam.Name, (DateTime)cNowSearchParam.Value);
                                    break;
                                // Guid and BsonNull both report type code Object, so they are told
                                // apart by the runtime type of Value. Any other object leaves the
                                // clause null. Each break here only leaves the inner type switch.
                                case TypeCode.Object:
                                    if (cNowSearchParam.Value is Guid)
                                    {
                                        filterDefinition = Builders<T>.Filter.Eq<Guid>(cNowSearchParam.Name, (Guid)cNowSearchParam.Value);
                                        break;
                                    }
                                    else if (cNowSearchParam.Value is MongoDB.Bson.BsonNull)
                                    {
                                        // Equality with BsonNull matches documents whose field is
                                        // null and also documents that lack the field.
                                        filterDefinition = Builders<T>.Filter.Eq<MongoDB.Bson.BsonNull>(cNowSearchParam.Name, (MongoDB.Bson.BsonNull)cNowSearchParam.Value);
                                        break;
                                    }
                                    break;
                            }
                            // The inner breaks only leave the type switch; this one leaves the
                            // operator switch so the clause can be joined below.
                            break;

                        // Not Equal
                        case OperatorInParam.NotEqual:
                            // Same type dispatch as Equal, built with Ne. In MongoDB a not-equal
                            // test also matches documents that do not contain the field at all.
                            switch (Type.GetTypeCode(cNowSearchParam.TypeofValue))
                            {
                                case TypeCode.String:
                                    filterDefinition = Builders<T>.Filter.Ne<string>(cNowSearchParam.Name, (string)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Int32:
                                    filterDefinition = Builders<T>.Filter.Ne<int>(cNowSearchParam.Name, (int)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Char:
                                    filterDefinition = Builders<T>.Filter.Ne<char>(cNowSearchParam.Name, (char)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Decimal:
                                    filterDefinition = Builders<T>.Filter.Ne<decimal>(cNowSearchParam.Name, (decimal)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Boolean:
                                    filterDefinition = Builders<T>.Filter.Ne<bool>(cNowSearchParam.Name, (bool)cNowSearchParam.Value);
                                    break;
                                case TypeCode.DateTime:
                                    filterDefinition = Builders<T>.Filter.Ne<DateTime>(cNowSearchParam.Name, (DateTime)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Object:
                                    if (cNowSearchParam.Value is Guid)
                                    {
                                        filterDefinition = Builders<T>.Filter.Ne<Guid>(cNowSearchParam.Name, (Guid)cNowSearchParam.Value);
                                        break;
                                    }
                                    else if (cNowSearchParam.Value is MongoDB.Bson.BsonNull)
                                    {
                                        // Not-equal to BsonNull keeps only documents where the
                                        // field exists and holds a non-null value.
                                        filterDefinition = Builders<T>.Filter.Ne<MongoDB.Bson.BsonNull>(cNowSearchParam.Name, (MongoDB.Bson.BsonNull)cNowSearchParam.Value);
                                        break;
                                    }
                                    break;
                            }
                            break;

                        // Greater Than
                        case OperatorInParam.GreaterThan:
                            // The range cases have no Object branch, so Guid, BsonNull and list
                            // values give no clause here. MongoDB compares only within the same
                            // type bracket, so a document whose field holds another BSON type does
                            // not match. Strings compare as text, so "10" sorts before "9".
                            switch (Type.GetTypeCode(cNowSearchParam.TypeofValue))
                            {
                                case TypeCode.String:
                                    filterDefinition = Builders<T>.Filter.Gt<string>(cNowSearchParam.Name, (string)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Int32:
                                    filterDefinition = Builders<T>.Filter.Gt<int>(cNowSearchParam.Name, (int)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Char:
                                    filterDefinition = Builders<T>.Filter.Gt<char>(cNowSearchParam.Name, (char)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Decimal:
                                    filterDefinition = Builders<T>.Filter.Gt<decimal>(cNowSearchParam.Name, (decimal)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Boolean:
                                    filterDefinition = Builders<T>.Filter.Gt<bool>(cNowSearchParam.Name, (bool)cNowSearchParam.Value);
                                    break;
                                case TypeCode.DateTime:
                                    filterDefinition = Builders<T>.Filter.Gt<DateTime>(cNowSearchParam.Name, (DateTime)cNowSearchParam.Value);
                                    break;
                            }
                            break;

                        // Lower Than
                        case OperatorInParam.LessThan:
                            // Strict upper bound: Lt with Int32 10 matches 9 but not 10.
                            switch (Type.GetTypeCode(cNowSearchParam.TypeofValue))
                            {
                                case TypeCode.String:
                                    filterDefinition = Builders<T>.Filter.Lt<string>(cNowSearchParam.Name, (string)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Int32:
                                    filterDefinition = Builders<T>.Filter.Lt<int>(cNowSearchParam.Name, (int)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Char:
                                    filterDefinition = Builders<T>.Filter.Lt<char>(cNowSearchParam.Name, (char)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Decimal:
                                    filterDefinition = Builders<T>.Filter.Lt<decimal>(cNowSearchParam.Name, (decimal)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Boolean:
                                    filterDefinition = Builders<T>.Filter.Lt<bool>(cNowSearchParam.Name, (bool)cNowSearchParam.Value);
                                    break;
                                case TypeCode.DateTime:
                                    filterDefinition = Builders<T>.Filter.Lt<DateTime>(cNowSearchParam.Name, (DateTime)cNowSearchParam.Value);
                                    break;
                            }
                            break;

                        // Greater Than Equal
                        case OperatorInParam.GreaterThanEqual:
                            // Inclusive lower bound: Gte with Int32 5 matches 5, 6 and so on.
                            switch (Type.GetTypeCode(cNowSearchParam.TypeofValue))
                            {
                                case TypeCode.String:
                                    filterDefinition = Builders<T>.Filter.Gte<string>(cNowSearchParam.Name, (string)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Int32:
                                    filterDefinition = Builders<T>.Filter.Gte<int>(cNowSearchParam.Name, (int)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Char:
                                    filterDefinition = Builders<T>.Filter.Gte<char>(cNowSearchParam.Name, (char)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Decimal:
                                    filterDefinition = Builders<T>.Filter.Gte<decimal>(cNowSearchParam.Name, (decimal)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Boolean:
                                    filterDefinition = Builders<T>.Filter.Gte<bool>(cNowSearchParam.Name, (bool)cNowSearchParam.Value);
                                    break;
                                case TypeCode.DateTime:
                                    filterDefinition = Builders<T>.Filter.Gte<DateTime>(cNowSearchParam.Name, (DateTime)cNowSearchParam.Value);
                                    break;
                            }
                            break;

                        // Lower Than Equal
                        case OperatorInParam.LessThanEqual:
                            // Inclusive upper bound. [Age Gte 1, And, Age Lte 10] keeps documents
                            // whose Age is from 1 to 10 inclusive.
                            switch (Type.GetTypeCode(cNowSearchParam.TypeofValue))
                            {
                                case TypeCode.String:
                                    filterDefinition = Builders<T>.Filter.Lte<string>(cNowSearchParam.Name, (string)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Int32:
                                    filterDefinition = Builders<T>.Filter.Lte<int>(cNowSearchParam.Name, (int)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Char:
                                    filterDefinition = Builders<T>.Filter.Lte<char>(cNowSearchParam.Name, (char)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Decimal:
                                    filterDefinition = Builders<T>.Filter.Lte<decimal>(cNowSearchParam.Name, (decimal)cNowSearchParam.Value);
                                    break;
                                case TypeCode.Boolean:
                                    filterDefinition = Builders<T>.Filter.Lte<bool>(cNowSearchParam.Name, (bool)cNowSearchParam.Value);
                                    break;
                                case TypeCode.DateTime:
                                    filterDefinition = Builders<T>.Filter.Lte<DateTime>(cNowSearchParam.Name, (DateTime)cNowSearchParam.Value);
                                    break;
                            }
                            break;

                        // In
                        case OperatorInParam.In:
                            // Any List<> has type code Object, so this guard only turns away
                            // primitive declared types. The list kind is then found by testing
                            // Value against each supported List<> in turn. Arrays or a List<long>
                            // give no clause. An empty list under In matches no documents.
                            if (Type.GetTypeCode(cNowSearchParam.TypeofValue) == TypeCode.Object)
                            {
                                if (cNowSearchParam.Value is List<Guid>)
                                {
                                    filterDefinition = Builders<T>.Filter.In(cNowSearchParam.Name, (List<Guid>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<int>)
                                {
                                    filterDefinition = Builders<T>.Filter.In(cNowSearchParam.Name, (List<int>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<string>)
                                {
                                    filterDefinition = Builders<T>.Filter.In(cNowSearchParam.Name, (List<string>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<char>)
                                {
                                    filterDefinition = Builders<T>.Filter.In(cNowSearchParam.Name, (List<char>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<decimal>)
                                {
                                    filterDefinition = Builders<T>.Filter.In(cNowSearchParam.Name, (List<decimal>)cNowSearchParam.Value);
                                    break;
                                }
                            }
                            break;

                        // Not In
                        case OperatorInParam.NotIn:
                            // Uses the same list detection as In, built with Nin. An empty list
                            // excludes nothing, and documents lacking the field also pass this
                            // clause.
                            if (Type.GetTypeCode(cNowSearchParam.TypeofValue) == TypeCode.Object)
                            {
                                if (cNowSearchParam.Value is List<Guid>)
                                {
                                    filterDefinition = Builders<T>.Filter.Nin(cNowSearchParam.Name, (List<Guid>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<int>)
                                {
                                    filterDefinition = Builders<T>.Filter.Nin(cNowSearchParam.Name, (List<int>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<string>)
                                {
                                    filterDefinition = Builders<T>.Filter.Nin(cNowSearchParam.Name, (List<string>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<char>)
                                {
                                    filterDefinition = Builders<T>.Filter.Nin(cNowSearchParam.Name, (List<char>)cNowSearchParam.Value);
                                    break;
                                }
                                else if (cNowSearchParam.Value is List<decimal>)
                                {
                                    filterDefinition = Builders<T>.Filter.Nin(cNowSearchParam.Name, (List<decimal>)cNowSearchParam.Value);
                                    break;
                                }
                            }
                            break;
                    }
                }

                // Operator parts are checked after the param block. A part of neither kind leaves
                // filterDefinition null and is skipped below.
                if (cNowSearchPart is SearchOperator)
                {
                    // The operator is only remembered here and is applied to the next param that
                    // yields a clause. It is never cleared, so [A, And, B, C] gives A and B and C.
                    // With two operators in a row, only the second one counts.
                    cSearchOperator = (SearchOperator)cNowSearchPart;
                    continue;
                }

                // A param whose operator or value type had no matching case is dropped here and
                // leaves both the running filter and the pending operator unchanged.
                if (filterDefinition != null)
                {
                    // Until the first operator is seen, each new clause replaces the running one,
                    // so [A, B] returns B alone.
                    if (cSearchOperator == null)
                        serializedFilterDefinition = filterDefinition;
                    else
                    {
                        // Clauses join strictly left to right with no precedence: [A, And, B, Or,
                        // C] gives (A and B) or C, not A and (B or C).
                        switch (cSearchOperator.OperatorBtwClauses)
                        {
                            case OperatorBtwClause.And:
                                // The driver's & operator wraps the running filter and the new
                                // clause in an $and.
                                serializedFilterDefinition &= filterDefinition;
                                break;
                            case OperatorBtwClause.Or:
                                // | wraps them in an $or the same way. An OperatorBtwClause value
                                // other than And or Or matches neither case, so the clause is
                                // dropped and the running filter stays as it was.
                                serializedFilterDefinition |= filterDefinition;
                                break;
                        }
                    }
                }
            }
            DebugLogger.LogEnd("MongoGenericUtility", "GenerateFilterDefinition");
            // Null when the list is empty or no param produced a clause, so callers must handle a
            // null filter.
            return serializedFilterDefinition;
        }
    }
}
