/*
 * Declares a WCF service contract with one POST operation at the aliceBot/publishBacklogWorkItems
 * route, which takes the publish request as a string and returns a string.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace torneTo.Web.Services
{
    /// <summary>
    /// No RequestFormat or ResponseFormat is set on the operation, so WCF's defaults apply.
    /// </summary>
    [ServiceContract]
    public interface IAliceBotService
    {
        #region AliceBot APIs

        /// <summary>
        /// Publishes the work items to the backlog
        /// </summary>
        /// <param name="publishBacklogJsonData"></param>
        /// <returns></returns>
        [OperationContract(Name = "PublishBacklogWorkItems")]
        [WebInvoke(UriTemplate = "aliceBot/publishBacklogWorkItems", Method = "POST")]
        string PublishBacklogWorkItems(string publishBacklogJsonData);

        #endregion
    }
}
