namespace torneTo.Web.Services.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Web;
    using System.Runtime.Serialization.Json;
    using System.Threading.Tasks;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// The factory that the Services/*.svc files name. Mono's ServiceHostFactory.CreateServiceHost(string, Uri[])
    /// is not implemented, so the host is built here from the service's type name; and since HttpContext.Current
    /// is null inside an operation under Mono, every operation gets the request's HttpContext for its call, with its headers
    /// writable as under IIS; and since Mono's webHttp does not know WebFaultException&lt;T&gt;, such a fault is answered as .NET answers it: its detail as JSON with its status
    /// (any other error as the program's ErrorHandler answers it);
    /// and since Mono reads a query variable that the request leaves out from the body (which fails), such a variable is null (or default) as on .NET,
    /// and a query name is matched without regard to case, and a query value's '+' read as a space and its encoded '&amp;' kept, as on .NET;
    /// and as on .NET, a Task&lt;T&gt; operation answers the task's result or fault once it ends (Mono serialized the Task itself),
    /// a literal segment of a template is preferred over a variable one, and a template without query variables that the request lacks over one with them (Mono took the first template that matched),
    /// and a path that no template matches answers 404.
    /// </summary>
    public class MonoServiceHostFactory : WebServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return CreateServiceHost(System.Web.Compilation.BuildManager.GetType(constructorString, true), baseAddresses);
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            ServiceHost host = base.CreateServiceHost(serviceType, baseAddresses);
            // One webHttp endpoint per contract: JSON unless an operation says otherwise, and large messages (file uploads).
            foreach (Type contract in serviceType.GetInterfaces())
            {
                if (contract.GetCustomAttributes(typeof(ServiceContractAttribute), false).Length == 0)
                    continue;
                WebHttpBinding binding = new WebHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferPoolSize = int.MaxValue, TransferMode = TransferMode.Buffered };
                binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
                ServiceEndpoint endpoint = host.AddServiceEndpoint(contract, binding, string.Empty);
                endpoint.Behaviors.Add(new TemplateWebHttpBehavior { DefaultOutgoingResponseFormat = WebMessageFormat.Json });
                // A Task<T> operation's answer is written as a T (TaskInvoker hands on the task's result).
                foreach (OperationDescription operation in endpoint.Contract.Operations)
                {
                    MessagePartDescription result = operation.Messages[1].Body.ReturnValue;
                    if (result != null && result.Type.IsGenericType && result.Type.GetGenericTypeDefinition() == typeof(Task<>))
                        result.Type = result.Type.GetGenericArguments()[0];
                }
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
                        {
                            operation.CallContextInitializers.Add(new HttpContextInitializer());
                            operation.Invoker = new TaskInvoker(operation.Invoker);
                        }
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

            public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                base.ApplyDispatchBehavior(endpoint, endpointDispatcher);
                // The unhandled operation's EndpointNotFoundException reaches the error handlers (404).
                DispatchOperation unhandled = endpointDispatcher.DispatchRuntime.UnhandledDispatchOperation;
                unhandled.Invoker = new TaskInvoker(unhandled.Invoker);
            }

            // Mono's own handler would answer an unknown path after WebFaultHandler, with an XML body.
            protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
            {
                return new TemplateOperationSelector(endpoint);
            }
        }

        /// <summary>
        /// Chooses the operation as .NET's UriTemplateTable does: among the templates of the request's method that match,
        /// the one with a literal where the others have a variable, segment by segment from the left, then one whose query variables
        /// the request all brings over one that names some it doesn't. No match: no operation (404).
        /// </summary>
        private class TemplateOperationSelector : WebHttpDispatchOperationSelector
        {
            private readonly Dictionary<string, UriTemplateTable> tables;

            public TemplateOperationSelector(ServiceEndpoint endpoint) : base(endpoint)
            {
                // Mono's own tables, one per HTTP method, with the templates as webHttp builds them.
                tables = (Dictionary<string, UriTemplateTable>)typeof(WebHttpDispatchOperationSelector).GetField("tables", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
            }

            protected override string SelectOperation(ref Message message, out bool uriMatched)
            {
                Uri to = message.Headers.To;
                object property;
                HttpRequestMessageProperty request = message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property) ? property as HttpRequestMessageProperty : null;
                UriTemplateTable table;
                UriTemplateMatch match = to == null || request == null || !tables.TryGetValue(request.Method, out table) ? null
                    : table.Match(to).OrderBy(m => Rank(m.Template), StringComparer.Ordinal)
                        .ThenBy(m => m.Template.QueryValueVariableNames.Any(n => m.QueryParameters[n] == null)).FirstOrDefault();
                uriMatched = match != null;
                return match == null ? string.Empty : ((OperationDescription)tables[request.Method].KeyValuePairs.First(p => p.Key == match.Template).Value).Name;
            }

            /// <summary>One character a path segment: literal 0, variable 1, wildcard 2.</summary>
            private static string Rank(UriTemplate template)
            {
                return new string(template.ToString().Split('?')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s == "*" ? '2' : s.Contains("{") ? '1' : '0').ToArray());
            }
        }

        /// <summary>A Task&lt;T&gt; operation answers once its task ends: the task's result, or its own fault; every error reaches the error handlers.</summary>
        private class TaskInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker inner;

            public TaskInvoker(IOperationInvoker inner)
            {
                this.inner = inner;
            }

            public bool IsSynchronous
            {
                get { return true; }
            }

            public object[] AllocateInputs()
            {
                return inner.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                try
                {
                    object result = inner.Invoke(instance, inputs, out outputs);
                    Task task = result as Task;
                    if (task == null)
                        return result;
                    task.Wait();
                    return task.GetType().GetProperty("Result").GetValue(task);
                }
                catch (Exception e) when (!(e is TargetInvocationException))
                {
                    // Mono hands only a TargetInvocationException's inner error to the error handlers; any other ends the reply empty.
                    throw new TargetInvocationException(e is AggregateException ? e.InnerException : e);
                }
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Binds the query as .NET's UriTemplate does: a value form-encoded ('+' a space) and decoded once the query is split on '&amp;' and '='
        /// (Mono splits the decoded query and cut a value at an encoded '&amp;', so each value the request brings is set after Mono's reading), and where the contract names the template,
        /// its names without regard to case and a value the request leaves out as null or default. Mono's matches the names by case and
        /// reads a value it lacks from the body, which fails where the operation has
        /// one; so such a value reaches Mono under the template's name (a missing one as its type's default, set to null or default after).
        /// An operation whose parameters all stand in its UriTemplate and that Mono still fails to read takes them from the match.
        /// </summary>
        private class TemplateFormatter : IDispatchMessageFormatter
        {
            private readonly IDispatchMessageFormatter inner;
            private readonly OperationDescription operation;
            private readonly string template;

            public TemplateFormatter(IDispatchMessageFormatter inner, OperationDescription operation)
            {
                this.inner = inner;
                this.operation = operation;
                // The template that the contract names: an operation that names none keeps Mono's binding (its parameter from the body, as on .NET).
                template = operation.Behaviors.Find<WebGetAttribute>()?.UriTemplate ?? operation.Behaviors.Find<WebInvokeAttribute>()?.UriTemplate ?? string.Empty;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                Uri original = message.Headers.To;
                Uri to = message.Headers.To = new UriBuilder(original) { Query = original.Query.TrimStart('?').Replace("+", "%20") }.Uri;
                MessagePartDescriptionCollection parts = operation.Messages[0].Body.Parts;
                string[][] given = to.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=').Select(Uri.UnescapeDataString).ToArray()).ToArray();
                List<string> added = new List<string>();
                List<int> missing = new List<int>();
                Dictionary<int, string> values = new Dictionary<int, string>();
                foreach (string[] pair in template.Split('?').Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=')))
                {
                    int index = parts.IndexOf(parts.FirstOrDefault(p => pair.Length == 2 && string.Equals("{" + p.Name + "}", pair[1], StringComparison.OrdinalIgnoreCase)));
                    string[] other = given.FirstOrDefault(g => g.Length == 2 && string.Equals(g[0], pair[0], StringComparison.OrdinalIgnoreCase));
                    if (index >= 0 && other != null)
                        values[index] = other[1];
                    if (index < 0 || given.Any(g => g[0] == pair[0]))
                        continue;
                    Type type = parts[index].Type;
                    if (other == null)
                        missing.Add(index);
                    added.Add(pair[0] + "=" + Uri.EscapeDataString(other != null ? other[1] : type.IsValueType ? new QueryStringConverter().ConvertValueToString(Activator.CreateInstance(type), type) : string.Empty));
                }
                if (added.Count > 0)
                    message.Headers.To = new UriBuilder(to) { Query = string.Join("&", new[] { to.Query.TrimStart('?') }.Where(q => q.Length > 0).Concat(added)) }.Uri;
                try
                {
                    inner.DeserializeRequest(message, parameters);
                }
                catch (Exception) when (WebOperationContext.Current?.IncomingRequest.UriTemplateMatch != null)
                {
                    UriTemplateMatch match = WebOperationContext.Current.IncomingRequest.UriTemplateMatch;
                    var names = match.Template.PathSegmentVariableNames.Concat(match.Template.QueryValueVariableNames);
                    if (!parts.All(p => names.Contains(p.Name, StringComparer.OrdinalIgnoreCase)))
                        throw;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        string value = match.BoundVariables[parts[i].Name];
                        Type type = parts[i].Type;
                        parameters[i] = value != null ? new QueryStringConverter().ConvertStringToValue(value, type) : type.IsValueType ? Activator.CreateInstance(type) : null;
                    }
                }
                finally
                {
                    message.Headers.To = original;
                }
                foreach (int i in missing)
                    parameters[i] = parts[i].Type.IsValueType ? Activator.CreateInstance(parts[i].Type) : null;
                foreach (KeyValuePair<int, string> value in values)
                    parameters[value.Key] = new QueryStringConverter().ConvertStringToValue(value.Value, parts[value.Key].Type);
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
                bool webFault = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(WebFaultException<>);
                // Any other error of a service without [ErrorBehavior] is answered as those with it are: Mono's own fault
                // message can't be written by webHttp, and the failure ends the process.
                if (!webFault && !(error is EndpointNotFoundException))
                {
                    if (fault == null)
                        new torneTo.Web.Common.ErrorHandler().ProvideFault(error, version, ref fault);
                    // The status line stays one line (Mono writes it as given, and nginx refuses a line break); the detail is in the body.
                    object property;
                    if (fault != null && fault.Properties.TryGetValue(HttpResponseMessageProperty.Name, out property) && ((HttpResponseMessageProperty)property).StatusDescription != null)
                        ((HttpResponseMessageProperty)property).StatusDescription = Regex.Replace(((HttpResponseMessageProperty)property).StatusDescription, @"[\r\n]+", " ");
                    return;
                }
                // A path that no template matches (the unhandled operation's error) answers 404, as on .NET.
                object detail = webFault ? type.GetProperty("Detail").GetValue(error) : "Endpoint not found.";
                fault = Message.CreateMessage(version, null, detail, new DataContractJsonSerializer(webFault ? type.GetGenericArguments()[0] : typeof(string)));
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                HttpResponseMessageProperty response = new HttpResponseMessageProperty { StatusCode = webFault ? (HttpStatusCode)type.GetProperty("StatusCode").GetValue(error) : HttpStatusCode.NotFound };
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
