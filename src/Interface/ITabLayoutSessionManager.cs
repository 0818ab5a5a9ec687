/*
 * Async get, set and delete of session values by string key, plus a settable JWT and a read-only
 * user token string.
 */
using System.IdentityModel.Tokens.Jwt;

namespace Client.Components.Interface;

public interface ITabLayoutSessionManager
{
    Task<TValue> GetAsync<TValue>(string key);
    Task SetAsync(string key, object value);
    Task DeleteAsync(string key);

    JwtSecurityToken Token { get; set; }

    string UserToken { get; }
}
