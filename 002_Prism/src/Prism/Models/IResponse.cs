/*
 * Fields common to service responses: an error, service logs with their name, and a trace id.
 */
namespace Prism.Models {

	public interface IResponse {
		ServiceError Error {
			get;
			set;
		}
		string ServiceLogs {
			get;
			set;
		}
		string ServiceLogsName {
			get;
			set;
		}
		string ServiceTraceId {
			get;
			set;
		}
	}

}
