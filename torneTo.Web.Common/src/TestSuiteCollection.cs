/*
 * A list of suite hierarchy entries named as one collection contract; test plans use it for both
 * suites and test cases.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [CollectionDataContract(Name = "TestSuiteCollection", Namespace = "")]
    public class TestSuiteCollection : List<TestSuiteHierarchy>
    {
    }
}
