namespace torneTo.Web.Services.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Web;
    using System.Runtime.Serialization.Json;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// The factory that the Services/*.svc files name. Mono's ServiceHostFactory.CreateServiceHost(string, Uri[])
    /// is not implemented, so the host is built here from the service's type name; and since HttpContext.Current
    /// is null inside an operation under Mono, every operation gets the request's HttpContext for its call, with its headers
    /// writable as under IIS; and since Mono's webHttp does not know WebFaultException&lt;T&gt;, such a fault is answered as .NET answers it: its detail as JSON with its status
    /// (any other error as the program's ErrorHandler answers it);
    /// and since Mono reads a query variable that the request leaves out from the body (which fails), such a variable is null (or default) as on .NET.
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
                endpoint.Behaviors.Add(new TemplateWebHttpBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json });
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
                {
                    foreach (EndpointDispatcher endpoint in channel.Endpoints)
                        foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                            operation.CallContextInitializers.Add(new HttpContextInitializer());
                    channel.ErrorHandlers.Add(new WebFaultHandler());
                }
            }
        }

        private class TemplateWebHttpBehavior : WebHttpBehavior
        {
            protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
            {
                return new TemplateFormatter(base.GetRequestDispatchFormatter(operationDescription, endpoint), operationDescription);
            }
        }

        /// <summary>An operation whose parameters all stand in its UriTemplate takes the ones the request leaves out as null or default.</summary>
        private class TemplateFormatter : IDispatchMessageFormatter
        {
            private readonly IDispatchMessageFormatter inner;
            private readonly OperationDescription operation;

            public TemplateFormatter(IDispatchMessageFormatter inner, OperationDescription operation)
            {
                this.inner = inner;
                this.operation = operation;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                try
                {
                    inner.DeserializeRequest(message, parameters);
                }
                catch (Exception) when (WebOperationContext.Current?.IncomingRequest.UriTemplateMatch != null)
                {
                    UriTemplateMatch match = WebOperationContext.Current.IncomingRequest.UriTemplateMatch;
                    var names = match.Template.PathSegmentVariableNames.Concat(match.Template.QueryValueVariableNames);
                    MessagePartDescriptionCollection parts = operation.Messages[0].Body.Parts;
                    if (!parts.All(p => names.Contains(p.Name, StringComparer.OrdinalIgnoreCase)))
                        throw;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        string value = match.BoundVariables[parts[i].Name];
                        Type type = parts[i].Type;
                        parameters[i] = value != null ? new QueryStringConverter().ConvertStringToValue(value, type) : type.IsValueType ? Activator.CreateInstance(type) : null;
                    }
                }
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                return inner.SerializeReply(messageVersion, parameters, result);
            }
        }

        private class WebFaultHandler : IErrorHandler
        {
            public bool HandleError(Exception error)
            {
                return false;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                Type type = error.GetType();
                // Any other error of a service without [ErrorBehavior] is answered as those with it are: Mono's own fault
                // message can't be written by webHttp, and the failure ends the process.
                if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(WebFaultException<>))
                {
                    if (fault == null)
                        new torneTo.Web.Common.ErrorHandler().ProvideFault(error, version, ref fault);
                    return;
                }
                object detail = type.GetProperty("Detail").GetValue(error);
                fault = Message.CreateMessage(version, null, detail, new DataContractJsonSerializer(type.GetGenericArguments()[0]));
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                HttpResponseMessageProperty response = new HttpResponseMessageProperty { StatusCode = (HttpStatusCode)type.GetProperty("StatusCode").GetValue(error) };
                response.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
                fault.Properties.Add(HttpResponseMessageProperty.Name, response);
            }
        }

        private class HttpContextInitializer : ICallContextInitializer
        {
            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                HttpContext previous = HttpContext.Current;
                // The request's own context, even where the thread still holds an earlier request's.
                object request = OperationContext.Current == null ? null : OperationContext.Current.RequestContext;
                FieldInfo field = request == null ? null : request.GetType().GetField("context", BindingFlags.Instance | BindingFlags.NonPublic);
                object context = field == null ? null : field.GetValue(request);
                PropertyInfo source = context == null ? null : context.GetType().GetProperty("Source");
                HttpContext current = source == null ? null : source.GetValue(context) as HttpContext;
                if (current != null)
                    HttpContext.Current = current;
                // The services add headers to the request they serve, as IIS's integrated pipeline lets them;
                // Mono's request headers are read-only.
                if (HttpContext.Current != null)
                    typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(HttpContext.Current.Request.Headers, false);
                return previous;
            }

            public void AfterInvoke(object correlationState)
            {
                HttpContext.Current = (HttpContext)correlationState;
            }
        }
    }
}
