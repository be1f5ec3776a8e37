/*
 * Holds the parts of one outgoing HTTP request as a mutable bag: target URI, method, headers, an
 * optional content type and body entity, and an optional timeout. Every property can be reassigned
 * after construction.
 */
using System;
using System.Collections.Generic;

namespace Prism.Http
{
    public sealed class HttpRequest
    {
        /// <summary>
        /// Content type and entity start out null for requests built with the shorter constructor.
        /// </summary>
        private string contentType;
        private object entity;
        /// <summary>
        /// The headers dictionary is stored by reference, so later changes the caller makes to it
        /// are visible through this request.
        /// </summary>
        private Dictionary<string, string> headers;
        private string method;
        /// <summary>
        /// Nullable, so a request can leave its timeout unset.
        /// </summary>
        private TimeSpan? timeout;
        private Uri uri;

        public HttpRequest(
            Uri url,
            string method,
            Dictionary<string, string> headers,
            string contentType,
            object entity,
            TimeSpan? timeout)
        {
            this.contentType = contentType;
            this.entity = entity;
            this.headers = headers;
            this.method = method;
            this.timeout = timeout;
            this.uri = url;
        }

        /// <summary>
        /// Shorthand for requests without a body: content type and entity are passed on as null.
        /// </summary>
        public HttpRequest(
            Uri url,
            string method,
            Dictionary<string, string> headers,
            TimeSpan? timeout)
            : this(url, method, headers, null, null, timeout)
        {
        }

        public string ContentType
        {
            get { return this.contentType; }
            set { this.contentType = value; }
        }

        public object Entity
        {
            get { return this.entity; }
            set { this.entity = value; }
        }

        public Dictionary<string, string> Headers
        {
            get { return this.headers; }
            set { this.headers = value; }
        }

        public string Method
        {
            get { return this.method; }
            set { this.method = value; }
        }

        public TimeSpan? Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        public Uri Uri
        {
            get { return this.uri; }
            set { this.uri = value; }
        }
    }
}
