/*
 * Profile update body for Mixpanel. Each TinyJson JsonProperty attribute gives its property a
 * $-prefixed wire name, for example UserId becomes $distinct_id.
 */
using System.Collections.Generic;
using TinyJson;

namespace Prism.Models.Requests {
	public sealed class MixpanelProfileRequest {

		[JsonProperty("$token")]
		public string Token {
			get;
			set;
		}

		[JsonProperty("$distinct_id")]
		public string UserId {
			get;
			set;
		}

		[JsonProperty("$set")]
		public Dictionary<string, object> Set {
			get;
			set;
		}

		[JsonProperty("$ip")]
		public string IPAddress {
			get;
			set;
		}

		/// <summary>
		/// A plain bool, not bool?, so it holds false unless set.
		/// </summary>
		[JsonProperty("$ignore_time")]
		public bool IgnoreTime {
			get;
			set;
		}

		[JsonProperty("$append")]
		public Dictionary<string, object> Append {
			get;
			set;
		}

	}
}
