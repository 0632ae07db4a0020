/*
 * A list of detailed test case records named as one collection contract, so many cases serialize
 * as a single list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [CollectionDataContract(Name = "TestCaseDetailedCollection ", Namespace = "")]
    public class TestCaseDetailedCollection : List<TestCaseDetailedInfo>
    {
    }
}
