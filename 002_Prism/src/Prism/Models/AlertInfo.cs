/*
 * A plain pair of an alert level and an alert type, with no logic.
 */
namespace Prism.Models {
	public class AlertInfo {
		public AlertLevel AlertLevel {
			get;
			set;
		}

		public AlertType AlertType {
			get;
			set;
		}
	}
}
