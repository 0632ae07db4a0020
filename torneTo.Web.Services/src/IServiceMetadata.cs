using torneTo.Web.Common;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace torneTo.Web.Services
{
	/// <summary>
	/// contains all http verbs for service metadata operation 
	/// </summary>
	[ServiceContract]
	public interface IServiceMetadata
	{
		/// <summary>
		/// Gets the service information.
		/// </summary>
		/// <returns>Service information</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/ServiceInformation", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		ServiceInformation GetServiceInformation();

		/// <summary>
		/// check redis is runing or not.
		/// </summary>
		/// <returns>true if redis is running</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/redisstatus", Method = "GET")]
		bool IsRedisRunning();

		/// <summary>
		/// Gets diagnostic info.
		/// </summary>
		[OperationContract]
		[WebInvoke(UriTemplate = "/diagnostic", Method = "GET")]
		DiagnosticsInfo Diagnostics();
	}
}
