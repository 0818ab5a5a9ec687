using System.Security.Cryptography;
using System.Text;

namespace Client.Components.Utilities;

public class SHA256Hasher
{
    public static string Encrypt(string input)
    {
        using SHA256 sha256 = SHA256.Create();
        // Convert input string to bytes
        byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));

        // Convert byte array to hex string
        StringBuilder builder = new StringBuilder();
        foreach (byte b in bytes)
        {
            builder.Append(b.ToString("x2"));
        }

        return builder.ToString();
    }
}
