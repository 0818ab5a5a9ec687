namespace Client.Models;

public static class ComponentExtensions
{
    /// <summary>
    /// A random element id of 12 lowercase letters.
    /// </summary>
    public static string GenerateGuid() => new(Enumerable.Range(0, 12).Select(_ => (char)('a' + Random.Shared.Next(26))).ToArray());
}
