/*
 * Names a list of work item models as a collection contract, so rows serialize as one list and can
 * nest under each model's links.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [CollectionDataContract(Name = "HorizontalMatrixDataSource ", Namespace = "")]
    public class HorizontalMatrixDataSource : List<HorizontalMatrixWIModel>
    {
    }
}
