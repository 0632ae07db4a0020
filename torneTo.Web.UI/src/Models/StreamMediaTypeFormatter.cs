/*
 * Web API formatter that passes application/octet-stream bodies through as Stream objects. Reading
 * hands back the request stream itself, and writing copies a Stream value into the response
 * stream. Each operation builds a task that has not been started. IsAsync then decides whether
 * that task is started on the default scheduler or run on the calling thread, and the task is
 * returned to the framework either way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace torneTo.Web.UI.Models
{
    public class StreamMediaTypeFormatter : MediaTypeFormatter
    {
        /// <summary>
        /// Types are compared with ==, so only a declared type of exactly Stream is accepted.
        /// MemoryStream or FileStream parameters do not match.
        /// </summary>
        private static Type _supportedType = typeof(System.IO.Stream);

        private bool _isAsync;

        public StreamMediaTypeFormatter() : this(false)
        {
        }

        public StreamMediaTypeFormatter(bool isAsync)
        {
            // application/octet-stream is the only media type the constructor registers.
            this.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/octet-stream"));
            IsAsync = isAsync;
        }

        /// <summary>
        /// The backing field is read on every read and write call, so changing this flag after
        /// construction affects later requests.
        /// </summary>
        public bool IsAsync
        {
            get
            {
                return _isAsync;
            }

            set
            {
                _isAsync = value;
            }
        }
        public override bool CanReadType(Type type)
        {
            return type == _supportedType;
        }

        public override bool CanWriteType(Type type)
        {
            return type == _supportedType;
        }

        public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content, IFormatterLogger formatterLogger)
        {
            // The task returns the incoming stream without reading any bytes, so the action that
            // receives it consumes the body itself.
            var task = GetReadTask(readStream);
            if (_isAsync)
            {
                task.Start();
            }
            else
            {
                // The task runs on the current thread and has finished by the time it is returned.
                task.RunSynchronously();
            }
            return task;
        }

         private Task<object> GetReadTask(Stream stream)
        {
            return new Task<object>(() => { 
                return stream;
            });

        }
private Task GetWriteTask(Stream writeStream, Stream data)
        {
            // Stream.CopyTo copies from the current position of data to its end.
            return new Task( () =>{data.CopyTo(writeStream);});
        }

        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, System.Net.TransportContext transportContext)
        {
            // A null value is replaced with an empty stream, so the copy writes zero bytes instead
            // of throwing on the cast or the copy.
            if (value == null) value = new MemoryStream(new byte[]{});

            // Copy the content to response stream asynchronously.
            var task = GetWriteTask(writeStream, (Stream)value);
            if (_isAsync)
            {
                task.Start();
            }
            else
            {
                task.RunSynchronously();
            }
            return task;
        }
    }
}
