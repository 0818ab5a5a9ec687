/*
 * Keeps the tab layout's session values in a dictionary owned by each instance and supplies a
 * fixed user token. ExampleServices registers it scoped as ITabLayoutSessionManager, so each scope
 * has its own values.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Client.Components.Interface;

namespace Client.Components.Example.Data;

/// <summary>
/// The host's session store: saved tabs in memory and the signed-in user's token.
/// </summary>
public class SessionManager : ITabLayoutSessionManager
{
    private readonly Dictionary<string, object> values = [];

    /// <summary>
    /// A missing key gives default, and a stored value of another type makes the cast throw.
    /// </summary>
    public Task<TValue> GetAsync<TValue>(string key) =>
        Task.FromResult(values.TryGetValue(key, out var value) ? (TValue)value : default);

    public Task SetAsync(string key, object value)
    {
        values[key] = value;
        return Task.CompletedTask;
    }

    public Task DeleteAsync(string key)
    {
        values.Remove(key);
        return Task.CompletedTask;
    }

    public JwtSecurityToken Token { get; set; } = new(claims: [new Claim("userid", "1"), new Claim("databaseid", "1"), new Claim("compid", "1")]);

    public string UserToken => "example-user-token";
}
