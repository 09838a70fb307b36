// Stands in for the identity part of the app's server: the sign-in tokens of the Google and
// Facebook stand-ins, and the server's own JWTs.
//
// Sign-in token (what the sign-in stand-ins hand the app; the app posts it to
// api/v2/Account/signin as "\"{provider}>>>{token}\"", provider "Google" or "Facebook"):
//     "gtest." + base64url(UTF-8 JSON {"sub": provider user id, "email": ..., "name": ...})
// It is unsigned: the server only decodes it. Anything else is answered {"statusCode":401}.
//
// access_token: an HS256 JWT signed with Key. Its payload carries the user's claims
// "id", "exid", "name", "email", "pick", "created" (round-trip ISO date) and "exp" (unix seconds).
// Every Bearer request is checked for signature and expiry.
using System.Security.Cryptography;
using System.Text;
using App.Helpers.Entities;
using App.Helpers.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mindfullness.Server;

public static class Auth
{
    public const string SignInPrefix = "gtest.";

    static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("mindfullness-local-server"));

    static readonly TimeSpan Lifetime = TimeSpan.FromDays(7);

    /// <summary>The token a sign-in stand-in hands the app for one account.</summary>
    public static string SignInToken(string sub, string email, string name) =>
        SignInPrefix + B64(Encoding.UTF8.GetBytes(new JObject { ["sub"] = sub, ["email"] = email, ["name"] = name }.ToString(Formatting.None)));

    /// <summary>The claims of a sign-in token, or null when it is not one.</summary>
    public static JObject ReadSignIn(string token)
    {
        if (token == null || !token.StartsWith(SignInPrefix)) return null;
        try
        {
            var o = Parse(Encoding.UTF8.GetString(Unb64(token.Substring(SignInPrefix.Length))));
            return string.IsNullOrWhiteSpace((string)o["sub"]) ? null : o;
        }
        catch (Exception) { return null; }
    }

    /// <summary>The JWTToken JSON the app reads after sign-in and re-authentication.</summary>
    public static string Reply(User u)
    {
        var jwt = Issue(u);
        return JsonConvert.SerializeObject(new JWTToken { statusCode = 200, value = new Tokens { access_token = jwt, id_token = jwt } });
    }

    public static string Issue(User u)
    {
        var claims = new JObject
        {
            ["id"] = u.Id, ["exid"] = u.Exid, ["name"] = u.Name, ["email"] = u.Email, ["pick"] = Cdn.Url(u.AuthorPick),
            ["created"] = u.Created.ToString("o"), ["exp"] = DateTimeOffset.UtcNow.Add(Lifetime).ToUnixTimeSeconds()
        };
        var body = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
        return body + "." + B64(HMACSHA256.HashData(Key, Encoding.UTF8.GetBytes(body)));
    }

    /// <summary>The claims of a JWT this server issued and that has not expired, else null.</summary>
    public static JObject Check(string jwt)
    {
        var parts = jwt?.Split('.');
        if (parts == null || parts.Length != 3) return null;
        try
        {
            var sig = HMACSHA256.HashData(Key, Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
            if (!CryptographicOperations.FixedTimeEquals(sig, Unb64(parts[2]))) return null;
            var claims = Parse(Encoding.UTF8.GetString(Unb64(parts[1])));
            return (long)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }
        catch (Exception) { return null; }
    }

    static JObject Parse(string s) => JsonConvert.DeserializeObject<JObject>(s, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    static byte[] Unb64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
    }
}
