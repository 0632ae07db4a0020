/*
 * One step of a test case: its action and expected result as text and as HTML, attachments, id,
 * step type and an identifier. A step can stand for a shared step through isSharedStep,
 * SharedStepId and SharedSteps, which holds more steps of this type and so can nest further.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;
using torneTo.Web.Common.Entities;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "testCasesStep ", Namespace = "")]
    public class TestCasesStep
    {
        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "expectedresult")]
        public string ExpectedResult { get; set; }

        [DataMember(Name = "actionInnerHtml")]
        public string ActionInnerHtml { get; set; }

        [DataMember(Name = "expectedresultInnerHtml")]
        public string ExpectedResultInnerHtml { get; set; }

        [DataMember(Name = "attachments")]
        public List<AttachmentInfo> Attachments { get; set; }

        /// <summary>
        /// Self-referencing; a null or empty list stops the nesting.
        /// </summary>
        [DataMember(Name = "sharedSteps")]
        public List<TestCasesStep> SharedSteps { get; set; }

        [DataMember(Name = "isSharedStep")]
        public bool isSharedStep { get; set; }

        [DataMember(Name = "sharedStepId")]
        public int SharedStepId { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "testStepType")]
        public String TestStepType { get; set; }

        [DataMember(Name = "stepIdentifier")]
        public String StepIdentifier { get; set; }

        /// <summary>
        /// Sets isSharedStep to false explicitly, which the bool default already gives.
        /// </summary>
        public TestCasesStep()
        {
            this.isSharedStep = false;
        }

    }
}
