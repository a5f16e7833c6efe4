// Stand-in: the Auth0 authentication API client (Auth0.AuthenticationApi), which is not served here.
// Only the members that PelbeRex.Process.Auth.AuthState calls. It is the client of a sign-in service
// that knows no client and issues no token: it refuses every sign-in, as the service answers a client
// it doesn't know. Revoking a refresh token succeeds, since no token it issued can be live.
using System;
using System.Net;
using System.Threading.Tasks;
using Auth0.AuthenticationApi.Models;
using Auth0.Core.Exceptions;

namespace Auth0.AuthenticationApi
{
    public class AuthenticationApiClient
    {
        public AuthenticationApiClient(Uri baseUri, object connection)
        {
        }

        public Task<DeviceCodeResponse> StartDeviceFlowAsync(DeviceCodeRequest request)
        {
            return Refuse<DeviceCodeResponse>(HttpStatusCode.Forbidden, "unauthorized_client",
                string.Format("The client '{0}' may not sign in.", request.ClientId));
        }

        // A saved sign-in is refused for good only on invalid_grant (AuthState falls back to the
        // saved state on other errors): keep this answer.
        public Task<AccessTokenResponse> GetTokenAsync(RefreshTokenRequest request)
        {
            return Refuse<AccessTokenResponse>(HttpStatusCode.Forbidden, "invalid_grant", "Unknown or invalid refresh token.");
        }

        public Task<AccessTokenResponse> GetTokenAsync(DeviceCodeTokenRequest request)
        {
            return Refuse<AccessTokenResponse>(HttpStatusCode.Forbidden, "access_denied", "The sign-in was refused.");
        }

        public Task<UserInfo> GetUserInfoAsync(string accessToken)
        {
            return Refuse<UserInfo>(HttpStatusCode.Unauthorized, "invalid_token", "The access token is not valid.");
        }

        public Task RevokeRefreshTokenAsync(RevokeRefreshTokenRequest request)
        {
            return Task.FromResult(true);
        }

        private static Task<T> Refuse<T>(HttpStatusCode statusCode, string error, string message)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            result.SetException(new ErrorApiException(statusCode, new ApiError { Error = error, Message = message }));
            return result.Task;
        }
    }
}
