/*
 * Result wrapper that holds a success flag and an optional Exception, and in the generic subclass
 * a typed Item. No logic ties these values together.
 */
using System;

namespace Prism.Models.Responses
{
    public class CacheFileResponse<T> : CacheFileResponse
    {
        public CacheFileResponse()
        {
        }

        public T Item
        {
            get;
            set;
        }
    }

    public class CacheFileResponse
    {
        public CacheFileResponse()
        {
        }

        public bool Success
        {
            get;
            set;
        }

        public Exception Exception
        {
            get;
            set;
        }
    }
}
