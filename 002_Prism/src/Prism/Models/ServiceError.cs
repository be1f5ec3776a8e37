/*
 * Error descriptor pairing a string code with a user-facing message from the Strings resources,
 * plus optional extended detail; static factories build the common cases.
 */
using Prism.Models.Resources;

namespace Prism.Models
{
    public class ServiceError
    {
        public ServiceError()
        {
        }

        public ServiceError(string code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public string Code { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Null unless set; carries profile and service detail beyond the code and message.
        /// </summary>
        public ExtendedServiceError ExtendedError { get; set; }

        /// <summary>
        /// Reports a secure channel failure under the ClientNetworkUnavailable code, so only the
        /// message sets it apart from ClientNetworkUnavailable().
        /// </summary>
        public static ServiceError SecureChannelFailure()
        {
            return new ServiceError(ServiceErrorCode.ClientNetworkUnavailable, Strings.SecureChannelFailure);
        }

        public static ServiceError ResourceNotFound()
        {
            return new ServiceError(ServiceErrorCode.ResourceNotFound, Strings.ResourceNotFound);
        }

        public static ServiceError RequestCanceled()
        {
            return new ServiceError(ServiceErrorCode.RequestCanceled, Strings.RequestCanceled);
        }

        /// <summary>
        /// Uses the Timeout code but reuses the server internal error message text.
        /// </summary>
        public static ServiceError Timeout()
        {
            return new ServiceError(ServiceErrorCode.Timeout, Strings.ServerInternalError);
        }

        public static ServiceError ServerInternalError()
        {
            return new ServiceError(ServiceErrorCode.ServerInternalError, Strings.ServerInternalError);
        }

        public static ServiceError ClientNetworkUnavailable()
        {
            return new ServiceError(ServiceErrorCode.ClientNetworkUnavailable, Strings.NetworkUnavailable);
        }

        /// <summary>
        /// The only factory whose message comes from the caller rather than from the resources.
        /// </summary>
        public static ServiceError RequestTooMany(string description)
        {
            return new ServiceError(ServiceErrorCode.RequestTooMany, description);
        }

        /// <summary>
        /// This factory and the ones below share the ResourceNotFound code with ResourceNotFound(),
        /// so the code alone doesn't say which resource was missing; only the message differs.
        /// </summary>
        public static ServiceError ServiceNotFound()
        {
            return new ServiceError(ServiceErrorCode.ResourceNotFound, Strings.ServiceNotFound);
        }

        public static ServiceError ReminderNotFound()
        {
            return new ServiceError(ServiceErrorCode.ResourceNotFound, Strings.ReminderNotFound);
        }

        public static ServiceError AccountNotFound()
        {
            return new ServiceError(ServiceErrorCode.ResourceNotFound, Strings.AccountNotFound);
        }

        public static ServiceError BillNotFound()
        {
            return new ServiceError(ServiceErrorCode.ResourceNotFound, Strings.BillNotFound);
        }

        public static ServiceError PaymentNotFound()
        {
            return new ServiceError(ServiceErrorCode.ResourceNotFound, Strings.PaymentNotFound);
        }
    }
}
