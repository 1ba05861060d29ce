// Stand-in for the token part of the OpenID Connect sign-in server: makes and checks the RS256
// signed id and access tokens, with a signing key made at first start.
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer.SignIn;

public sealed class TokenIssuer
{
    private readonly RSA _rsa;

    public string KeyId { get; }

    public TokenIssuer(string keyDirectory)
    {
        Directory.CreateDirectory(keyDirectory);
        var keyPath = Path.Combine(keyDirectory, "signing-key.pem");
        _rsa = RSA.Create(2048);
        if (File.Exists(keyPath))
        {
            _rsa.ImportFromPem(File.ReadAllText(keyPath));
        }
        else
        {
            File.WriteAllText(keyPath, _rsa.ExportRSAPrivateKeyPem());
        }

        var modulus = _rsa.ExportParameters(false).Modulus!;
        KeyId = Base64Url(SHA256.HashData(modulus))[..16];
    }

    /// <summary>The public key as a JSON Web Key Set.</summary>
    public JsonObject Jwks()
    {
        var parameters = _rsa.ExportParameters(false);
        return new JsonObject
        {
            ["keys"] = new JsonArray(new JsonObject
            {
                ["kid"] = KeyId,
                ["kty"] = "RSA",
                ["alg"] = "RS256",
                ["use"] = "sig",
                ["n"] = Base64Url(parameters.Modulus!),
                ["e"] = Base64Url(parameters.Exponent!)
            })
        };
    }

    public string Sign(JsonObject payload)
    {
        var header = new JsonObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = KeyId };
        var signingInput = Base64Url(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." +
                           Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        var signature = _rsa.SignData(Encoding.ASCII.GetBytes(signingInput), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return signingInput + "." + Base64Url(signature);
    }

    /// <summary>
    /// The payload of an access token this server signed that has not expired and was issued
    /// for the realm; null for anything else (id tokens included).
    /// </summary>
    public JsonObject? ReadAccessToken(string token, string realm)
    {
        var parts = token.Split('.');
        if (parts.Length != 3)
        {
            return null;
        }

        try
        {
            var header = JsonNode.Parse(FromBase64Url(parts[0])) as JsonObject;
            if ((string?)header?["alg"] != "RS256" || (string?)header["kid"] != KeyId)
            {
                return null;
            }

            var signed = _rsa.VerifyData(
                Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]),
                FromBase64Url(parts[2]),
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);
            if (!signed)
            {
                return null;
            }

            var payload = JsonNode.Parse(FromBase64Url(parts[1])) as JsonObject;
            if (payload is null || (string?)payload["typ"] != "Bearer")
            {
                return null;
            }

            var issuer = (string?)payload["iss"] ?? string.Empty;
            if (!issuer.EndsWith("/realms/" + realm, StringComparison.Ordinal))
            {
                return null;
            }

            var expires = payload["exp"]?.GetValue<long>() ?? 0;
            return expires > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? payload : null;
        }
        catch (Exception ex) when (ex is FormatException or JsonException or InvalidOperationException or CryptographicException)
        {
            return null;
        }
    }

    /// <summary>The claims of a token payload, objects and arrays kept as JSON text.</summary>
    public static ClaimsPrincipal ToPrincipal(JsonObject payload)
    {
        var claims = new List<Claim>();
        foreach (var (name, value) in payload)
        {
            if (value is JsonArray array)
            {
                claims.AddRange(array.Select(item => new Claim(name, item is JsonValue ? item.ToString() : item?.ToJsonString() ?? string.Empty)));
            }
            else if (value is JsonValue)
            {
                claims.Add(new Claim(name, value.ToString()));
            }
            else if (value is not null)
            {
                claims.Add(new Claim(name, value.ToJsonString()));
            }
        }

        var identity = new ClaimsIdentity(claims, "Bearer", "preferred_username", "role");
        return new ClaimsPrincipal(identity);
    }

    public static string Base64Url(byte[] data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static byte[] FromBase64Url(string text)
    {
        var s = text.Replace('-', '+').Replace('_', '/');
        s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
        return Convert.FromBase64String(s);
    }
}
