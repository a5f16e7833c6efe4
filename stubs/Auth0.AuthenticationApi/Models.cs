// Stand-in: the request and response models of the Auth0 authentication API client that
// PelbeRex.Process.Auth.AuthState uses (see AuthenticationApiClient.cs).
using System.Collections.Generic;

namespace Auth0.AuthenticationApi.Models
{
    /// <summary>
    /// Plain settable property bags; this UserInfo carries only a handful of the profile properties
    /// the library's UserInfo has.
    /// </summary>
    public class DeviceCodeRequest
    {
        public string ClientId { get; set; }
        public string Audience { get; set; }
        public string Scope { get; set; }
    }

    public class DeviceCodeResponse
    {
        public string DeviceCode { get; set; }
        public string UserCode { get; set; }
        public string VerificationUri { get; set; }
    }

    public class DeviceCodeTokenRequest
    {
        public string ClientId { get; set; }
        public string DeviceCode { get; set; }
    }

    public class RefreshTokenRequest
    {
        public string ClientId { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RevokeRefreshTokenRequest
    {
        public string ClientId { get; set; }
        public string RefreshToken { get; set; }
    }

    public class AccessTokenResponse
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class UserInfo
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string PreferredUsername { get; set; }
        public string Picture { get; set; }
        public IDictionary<string, object> AdditionalClaims { get; set; } = new Dictionary<string, object>();
    }
}
