/*
 * Event body for Mixpanel. TinyJson attributes give Event the wire name "event" and Properties the
 * name "properties".
 */
using System.Collections.Generic;
using TinyJson;

namespace Prism.Models.Requests {
	public sealed class MixpanelEventRequest {

		[JsonProperty("properties")]
		public Dictionary<string, object> Properties {
			get;
			set;
		}
		
		[JsonProperty("event")]
		public string Event {
			get;
			set;
		}

	}
}
