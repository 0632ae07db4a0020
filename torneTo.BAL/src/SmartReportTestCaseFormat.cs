/*
 * Turns one test case's steps, run results and parameter values into tables and forms of labelled
 * fields for a report view, kept as serialized strings or as row lists. The constructors record
 * option flags, then fill the parameter strings, the step row lists (recursing into shared steps)
 * and the results string. Nothing can be added later, because the setters are private. GetSteps
 * then picks among the prepared row lists, appends parameter collections read back from the stored
 * strings, and serializes the result. The flags passed to GetSteps should match those given at
 * construction, because the list for an option that was off stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.TestCases;

namespace torneTo.BAL
{
    /// <summary>
    /// used for smart report view
    /// </summary>
    internal class SmartReportTestCaseFormat
    {
        #region Private fields
        /// <summary>
        /// static fields
        /// </summary>
        private const string CONST_FIELDNAME_STEPS = "Steps";
        private const string CONST_FIELDNAME_ACTION = "Action";
        private const string CONST_FIELDNAME_EXPECTED_RESULT = "Expected result";
        private const string CONST_FIELDNAME_ATTACHMENTS = "Attachments";
        /// <summary>
        /// Class name set on every hyperlink built here, both for attachments and for the shared
        /// parameter.
        /// </summary>
        private const string CONST_FILE_CLICKEVENT_CLASS = "SFClick_Document";
        /// <summary>
        /// dynamic fields
        /// </summary>
        private bool mIsPreviewAttachmentAllowed;
        /// <summary>
        /// When false, nested shared steps are neither numbered nor collected, and both
        /// WithSubSteps lists stay empty.
        /// </summary>
        private bool mIsSubSharedStepsAllowed;
        private bool mIsParameterValuesAllowedInSteps;
        private bool mIsSharedParametersAllowedInSteps;
        private bool mIsSharedParameterAllowedInParameterField;
        /// <summary>
        /// Image previews of top-level steps only, with one row for each step that has any.
        /// </summary>
        private List<List<SmartReportMultipleFieldModel>> mAttachmentPreview = new List<List<SmartReportMultipleFieldModel>>();
        /// <summary>
        /// Same as mAttachmentPreview, but it also holds preview rows of nested shared steps; it is
        /// filled only when sub shared steps are allowed.
        /// </summary>
        private List<List<SmartReportMultipleFieldModel>> mAttachmentPreviewWithSubSteps = new List<List<SmartReportMultipleFieldModel>>();
        /// <summary>
        /// Rows of top-level steps; each row is Steps, Action, Expected result and Attachments.
        /// </summary>
        private List<List<SmartReportMultipleFieldModel>> mStepsField = new List<List<SmartReportMultipleFieldModel>>();
        /// <summary>
        /// Top-level and nested step rows in reading order. The row lists are the same instances
        /// held in mStepsField, not copies.
        /// </summary>
        private List<List<SmartReportMultipleFieldModel>> mStepsFieldWithSubSteps = new List<List<SmartReportMultipleFieldModel>>();
        private List<List<SmartReportMultipleFieldModel>> mTestParamters = new List<List<SmartReportMultipleFieldModel>>();
        #endregion

        #region Constructor definition
        /// <summary>
        /// ctor without data parameter
        /// </summary>
        /// <param name="testCaseID"></param>
        /// <param name="testSteps"></param>
        /// <param name="testResults"></param>
        /// <param name="includePreviewAttachment"></param>
        /// <param name="includeSubSharedSteps"></param>
        public SmartReportTestCaseFormat(int testCaseID, List<TestCasesStep> testSteps, List<TestCaseResultInfo> testResults, bool includePreviewAttachment, bool includeSubSharedSteps)
        {
            // The parameter flags stay false with this constructor, so ParameterValues and
            // SharedParameter stay null.
            this.ID = testCaseID;
            mIsPreviewAttachmentAllowed = includePreviewAttachment;
            mIsSubSharedStepsAllowed = includeSubSharedSteps;

            this.SetTestSteps(testSteps);
            this.SetTestResults(testResults);
        }

        /// <summary>
        /// ctor of a placeholder holding only the id (no steps or results fetched)
        /// </summary>
        public SmartReportTestCaseFormat(int testCaseID)
        {
            // Only ID is set: the step lists stay empty, so GetSteps gives the single placeholder
            // row, and TestResults stays null.
            this.ID = testCaseID;
        }

        /// <summary>
        /// ctor of a shared step: sub shared steps are not expanded
        /// </summary>
        public SmartReportTestCaseFormat(int testCaseID, List<TestCasesStep> testSteps, List<TestCaseResultInfo> testResults, bool includePreviewAttachment)
            : this(testCaseID, testSteps, testResults, includePreviewAttachment, false)
        {
        }

        /// <summary>
        /// ctor with new data parameter 
        /// </summary>
        /// <param name="testCaseID"></param>
        /// <param name="testSteps"></param>
        /// <param name="testResults"></param>
        /// <param name="testCaseStepsOutput"></param>
        public SmartReportTestCaseFormat(int testCaseID, List<TestCasesStep> testSteps, List<TestCaseResultInfo> testResults, TestCaseStepsOutput testCaseStepsOutput, TestCaseParameterOutput testCaseParameterOutput, TestCaseParameterValues testCaseParameterValues)
        {
            this.ID = testCaseID;
            // A null output object turns each of its options off.
            mIsPreviewAttachmentAllowed = testCaseStepsOutput?.isPreviewAttachment ?? false;
            mIsSubSharedStepsAllowed = testCaseStepsOutput?.isIncludeSubSharedSteps ?? false;
            mIsParameterValuesAllowedInSteps = testCaseStepsOutput?.isIncludeParameterValuesInSteps ?? false;
            mIsSharedParametersAllowedInSteps = testCaseStepsOutput?.isIncludeSharedParameterInSteps ?? false;
            mIsSharedParameterAllowedInParameterField = testCaseParameterOutput?.IsIncludeSharedParameterInParameterSection ?? false;
            // Parameter values are built when they are wanted in steps or when any
            // parameter-section output is supplied. Shared parameters also need the input to flag
            // them and to carry them.
            if (mIsParameterValuesAllowedInSteps || testCaseParameterOutput != null)
            {
                this.SetParameterValues(testCaseParameterValues);
                if (testCaseParameterValues != null && testCaseParameterValues.isContainSharedParameters && testCaseParameterValues.SharedParameters != null)
                {
                    this.SetSharedParameters(testCaseParameterValues, testCaseParameterOutput, testCaseStepsOutput);
                }
            }

            this.SetTestSteps(testSteps);
            this.SetTestResults(testResults);
        }
        #endregion

        #region Method definition
        /// <summary>
        /// Builds one table whose columns are the parameter names and whose rows are parallel
        /// values, and stores it serialized in ParameterValues.
        /// </summary>
        private void SetParameterValues(TestCaseParameterValues testCaseParameterValues)
        {
            DebugLogger.LogStart(nameof(SmartReportTestCaseFormat), "SetParameterValues");
            List<SmartReportMultipleFieldCollection> multipleFieldCollection = new List<SmartReportMultipleFieldCollection>();
            List<List<SmartReportMultipleFieldModel>> rowData = new List<List<SmartReportMultipleFieldModel>>();
            List<SmartReportMultipleFieldModel> rowValue = new List<SmartReportMultipleFieldModel>();
            // A non-null input with null ParamValues is skipped.
            if (testCaseParameterValues != null && testCaseParameterValues.ParamValues?.Count > 0)
            {
                var paramValues = testCaseParameterValues.ParamValues;
                if (paramValues != null && paramValues.Count > 0)
                {
                    try
                    {
                        // One queue per parameter, filled in the same order the keys are
                        // enumerated below, so values[j] belongs to the j-th key.
                        List<Queue<string>> values = new List<Queue<string>>();
                        foreach (var parameters in paramValues)
                        {
                            values.Add(new Queue<string>(parameters.Value));
                        }

                        // Walks the keys over and over, and each pass dequeues one value per key
                        // into one row. After the last key, j is set to -1 so the loop's increment
                        // restarts it at 0, and the loop stops once the first key's queue is
                        // empty. Example: a=[1,2] and b=[3,4] give rows {a:1,b:3} and {a:2,b:4}.
                        // The first key decides the row count. A shorter or empty queue for any
                        // key makes Dequeue throw; the outer catch logs it and ParameterValues
                        // stays null.
                        for (int j = 0; j < paramValues.Keys.Count; j++)
                        {
                            rowValue.Add(new SmartReportMultipleFieldModel(paramValues.Keys.ToList()[j])
                            {
                                Value = new List<SmartReportFieldValueModel>
                                {
                                    new SmartReportFieldValueModel(values[j].Dequeue(), SmartReportFieldValueModel.FieldTypeEnum.Text)
                                }

                            });

                            if (j == paramValues.Keys.Count - 1)
                            {
                                j = -1;
                                rowData.Add(rowValue);
                                rowValue = new List<SmartReportMultipleFieldModel>();

                                if (values[0].Count == 0)
                                {
                                    break;
                                }
                            }
                        }

                        multipleFieldCollection.Add(new SmartReportMultipleFieldCollection(SmartReportMultipleFieldCollection.FormatTypeEnum.Table)
                        {
                            Fields = rowData,
                        });
                        try
                        {
                            ParameterValues = CommonUtility.Serialize(multipleFieldCollection);
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex, nameof(SmartReportTestCaseFormat) + ".ParameterValues");
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex, nameof(SmartReportTestCaseFormat) + ".ParameterValues");
                    }
                }
            }
            DebugLogger.LogEnd(nameof(SmartReportTestCaseFormat), "SetParameterValues");
        }

        /// <summary>
        /// Builds a one-row form that links to the shared parameter set and lists this test case's
        /// parameter names, and stores it serialized in SharedParameter. Nothing is built unless
        /// shared parameters are wanted either in steps or in the parameter section.
        /// </summary>
        private void SetSharedParameters(TestCaseParameterValues testCaseParameterValues, TestCaseParameterOutput testCaseParameterOutput, TestCaseStepsOutput testCaseStepsOutput)
        {
            DebugLogger.LogStart(nameof(SmartReportTestCaseFormat), "SetSharedParameters");
            List<SmartReportMultipleFieldCollection> multipleFieldCollection = new List<SmartReportMultipleFieldCollection>();
            List<List<SmartReportMultipleFieldModel>> rowData = new List<List<SmartReportMultipleFieldModel>>();
            if (testCaseParameterValues.SharedParameters != null)
            {
                var sharedParameters = testCaseParameterValues.SharedParameters;
                var paramValues = testCaseParameterValues.ParamValues;
                // Names come from ParamValues; a null map gives no names.
                string sharedParamName = FormatSharedParametersName(paramValues?.Keys.ToList() ?? new List<string>());
                string uri = string.Empty;
                if (mIsSharedParametersAllowedInSteps || mIsSharedParameterAllowedInParameterField)
                {
                    // When both flags are set, the steps URI template wins over the
                    // parameter-section one if it is supplied.
                    if (mIsSharedParametersAllowedInSteps && testCaseStepsOutput?.SharedParamterUri != null)
                    {
                        if (testCaseStepsOutput?.SharedParamterUri != null)
                        {
                            // Example: a template ending in {SharedParameterId} with SharedParamId
                            // 42 gives the same text ending in 42. The placeholder match is
                            // case-sensitive.
                            uri = testCaseStepsOutput.SharedParamterUri.Replace("{SharedParameterId}", sharedParameters.SharedParamId.ToString());
                        }
                    }
                    else if (mIsSharedParameterAllowedInParameterField)
                    {
                        if (testCaseParameterOutput?.SharedParamterUri != null)
                        {
                            uri = testCaseParameterOutput.SharedParamterUri.Replace("{SharedParameterId}", sharedParameters.SharedParamId.ToString());
                        }
                    }

                    // If no template was supplied, uri stays empty and the link gets no Uri.
                    SmartReportFieldValueModel sharedParameterValue = new SmartReportFieldValueModel(sharedParameters.SharedParamId.ToString() + ": " + sharedParameters.SharedParamTitle, SmartReportFieldValueModel.FieldTypeEnum.Hyperlink)
                    {
                        Uri = string.IsNullOrEmpty(uri) ? null : new Uri(uri),
                        AddClassAttribute = true,
                        ClassName = CONST_FILE_CLICKEVENT_CLASS
                    };
                    // Second value of the same field: the parameter names, for example " @a @b".
                    // The link before it reads as the id, a colon and the title, for example "42:
                    // Login data".
                    SmartReportFieldValueModel value2 = new SmartReportFieldValueModel(sharedParamName, SmartReportFieldValueModel.FieldTypeEnum.Text);
                    // One field with an empty label holds both values, the link first.
                    rowData.Add(new List<SmartReportMultipleFieldModel>() {
                        new SmartReportMultipleFieldModel(string.Empty)
                        {
                            Value = new List<SmartReportFieldValueModel>()
                            {
                                sharedParameterValue,
                                value2
                            }
                        }
                    });
                    multipleFieldCollection.Add(new SmartReportMultipleFieldCollection(SmartReportMultipleFieldCollection.FormatTypeEnum.Form)
                    {
                        Fields = rowData,
                    });
                    try
                    {
                        this.SharedParameter = CommonUtility.Serialize(multipleFieldCollection);
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex, nameof(SmartReportTestCaseFormat) + ".SetSharedParameters");
                    }
                }
            }
            DebugLogger.LogEnd(nameof(SmartReportTestCaseFormat), "SetSharedParameters");
        }
        private string FormatSharedParametersName(List<string> paramNames)
        {
            string result = "";
            for (int i = 0; i < paramNames.Count; i++)
            {
                result = result + " @" + paramNames[i];
            }
            return result;
        }
        /// <summary>
        /// Appends one row per step to the row lists, recursing into a shared step's own steps when
        /// sub shared steps are allowed. parentStepIndex is 0 at the top level and the parent's
        /// number for nested steps. Example with sub steps allowed: A, B (shared, holding X and Y)
        /// and C give 1, 2, 3 in mStepsField and 1, 2, 2.1, 2.2, 3 in mStepsFieldWithSubSteps.
        /// </summary>
        private void SetTestSteps(List<TestCasesStep> steps, int parentStepIndex = 0)
        {
            List<SmartReportMultipleFieldModel> formatStepFields = null;

            if (steps == null || steps.Count == 0)
            {
                return;
            }

            string strStepIndex = "1";
            int subStepFirstIndex = 0, mainStepIndex = 0;
            SmartReportMultipleFieldModel attachmentFields = null;
            List<SmartReportMultipleFieldModel> previewFields = null;
            // Nested numbering needs both a parent number and the sub-steps option.
            bool isSharedSteps = (parentStepIndex > 0) && mIsSubSharedStepsAllowed;
            for (int i = 0; i < steps.Count; i++)
            {
                TestCasesStep step = steps[i];
                if (step != null)
                {
                    if (isSharedSteps)
                    {
                        subStepFirstIndex++;
                        strStepIndex = string.Format("{0}.{1}", parentStepIndex, subStepFirstIndex);
                    }
                    else
                    {
                        subStepFirstIndex = 0;
                        // Top-level numbers come from the list position, so a null entry still
                        // uses up a number: A, null, C are numbered 1 and 3.
                        mainStepIndex = i + 1;
                        strStepIndex = mainStepIndex.ToString();
                    }

                    formatStepFields = CreateStepsFieldModel(strStepIndex, step.ActionInnerHtml, step.ExpectedResultInnerHtml);

                    // previewFields is null when the step has no attachments. attachmentFields
                    // always receives an Attachments field, so every row has four columns.
                    previewFields = CreateStepsAttachmentFieldModel(step.Attachments, out attachmentFields);
                    formatStepFields.Add(attachmentFields);
                    // Nested rows go only into the WithSubSteps lists. With the option on,
                    // top-level rows go into both lists as the same list instance.
                    if (!isSharedSteps)
                    {
                        mStepsField.Add(formatStepFields);
                    }

                    if (mIsSubSharedStepsAllowed)
                    {
                        mStepsFieldWithSubSteps.Add(formatStepFields);
                    }

                    if (mIsPreviewAttachmentAllowed && previewFields != null && previewFields.Count > 0)
                    {
                        if (!isSharedSteps)
                        {
                            mAttachmentPreview.Add(previewFields);
                        }

                        if (mIsSubSharedStepsAllowed)
                        {
                            mAttachmentPreviewWithSubSteps.Add(previewFields);
                        }
                    }

                    // Only steps marked shared with a non-empty list are expanded. The recursion
                    // passes this step's number, so its children become N.1, N.2 and so on.
                    if (step.isSharedStep && mIsSubSharedStepsAllowed && step.SharedSteps != null && step.SharedSteps.Count > 0)
                    {
                        this.SetTestSteps(step.SharedSteps, mainStepIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a collection with one placeholder row: empty Steps, Action and Expected result,
        /// plus an Attachments field holding one empty text value. GetSteps uses it when there are
        /// no top-level steps.
        /// </summary>
        private SmartReportMultipleFieldCollection CreateStepsEmptyFieldModel(SmartReportMultipleFieldCollection.FormatTypeEnum formatType)
        {
            SmartReportMultipleFieldCollection collection = new SmartReportMultipleFieldCollection(formatType);
            List<SmartReportMultipleFieldModel> formatStepFields = null;

            formatStepFields = this.CreateStepsFieldModel(string.Empty, string.Empty, string.Empty);
            SmartReportMultipleFieldModel attachmentFields = null;
            CreateStepsAttachmentFieldModel(null, out attachmentFields);
            formatStepFields.Add(attachmentFields);
            collection.Fields = new List<List<SmartReportMultipleFieldModel>> {
                formatStepFields
            };

            return collection;
        }

        private List<SmartReportMultipleFieldModel> CreateStepsFieldModel(string stepIndex, string action, string ExpectedResult)
        {
            return new List<SmartReportMultipleFieldModel> {
                new SmartReportMultipleFieldModel(CONST_FIELDNAME_STEPS)
                {
                    Value = new List<SmartReportFieldValueModel> {
                        new SmartReportFieldValueModel(stepIndex, SmartReportFieldValueModel.FieldTypeEnum.Text),
                    }
                },
                new SmartReportMultipleFieldModel(CONST_FIELDNAME_ACTION)
                {
                    Value = new List<SmartReportFieldValueModel> {
                        new SmartReportFieldValueModel(action, SmartReportFieldValueModel.FieldTypeEnum.Text),
                    }
                },
                new SmartReportMultipleFieldModel(CONST_FIELDNAME_EXPECTED_RESULT)
                {
                    Value = new List<SmartReportFieldValueModel> {
                        new SmartReportFieldValueModel(ExpectedResult, SmartReportFieldValueModel.FieldTypeEnum.Text),
                    }
                }
            };
        }

        /// <summary>
        /// Returns preview rows for image attachments and, through the out parameter, one
        /// Attachments field with a hyperlink per named attachment. With no attachments the return
        /// is null and the field holds a single empty text value. Otherwise the return is a list
        /// that may be empty, and the field holds no values if no entry had a file name.
        /// </summary>
        private List<SmartReportMultipleFieldModel> CreateStepsAttachmentFieldModel(List<AttachmentInfo> attachmentInfos, out SmartReportMultipleFieldModel attachmentFieldModels)
        {
            List<SmartReportMultipleFieldModel> modelList = null;

            if (attachmentInfos == null || attachmentInfos.Count == 0)
            {
                attachmentFieldModels = new SmartReportMultipleFieldModel(CONST_FIELDNAME_ATTACHMENTS)
                {
                    Value = new List<SmartReportFieldValueModel>()
                        {
                            new SmartReportFieldValueModel(string.Empty, SmartReportFieldValueModel.FieldTypeEnum.Text)
                        }
                };

                return modelList;
            }

            bool isImageType = false;
            List<SmartReportFieldValueModel> modelValues = new List<SmartReportFieldValueModel>();
            modelList = new List<SmartReportMultipleFieldModel>();

            for (int i = 0; i < attachmentInfos.Count; i++)
            {
                var attachmentInfo = attachmentInfos[i];
                // Null entries and entries without a file name are skipped without logging.
                if (attachmentInfo != null && !string.IsNullOrEmpty(attachmentInfo.FileName))
                {
                    try
                    {
                        string fileExt = System.IO.Path.GetExtension(attachmentInfo.FileName);
                        string fileName = System.IO.Path.GetFileNameWithoutExtension(attachmentInfo.FileName);
                        // The extension keeps its dot and is compared case-sensitively with the
                        // list, so "a.png" counts as an image and "a.PNG" does not.
                        isImageType = !string.IsNullOrEmpty(fileExt) && CONST_IMG_FILE_EXT.Contains(fileExt);
                        modelValues.Add(new SmartReportFieldValueModel(attachmentInfo.FileName, SmartReportFieldValueModel.FieldTypeEnum.Hyperlink)
                        {
                            Uri = attachmentInfo.Uri,
                            AddClassAttribute = true,
                            ClassName = CONST_FILE_CLICKEVENT_CLASS
                        });

                        // A preview row is labelled with the file name minus its extension and
                        // holds one image value pointing at the attachment's Uri.
                        if (mIsPreviewAttachmentAllowed & isImageType)
                        {
                            modelList.Add(new SmartReportMultipleFieldModel(fileName)
                            {
                                Value = new List<SmartReportFieldValueModel>
                                {
                                    new SmartReportFieldValueModel(string.Empty, SmartReportFieldValueModel.FieldTypeEnum.Image)
                                    {
                                        Uri = attachmentInfo.Uri
                                    }
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one attachment is logged, and the loop moves on to the next
                        // one.
                        DebugLogger.LogError(ex, nameof(SmartReportTestCaseFormat) + ".CreateStepsAttachmentFieldModel");
                    }
                }
            }

            attachmentFieldModels = new SmartReportMultipleFieldModel(CONST_FIELDNAME_ATTACHMENTS)
            {
                Value = modelValues
            };

            return modelList;
        }

        /// <summary>
        /// Serializes a one-table collection into TestResults, with one row per non-null result and
        /// Configuration, Build and Outcome columns.
        /// </summary>
        private void SetTestResults(List<TestCaseResultInfo> testResultsInfo)
        {
            List<SmartReportMultipleFieldCollection> multipleFieldCollection = new List<SmartReportMultipleFieldCollection>();
            List<List<SmartReportMultipleFieldModel>> rowData = new List<List<SmartReportMultipleFieldModel>>();
            List<SmartReportMultipleFieldModel> rowValue = null;

            if (testResultsInfo != null && testResultsInfo.Count > 0)
            {
                for (int i = 0; i < testResultsInfo.Count; i++)
                {
                    var testResultInfo = testResultsInfo[i];
                    if (testResultInfo != null)
                    {
                        rowValue = new List<SmartReportMultipleFieldModel>();
                        rowValue.Add(new SmartReportMultipleFieldModel("Configuration")
                        {
                            Value = new List<SmartReportFieldValueModel>
                            {
                                new SmartReportFieldValueModel(testResultInfo.ConfigurationName, SmartReportFieldValueModel.FieldTypeEnum.Text),
                            }
                        });

                        rowValue.Add(new SmartReportMultipleFieldModel("Build")
                        {
                            Value = new List<SmartReportFieldValueModel>
                            {
                                new SmartReportFieldValueModel(testResultInfo.BuildNumber, SmartReportFieldValueModel.FieldTypeEnum.Text),
                            }
                        });

                        rowValue.Add(new SmartReportMultipleFieldModel("Outcome")
                        {
                            Value = new List<SmartReportFieldValueModel>
                            {
                                new SmartReportFieldValueModel(testResultInfo.Outcome, SmartReportFieldValueModel.FieldTypeEnum.Text),
                            }
                        });

                        rowData.Add(rowValue);
                    }
                }
            }

            // With no usable results, one row with the three labels and null values is added so
            // the table still shows its columns.
            if (rowData.Count == 0)
            {
                rowValue = new List<SmartReportMultipleFieldModel>();
                rowValue.Add(new SmartReportMultipleFieldModel("Configuration")
                {
                    Value = null
                });

                rowValue.Add(new SmartReportMultipleFieldModel("Build")
                {
                    Value = null
                });

                rowValue.Add(new SmartReportMultipleFieldModel("Outcome")
                {
                    Value = null
                });

                rowData.Add(rowValue);
            }

            multipleFieldCollection.Add(new SmartReportMultipleFieldCollection(SmartReportMultipleFieldCollection.FormatTypeEnum.Table)
            {
                Fields = rowData,
            });

            try
            {
                // On failure the error is logged and TestResults stays null.
                TestResults = CommonUtility.Serialize(multipleFieldCollection);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, nameof(SmartReportTestCaseFormat) + ".SetTestResults");
            }
        }

        /// <summary>
        /// Get list of SmartReportMultipleFieldCollection for steps as string
        /// </summary>
        /// <returns></returns>
        public string GetSteps(bool includePreviewAttachment, bool includeSubSharedSteps, bool isParameterValues, bool isSharedParameters)
        {
            // The flags pick among lists filled at construction. If a flag is on here but was off
            // then, its list is empty and that collection has no rows.
            string jsonOutput = string.Empty;
            List<SmartReportMultipleFieldCollection> multipleFieldCollection = new List<SmartReportMultipleFieldCollection>();
            // Emptiness is judged by top-level rows alone. In that case only the placeholder is
            // returned and no parameters are appended.
            if (mStepsField == null || mStepsField.Count == 0)
            {
                multipleFieldCollection.Add(CreateStepsEmptyFieldModel(SmartReportMultipleFieldCollection.FormatTypeEnum.Table));
            }
            else
            {
                if (includeSubSharedSteps)
                {
                    multipleFieldCollection.Add(new SmartReportMultipleFieldCollection(SmartReportMultipleFieldCollection.FormatTypeEnum.Table)
                    {
                        Fields = mStepsFieldWithSubSteps,
                    });

                    // Previews follow the steps table as a separate form collection; the preview
                    // list may be empty when no step had an image.
                    if (includePreviewAttachment)
                    {
                        multipleFieldCollection.Add(new SmartReportMultipleFieldCollection(SmartReportMultipleFieldCollection.FormatTypeEnum.Form)
                        {
                            Fields = mAttachmentPreviewWithSubSteps,
                        });
                    }
                }
                else
                {
                    multipleFieldCollection.Add(new SmartReportMultipleFieldCollection(SmartReportMultipleFieldCollection.FormatTypeEnum.Table)
                    {
                        Fields = mStepsField,
                    });

                    if (includePreviewAttachment)
                    {
                        multipleFieldCollection.Add(new SmartReportMultipleFieldCollection(SmartReportMultipleFieldCollection.FormatTypeEnum.Form)
                        {
                            Fields = mAttachmentPreview,
                        });
                    }
                }

                if (isParameterValues || isSharedParameters)
                {
                    // GetTestParameters takes the shared flag first, so the arguments here are in
                    // the opposite order to this method's parameters.
                    multipleFieldCollection.AddRange(GetTestParameters(isSharedParameters, isParameterValues));
                }
            }

            try
            {
                // An empty string is returned if serialization fails.
                jsonOutput = CommonUtility.Serialize(multipleFieldCollection);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, nameof(SmartReportTestCaseFormat) + ".GetSteps");
            }

            return jsonOutput;
        }
        /// <summary>
        /// Rebuilds collections from the stored serialized strings: the shared-parameter form
        /// first, then the values table. Nothing is returned unless ParameterValues is set, even
        /// when only the shared parameter is asked for.
        /// </summary>
        public List<SmartReportMultipleFieldCollection> GetTestParameters(bool isSharedParameters, bool isParameterValues)
        {
            List<SmartReportMultipleFieldCollection> testParameterFields = new List<SmartReportMultipleFieldCollection>();
            if (!string.IsNullOrEmpty(ParameterValues))
            {
                if (isSharedParameters)
                {
                    List<SmartReportMultipleFieldCollection> sharedParameters = CommonUtility.Deserialize<List<SmartReportMultipleFieldCollection>>(SharedParameter);
                    this.CreateMultipleFieldCollection(sharedParameters, ref testParameterFields);
                }
                if (isParameterValues)
                {
                    List<SmartReportMultipleFieldCollection> parameterValues = CommonUtility.Deserialize<List<SmartReportMultipleFieldCollection>>(ParameterValues);
                    this.CreateMultipleFieldCollection(parameterValues, ref testParameterFields);
                }
            }
            return testParameterFields;
        }
        /// <summary>
        /// Copies each deserialized collection into a new one built from its Type text. When Type
        /// does not parse, TryParse leaves the enum's zero value. The Fields lists are reused, not
        /// copied.
        /// </summary>
        private void CreateMultipleFieldCollection(List<SmartReportMultipleFieldCollection> multipleFieldCollection, ref List<SmartReportMultipleFieldCollection> testParameterFields)
        {
            if (multipleFieldCollection != null && multipleFieldCollection.Count > 0)
            {
                foreach (var sharedParameter in multipleFieldCollection)
                {
                    SmartReportMultipleFieldCollection.FormatTypeEnum outType;
                    System.Enum.TryParse(sharedParameter.Type, out outType);
                    testParameterFields.Add(new SmartReportMultipleFieldCollection(outType)
                    {
                        Fields = sharedParameter.Fields
                    });
                }
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets SmartReportMultipleFieldCollection for test results in Json format
        /// </summary>
        public string TestResults { get; private set; }

        /// <summary>
        /// Gets SmartReportMultipleFieldCollection for parameter values in Json format
        /// </summary>
        public string ParameterValues { get; private set; }
        /// <summary>
        /// Gets the serialized shared-parameter form; it is null unless SetSharedParameters ran and
        /// serialization succeeded.
        /// </summary>
        public string SharedParameter { get; private set; }
        #endregion

        /// <summary>
        /// Image extensions in lower case with a leading dot, the same form Path.GetExtension
        /// returns. Matching is exact, so upper-case extensions are not treated as images.
        /// </summary>
        private static List<string> CONST_IMG_FILE_EXT = new List<string>()
        {
            ".jpg", ".jpeg", ".jif", ".jfif", ".jp2", ".jpx", ".j2k", ".j2c", ".fpx", ".pcd", ".jfif", ".exif", ".tiff", ".tif", ".gif", ".bmp", ".png", ".ppm", ".pgm", ".pbm", ".pnm"
        };
    }
}
