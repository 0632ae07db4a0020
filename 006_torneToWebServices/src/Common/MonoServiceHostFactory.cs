namespace torneTo.Web.Services.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Web;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// The factory that the Services/*.svc files name. Mono's ServiceHostFactory.CreateServiceHost(string, Uri[])
    /// is not implemented, so the host is built here from the service's type name; and since HttpContext.Current
    /// is null inside an operation under Mono, every operation gets the request's HttpContext for its call.
    /// </summary>
    public class MonoServiceHostFactory : WebServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            Type serviceType = System.Web.Compilation.BuildManager.GetType(constructorString, true);
            ServiceHost host = CreateServiceHost(serviceType, baseAddresses);
            // One webHttp endpoint per contract: JSON unless an operation says otherwise, and large messages (file uploads).
            foreach (Type contract in serviceType.GetInterfaces())
            {
                if (contract.GetCustomAttributes(typeof(ServiceContractAttribute), false).Length == 0)
                    continue;
                WebHttpBinding binding = new WebHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferPoolSize = int.MaxValue, TransferMode = TransferMode.Buffered };
                binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
                ServiceEndpoint endpoint = host.AddServiceEndpoint(contract, binding, string.Empty);
                endpoint.Behaviors.Add(new WebHttpBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json });
            }
            // Service behaviours given as attributes of the class ([ErrorBehavior]): Mono's host does not take them up itself.
            foreach (IServiceBehavior behavior in serviceType.GetCustomAttributes(typeof(IServiceBehavior), true))
                if (!host.Description.Behaviors.Contains(behavior.GetType()))
                    host.Description.Behaviors.Add(behavior);
            host.Description.Behaviors.Add(new HttpContextBehavior());
            return host;
        }

        private class HttpContextBehavior : IServiceBehavior
        {
            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher channel in serviceHostBase.ChannelDispatchers)
                    foreach (EndpointDispatcher endpoint in channel.Endpoints)
                        foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                            operation.CallContextInitializers.Add(new HttpContextInitializer());
            }
        }

        private class HttpContextInitializer : ICallContextInitializer
        {
            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                HttpContext previous = HttpContext.Current;
                if (previous == null && OperationContext.Current != null && OperationContext.Current.RequestContext != null)
                {
                    object request = OperationContext.Current.RequestContext;
                    FieldInfo field = request.GetType().GetField("context", BindingFlags.Instance | BindingFlags.NonPublic);
                    object context = field == null ? null : field.GetValue(request);
                    PropertyInfo source = context == null ? null : context.GetType().GetProperty("Source");
                    HttpContext.Current = source == null ? null : source.GetValue(context) as HttpContext;
                }
                return previous;
            }

            public void AfterInvoke(object correlationState)
            {
                HttpContext.Current = (HttpContext)correlationState;
            }
        }
    }
}
