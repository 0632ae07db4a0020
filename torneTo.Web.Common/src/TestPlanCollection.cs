/*
 * A list of test plans named as one collection contract, so many plans serialize as one list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [CollectionDataContract(Name = "TestPlanCollection", Namespace = "")]
    public class TestPlanCollection : List<TestPlanInfo>
    {
    }
}
