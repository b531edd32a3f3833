/*
 * Holds two plain property bags for request handling. One carries a request result, default error
 * and success messages, and flags for awaiting each message's closure. The other reports null and
 * error outcomes.
 */
using Common.Core.Model;

namespace Common.Core.Tools.RequestHandling
{
    public class RequestHandlingParameters
    {
        public RequestResult RequestResult { get; set; }

        public string DefaultErrorMessage { get; set; }

        public string DefaultSuccessMessage { get; set; }

        public bool IsAwaitingClosureOnErrorMessage { get; set; }

        public bool IsAwaitingClosureOnSuccessMessage { get; set; }
    }

    public class RequestHandlingResult
    {
        public bool IsNull { get; set; }

        public bool HasError { get; set; }
    }
}
