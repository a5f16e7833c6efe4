// Stand-in: the errors of the Auth0 authentication API client (Auth0.Core.Exceptions) that
// PelbeRex.Process.Auth.AuthState catches (see AuthenticationApiClient.cs).
using System;
using System.Net;

namespace Auth0.Core.Exceptions
{
    /// <summary>
    /// Hold the HTTP status and error code and message that failed client tasks carry.
    /// </summary>
    public class ApiError
    {
        public string Error { get; set; }
        public string Message { get; set; }
    }

    public class ErrorApiException : Exception
    {
        public ErrorApiException(HttpStatusCode statusCode, ApiError apiError)
            : base(apiError?.Message ?? statusCode.ToString())
        {
            this.StatusCode = statusCode;
            this.ApiError = apiError;
        }

        public HttpStatusCode StatusCode { get; }

        public ApiError ApiError { get; }
    }

    public class RateLimitApiException : Exception
    {
        public RateLimitApiException(string message)
            : base(message)
        {
        }
    }
}
