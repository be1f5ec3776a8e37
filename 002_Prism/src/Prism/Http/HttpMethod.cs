/*
 * String constants for the HTTP verbs. Being const, their values are compiled into each caller.
 */
namespace Prism.Http {

	public static class HttpMethod {
		public const string Get = "GET";
		public const string Post = "POST";
		public const string Delete = "DELETE";
	}

}
