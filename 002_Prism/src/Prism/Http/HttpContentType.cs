/*
 * Recognizes JSON content types, ignoring case and any parameters after the first semicolon; null
 * or empty input is not JSON.
 */
using System;

namespace Prism.Http
{
    public static class HttpContentType
    {
        public const string Json = "application/json";

        public static bool IsJson(string contentType)
        {
            if (!string.IsNullOrEmpty(contentType))
            {
                // For example, "application/json; charset=utf-8" is cut down to
                // "application/json".
                contentType = contentType.Split(';')[0];
                return string.Equals(HttpContentType.Json, contentType, StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }
    }
}
