/*
 * Describes the fixed fields of test artifacts that are handled as virtual work items, keyed by
 * five exact type names. GetFields checks a name against VirtualWorkitemTypes, picks the matching
 * private getter and returns that getter's list sorted by Name, or null for any other name.
 * IsVirtualWorkitemType applies the same membership test, so it returns true exactly when
 * GetFields returns a list. The only shared state is the static readonly name strings and the two
 * lists built from them when the type is initialized; the field lists themselves are built anew on
 * every read. Both public methods pair a DebugLogger start call with an end call on every return
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Fixed field lists for test artifacts shown as virtual work items, looked up by type name.
    /// </summary>
    public static class VirtualWorkItemMappedFields
    {
		/// <summary>
		/// These are static readonly fields, not const, so the lists below see their values only
		/// because they come first in the file. Static field initializers run in textual order, and
		/// a list moved above these lines would be filled with nulls. Callers must pass the plural
		/// "Test Results" exactly.
		/// </summary>
		public static readonly string CONST_TEST_RESULT = "Test Results";
        /// <summary>
        /// Names are matched by ordinal equality, so "test run", or "Test Run" with a trailing
        /// space, is not a virtual type, and GetFields returns null for it.
        /// </summary>
        public static readonly string CONST_TEST_RUN = "Test Run";
        /// <summary>
        /// Step runs are the only type here with Action, Expected Result and Iteration fields;
        /// their getter is TestStepRunWITypeFields.
        /// </summary>
        public static readonly string CONST_TEST_STEP_RUN = "Test Step Run";
        /// <summary>
        /// Test Point has 17 fields, including the Steps and resolution fields that the Test Case
        /// Result list leaves out.
        /// </summary>
        public static readonly string CONST_TEST_POINT = "Test Point";
        /// <summary>
        /// This name and the next two feed only RequirementCategoryWITypes. None of them is in
        /// VirtualWorkitemTypes, so GetFields returns null and IsVirtualWorkitemType returns false
        /// for them.
        /// </summary>
        public static readonly string CONST_REQUIREMENT_WITYPE = "Requirement";
        public static readonly string CONST_USERSTORY_WITYPE = "User Story";
        public static readonly string CONST_PBI_WITYPE = "Product Backlog Item";
        /// <summary>
        /// This name is singular, while CONST_TEST_RESULT is plural, and each one maps to its own
        /// field list.
        /// </summary>
        public static readonly string CONST_TEST_CASE_RESULT = "Test Case Result";
        /// <summary>
        /// GetFields and IsVirtualWorkitemType accept only names in this list; the lookup is
        /// ordinal and case-sensitive.
        /// </summary>
        public static readonly List<string> VirtualWorkitemTypes = new List<string>() { CONST_TEST_RESULT, CONST_TEST_RUN, CONST_TEST_STEP_RUN, CONST_TEST_POINT , CONST_TEST_CASE_RESULT};
        /// <summary>
        /// Work item type names treated as the requirement category.
        /// </summary>
        public static readonly List<string> RequirementCategoryWITypes = new List<string>() { CONST_REQUIREMENT_WITYPE, CONST_PBI_WITYPE, CONST_USERSTORY_WITYPE };

        /// <summary>
        /// Returns the field list for a virtual type sorted by Name, or null when the type is empty
        /// or not listed.
        /// </summary>
        public static List<WorkItemFieldsInfo> GetFields(string virtualWorkitemType)
        {
            // Both return paths below call LogEnd to match this start entry: the early null return
            // and the normal one. Any new return added in between would also need its own end
            // call.
            DebugLogger.LogStart("VirtualWorkItemTypeFields", "GetFields");
            // Stays null for an unknown type, so callers must check for null, not for an empty
            // list.
            List<WorkItemFieldsInfo> fields = null;
            //check if virtual wi type is null or virtual wi type is not a list of supported virtual wi types.
            if (string.IsNullOrEmpty(virtualWorkitemType) || !VirtualWorkitemTypes.Contains(virtualWorkitemType))
            {
                // Concatenating a null type appends nothing, so a null name and an empty name
                // produce the same message.
                DebugLogger.LogDebug("virtual workitem type is null or not a virtual vWiType: " + virtualWorkitemType);
                DebugLogger.LogEnd("VirtualWorkItemTypeFields", "GetFields");
                // fields is still null at this point, so an unknown or empty type yields null
                // rather than an empty list.
                return fields;
            }
            //get supported virtual wi type fields.
            if (CONST_TEST_RESULT == virtualWorkitemType)
            {
                // Each branch compares with ==, which on strings is ordinal value equality, the
                // same test that Contains applies above.
                fields = TestResultWITypeFields;
            }
            else if (CONST_TEST_POINT == virtualWorkitemType)
            {
                // Reading TestPointWITypeFields runs its getter, which creates 17 new entries on
                // each call.
                fields = TestPointWITypeFields;
            }
            else if (CONST_TEST_RUN == virtualWorkitemType)
            {
                // Test Run gets 11 fields and is the only type with a State field bound to
                // System.State.
                fields = TestRunWITypeFields;
            }
            else if (CONST_TEST_STEP_RUN == virtualWorkitemType)
            {
                // Step runs get 11 fields, and none of them is a test case, plan or suite id.
                fields = TestStepRunWITypeFields;
            }
            else if(CONST_TEST_CASE_RESULT == virtualWorkitemType)
            {
                // This is the last listed name, so every entry of VirtualWorkitemTypes has a
                // branch, and fields cannot stay null once the membership check has passed. A
                // sixth name added to the list without a branch here would return null even though
                // IsVirtualWorkitemType reports true for it.
                fields = TestCaseResultWITypeFields;
            }
            //If fields are present, sort fields in alphabetical order.
            if (fields != null)
            {
                // Each getter builds a new list, so sorting and returning it never changes a
                // shared copy.
                if (fields.Count > 1)
                {
                    // Sorting is by Name, not Label: the Test Step Run "Iteration No." label sorts
                    // as "Iteration".
                    fields = fields.OrderBy(x => x.Name).ToList();
                }
            }
            // For example, "Test Run" sorts as Attachment, Complete Date, ID, Is Automated, Owner,
            // Pass Test, Start Date, State, Title, Total Results, Unanalyzed Test. OrderBy uses
            // the default string comparer, which is culture-sensitive, and it keeps the original
            // order for equal names.
            DebugLogger.LogEnd("VirtualWorkItemTypeFields", "GetFields");
            // Each of the five virtual types yields a non-null, non-empty list; only the early
            // return above yields null.
            return fields;
        }

        /// <summary>
        /// True only for a non-empty name that exactly matches an entry in VirtualWorkitemTypes.
        /// </summary>
        public static bool IsVirtualWorkitemType(string virtualWorkitemType)
        {
            // This method builds no field list; it only tests whether the name is listed.
            DebugLogger.LogStart("VirtualWorkItemTypeFields", "IsVirtualWorkitemType");
            // The value starts as false, so null, empty and unlisted names all fall through to the
            // end with false.
            bool isVirtualWi = false;
            // This is the same two-part test that GetFields uses. "Test Point" passes, while
            // "Requirement" and "test point" fail because the lookup is exact.
            if (!String.IsNullOrEmpty(virtualWorkitemType)
                && VirtualWorkitemTypes.Contains(virtualWorkitemType))
            {
                // Only accepted names are logged here, so a rejected name leaves no debug entry,
                // whereas GetFields logs the names it rejects.
                DebugLogger.LogDebug("virtual workitem type is valid vWiType: " + virtualWorkitemType);
                isVirtualWi = true;
            }
            // The method has a single exit, so one LogEnd call covers both outcomes.
            DebugLogger.LogEnd("VirtualWorkItemTypeFields", "IsVirtualWorkitemType");
            return isVirtualWi;
        }
        /// <summary>
        /// Each read builds a new list, so callers may change it without affecting later calls.
        /// </summary>
        static List<WorkItemFieldsInfo> TestPointWITypeFields
        {
            // Entries are listed in a fixed order, but GetFields reorders them by Name, so this
            // order never reaches its callers.
            get
            {
				// Type is free text rather than an enum. This list uses Integer, String and Html,
				// with Build Number typed Integer and both dates typed String.
				return new List<WorkItemFieldsInfo> {
					new WorkItemFieldsInfo()
					{
						// ID and Title use the standard System reference names; most other fields
						// use their display name as reference name.
						Label = "ID",
						ReferenceName = "System.Id",
                        Name = "ID",
                        Type  = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Title",
						ReferenceName = "System.Title",
                        Name = "Title",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Config Name",
						ReferenceName = "Config Name",
                        Name = "Config Name",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Outcome",
						ReferenceName = "Outcome",
                        Name = "Outcome",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Plan Id",
						ReferenceName = "Plan Id",
                        Name = "Plan Id",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Suite Id",
						ReferenceName = "Suite Id",
                        Name = "Suite Id",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Test Case Id",
						ReferenceName = "Test Case Id",
                        Name = "Test Case Id",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Tester",
						ReferenceName = "Tester",
                        Name = "Tester",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Last Updated By",
						ReferenceName = "Last Updated By",
                        Name = "Last Updated By",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Is Automated",
						ReferenceName = "Is Automated",
                        Name = "Is Automated",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Build Number",
						ReferenceName = "Build Number",
                        Name = "Build Number",
                        Type  = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Last Updated Date",
						ReferenceName = "Last Updated Date",
                        Name = "Last Updated Date",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Last Step Expected Result",
						ReferenceName = "Last Step Expected Result",
                        Name = "Last Step Expected Result",
                        Type = "Html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Steps",
						ReferenceName = "Microsoft.VSTS.TCM.Steps",
                        Name = "Steps",
                        Type = "Html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Resolved By",
						ReferenceName = "Microsoft.VSTS.Common.ResolvedBy",
                        Name = "Resolved By",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Resolved Date",
						ReferenceName = "Microsoft.VSTS.Common.ResolvedDate",
                        Name = "Resolved Date",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Last Step Run Comment",
						ReferenceName = "Last Step Run Comment",
                        Name = "Last Step Run Comment",
                        Type = "String"
					}
				};
            }
        }

        /// <summary>
        /// Same fields as Test Point up to Last Updated Date, without steps, resolution or last
        /// step fields.
        /// </summary>
        static List<WorkItemFieldsInfo> TestCaseResultWITypeFields
        {
            // This list and the Test Point list are separate literals, so editing a shared field
            // such as Build Number in one leaves the other unchanged.
            get
            {
                // Unlike the Test Point and Test Result lists, this list has no Html field; every
                // entry is Integer or String.
                return new List<WorkItemFieldsInfo> {
                    new WorkItemFieldsInfo()
                    {
                        // ID is typed Integer, as it is in every list, while Test Case Id, Plan Id
                        // and Suite Id are typed String.
                        Label = "ID",
                        ReferenceName = "System.Id",
                        Name = "ID",
                        Type  = "Integer"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Title",
                        ReferenceName = "System.Title",
                        Name = "Title",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Config Name",
                        ReferenceName = "Config Name",
                        Name = "Config Name",
                        Type  = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Outcome",
                        ReferenceName = "Outcome",
                        Name = "Outcome",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Plan Id",
                        ReferenceName = "Plan Id",
                        Name = "Plan Id",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Suite Id",
                        ReferenceName = "Suite Id",
                        Name = "Suite Id",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Test Case Id",
                        ReferenceName = "Test Case Id",
                        Name = "Test Case Id",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Tester",
                        ReferenceName = "Tester",
                        Name = "Tester",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Last Updated By",
                        ReferenceName = "Last Updated By",
                        Name = "Last Updated By",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Is Automated",
                        ReferenceName = "Is Automated",
                        Name = "Is Automated",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Build Number",
                        ReferenceName = "Build Number",
                        Name = "Build Number",
                        Type  = "Integer"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Last Updated Date",
                        ReferenceName = "Last Updated Date",
                        Name = "Last Updated Date",
                        Type = "String"
                    }
                };
            }
        }

        /// <summary>
        /// Each read builds a new list of step run fields.
        /// </summary>
        static List<WorkItemFieldsInfo> TestStepRunWITypeFields
        {
            // Only ID, Title, Attachment, Outcome, Completed Date and Test Parameters also appear
            // in other lists; the remaining fields exist only for step runs.
            get
            {
				// Action, Attachment and Test Parameters are typed Html, while Comment and
				// Expected Result are typed String.
				return new List<WorkItemFieldsInfo> {
					new WorkItemFieldsInfo()
					{
						// Step ID is typed "double", lower case, unlike the capitalized type names
						// elsewhere.
						Label = "ID",
						ReferenceName = "System.Id",
                        Name = "ID",
                        Type  = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Title",
						ReferenceName = "System.Title",
                        Name = "Title",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Action",
						ReferenceName = "Action",
                        Name = "Action",
                        Type = "Html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Attachment",
						ReferenceName = "Attachment",
                        Name = "Attachment",
                        Type = "Html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Comment",
						ReferenceName = "Comment",
                        Name = "Comment",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Completed Date",
						ReferenceName = "Completed Date",
                        Name = "Completed Date",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Expected Result",
						ReferenceName = "Expected Result",
                        Name = "Expected Result",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Iteration No.",
						ReferenceName = "Iteration",
                        Name = "Iteration",
                        Type = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Outcome",
						ReferenceName = "Outcome",
                        Name = "Outcome",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Test Parameters",
						ReferenceName = "Test Parameters",
                        Name = "Test Parameters",
                        Type = "Html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Step ID",
						ReferenceName = "Step ID",
                        Name = "Step ID",
                        Type = "double"
					}
				};
            }
        }

        /// <summary>
        /// Each read builds a new list of test run fields.
        /// </summary>
        static List<WorkItemFieldsInfo> TestRunWITypeFields
        {
            // Is Automated is typed Boolean here but String in the Test Point and Test Case Result
            // lists, so code keyed on Type sees different kinds for the same Name. State is the
            // only entry in any list whose Type is "State".
            get
            {
                // Start Date and Complete Date are typed DateTime here, while the other lists type
                // their date fields as String. The name Complete Date also differs from Completed
                // Date, used by step runs and results, so matching by Name treats them as separate
                // fields.
                return new List<WorkItemFieldsInfo> {
                    new WorkItemFieldsInfo()
                    {
                        // Total Results is typed String, although Pass Test and Unanalyzed Test,
                        // the other counts in this list, are typed Integer.
                        Label = "ID",
                        ReferenceName = "System.Id",
                        Name = "ID",
                        Type  = "Integer"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Title",
                        ReferenceName = "System.Title",
                        Name = "Title",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "State",
                        ReferenceName = "System.State",
                        Name = "State",
                        Type  = "State"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Complete Date",
                        ReferenceName = "Complete Date",
                        Name = "Complete Date",
                        Type = "DateTime"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Is Automated",
                        ReferenceName = "Is Automated",
                        Name = "Is Automated",
                        Type = "Boolean"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Owner",
                        ReferenceName = "Owner",
                        Name = "Owner",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Pass Test",
                        ReferenceName = "Pass Test",
                        Name = "Pass Test",
                        Type = "Integer"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Start Date",
                        ReferenceName = "Start Date",
                        Name = "Start Date",
                        Type = "DateTime"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Total Results",
                        ReferenceName = "Total Results",
                        Name = "Total Results",
                        Type = "String"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Unanalyzed Test",
                        ReferenceName = "Unanalyzed Test",
                        Name = "Unanalyzed Test",
                        Type = "Integer"
                    },
                    new WorkItemFieldsInfo()
                    {
                        Label = "Attachment",
                        ReferenceName = "Attachment",
                        Name = "Attachment",
                        Type = "Html"
                    }
                };
            }
        }

        /// <summary>
        /// Each read builds a new list of test result fields.
        /// </summary>
        static List<WorkItemFieldsInfo> TestResultWITypeFields
        {
            // At 21 entries, this is the largest list. GetFields sorts it by Name, so the entry
            // labelled "Duration in Ms" sorts as Duration.
            get
            {
				// Result Attachment and Attachment are two separate Html fields, told apart by
				// Name. Completed Date is typed String here, as it is for step runs, not DateTime
				// as in the Test Run list.
				return new List<WorkItemFieldsInfo> {
					new WorkItemFieldsInfo()
					{
						// "Details" uses type "html" in lower case, while other HTML fields use
						// "Html"; type comparisons elsewhere must allow for this.
						Label = "ID",
						ReferenceName = "System.Id",
                        Name = "ID",
                        Type  = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Title",
						ReferenceName = "System.Title",
                        Name = "Title",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Plan Id",
						ReferenceName = "Plan Id",
                        Name = "Plan Id",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Suite Id",
						ReferenceName = "Suite Id",
                        Name = "Suite Id",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Test Case Id",
						ReferenceName = "Test Case Id",
                        Name = "Test Case Id",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Duration in Ms",
						ReferenceName = "Duration",
                        Name = "Duration",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Last Updated By",
						ReferenceName = "Last Updated By",
                        Name = "Last Updated By",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Outcome",
						ReferenceName = "Outcome",
                        Name = "Outcome",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Run By",
						ReferenceName = "Run By",
                        Name = "Run By",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Config Name",
						ReferenceName = "Config Name",
                        Name = "Config Name",
                        Type  = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Completed Date",
						ReferenceName = "Completed Date",
                        Name = "Completed Date",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Pass Test",
						ReferenceName = "Pass Test",
                        Name = "Pass Test",
                        Type = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Failed Tests",
						ReferenceName = "Failed Tests",
                        Name = "Failed Tests",
                        Type = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Total Test steps",
						ReferenceName = "Total Test steps",
                        Name = "Total Test steps",
                        Type = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Unspecified Tests",
						ReferenceName = "Unspecified Tests",
                        Name = "Unspecified Tests",
                        Type = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Test Parameters",
						ReferenceName = "Test Parameters",
                        Name = "Test Parameters",
                        Type = "Html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Details",
						ReferenceName = "Details",
                        Name = "Details",
                        Type = "html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Detail Comments",
						ReferenceName = "Detail Comments",
                        Name = "Detail Comments",
                        Type = "String"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Result Attachment",
						ReferenceName = "Result Attachment",
                        Name = "Result Attachment",
                        Type = "Html"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Build Number",
						ReferenceName = "Build Number",
                        Name = "Build Number",
                        Type  = "Integer"
					},
					new WorkItemFieldsInfo()
					{
						Label = "Attachment",
						ReferenceName = "Attachment",
                        Name = "Attachment",
                        Type = "Html"
					}
				};
            }
        }

    }
}
