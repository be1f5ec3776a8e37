/*
 * Maps a WebException onto the library's coarser HttpExceptionStatus categories. The exception's
 * status is compared as an integer against local copies of WebExceptionStatus values, and DNS,
 * connect and proxy-lookup failures all count as network unavailable. For protocol errors the
 * response's HTTP status decides: 404 becomes resource not found and 502 becomes network
 * unavailable. Anything still unmatched goes through a message check and otherwise ends as a
 * generic error.
 */
using System;
using System.Net;
using Prism.Http;

namespace Prism.Extensions
{
    public static class WebExceptionExtensions
    {
        // as defined under enum WebExceptionStatus
        private const int NameResolutionFailure = 1;
        private const int ConnectFailure = 2;
        private const int RequestCanceled = 6;
        private const int ProtocolError = 7;
        private const int SecureChannelFailure = 10;
        private const int ProxyNameResolutionFailure = 15;

        public static HttpExceptionStatus ToHttpExceptionStatus(this WebException exception)
        {
            switch ((int)exception.Status)
            {
                case NameResolutionFailure:
                case ConnectFailure:
                case ProxyNameResolutionFailure:
                    return HttpExceptionStatus.NetworkUnavailable;

                case RequestCanceled:
                    return HttpExceptionStatus.RequestCanceled;

                case SecureChannelFailure:
                    return HttpExceptionStatus.SecureChannelFailure;

                case ProtocolError:
                    var response = (HttpWebResponse)exception.Response;

                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return HttpExceptionStatus.ResourceNotFound;
                    }
                    else if (response.StatusCode == HttpStatusCode.BadGateway)
                    {
                        return HttpExceptionStatus.NetworkUnavailable;
                    }

                    // Any other HTTP status leaves the switch and falls through to the message
                    // check below.
                    break;
            }

            var message = exception.Message;
            // A case-insensitive match on "offline" anywhere in the message also counts as no
            // network.
            if (message != null && message.IndexOf("offline", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return HttpExceptionStatus.NetworkUnavailable;
            }

            return HttpExceptionStatus.Error;
        }
    }
}
