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
    using System.Web;

    /// <summary>
    /// The factory that the Services/*.svc files name. Mono's ServiceHostFactory.CreateServiceHost(string, Uri[])
    /// is not implemented, so the host is built here from the service's type name; and since HttpContext.Current
    /// is null inside an operation under Mono, every operation gets the request's HttpContext for its call.
    /// </summary>
    public class MonoServiceHostFactory : WebServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            ServiceHost host = CreateServiceHost(Type.GetType(constructorString, true), baseAddresses);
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
