// Stand-in for the OpenID Connect sign-in server (the app's Keycloak:Authority, used by
// AuthService through MSAL): discovery, JWKS, authorize, token (authorization code with PKCE, and
// refresh), userinfo and end-session. It signs in the user named in its settings without a form.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;

namespace StubServer.SignIn;

public sealed class SignInSettings
{
    public string Realm { get; set; } = "astromanager";
    /// <summary>
    /// An empty list lets any non-empty client_id through the authorize and token endpoints,
    /// whereas Keycloak refuses a client that is not registered in the realm.
    /// </summary>
    public string[] ClientIds { get; set; } = [];
    public int AccessTokenMinutes { get; set; } = 60;
    public int RefreshTokenHours { get; set; } = 24;
    public SignInUser User { get; set; } = new();
}

public sealed class SignInUser
{
    public string Sub { get; set; } = string.Empty;
    public string PreferredUsername { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string GivenName { get; set; } = string.Empty;
    public string FamilyName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string[] Roles { get; set; } = [];
}

public static class SignInEndpoints
{
    private sealed record CodeGrant(string ClientId, string RedirectUri, string Challenge, string Method,
        string Scope, string? Nonce, string SessionId, DateTimeOffset Expires);

    private sealed record RefreshGrant(string ClientId, string Scope, string SessionId, DateTimeOffset Expires);

    private static readonly ConcurrentDictionary<string, CodeGrant> Codes = new();
    private static readonly ConcurrentDictionary<string, RefreshGrant> RefreshTokens = new();

    public static string Issuer(HttpRequest request, SignInSettings settings) =>
        $"{request.Scheme}://{request.Host}/realms/{settings.Realm}";

    public static void MapSignIn(this WebApplication app, SignInSettings settings, TokenIssuer tokens)
    {
        var realm = app.MapGroup("/realms/{realm}");
        realm.AddEndpointFilter(async (context, next) =>
            (string?)context.HttpContext.Request.RouteValues["realm"] == settings.Realm
                ? await next(context)
                : Results.NotFound());

        realm.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request, settings);
            var oidc = issuer + "/protocol/openid-connect";
            return Results.Json(new JsonObject
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = oidc + "/auth",
                ["token_endpoint"] = oidc + "/token",
                ["userinfo_endpoint"] = oidc + "/userinfo",
                ["end_session_endpoint"] = oidc + "/logout",
                ["jwks_uri"] = oidc + "/certs",
                ["response_types_supported"] = new JsonArray("code"),
                ["response_modes_supported"] = new JsonArray("query", "form_post"),
                ["grant_types_supported"] = new JsonArray("authorization_code", "refresh_token"),
                ["subject_types_supported"] = new JsonArray("public"),
                ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
                ["token_endpoint_auth_methods_supported"] = new JsonArray("none"),
                ["code_challenge_methods_supported"] = new JsonArray("S256", "plain"),
                ["scopes_supported"] = new JsonArray("openid", "profile", "email", "offline_access"),
                ["claims_supported"] = new JsonArray("sub", "iss", "aud", "exp", "iat", "preferred_username",
                    "name", "given_name", "family_name", "email", "email_verified", "realm_access")
            });
        });

        realm.MapGet("/protocol/openid-connect/certs", () => Results.Json(tokens.Jwks()));

        realm.MapGet("/protocol/openid-connect/auth", (HttpRequest request) =>
        {
            var q = request.Query;
            string clientId = q["client_id"].ToString();
            string redirectUri = q["redirect_uri"].ToString();
            string state = q["state"].ToString();

            if (!ClientAllowed(settings, clientId))
            {
                return Results.BadRequest("Unknown client_id");
            }

            if (!RedirectAllowed(redirectUri))
            {
                return Results.BadRequest("redirect_uri not allowed");
            }

            // The answer goes back by redirect, or as a form posted to the redirect URI (form_post).
            IResult Answer(params (string Name, string Value)[] values) =>
                q["response_mode"].ToString() == "form_post"
                    ? FormPost(redirectUri, values)
                    : Results.Redirect(AddQuery(redirectUri, values));

            if (q["response_type"].ToString() != "code")
            {
                return Answer(("error", "unsupported_response_type"), ("state", state));
            }

            string challenge = q["code_challenge"].ToString();
            string method = q["code_challenge_method"].ToString() is { Length: > 0 } m ? m : "plain";
            // A request with no code_challenge is refused here, though OAuth 2.0 and Keycloak's
            // default client settings leave PKCE optional. When no method is given, plain is
            // assumed, as the PKCE standard does.
            if (challenge.Length == 0 || method is not ("S256" or "plain"))
            {
                return Answer(("error", "invalid_request"),
                    ("error_description", "PKCE code_challenge (S256 or plain) is required"), ("state", state));
            }

            var code = RandomToken();
            var sessionId = Guid.NewGuid().ToString();
            string nonce = q["nonce"].ToString();
            Codes[code] = new CodeGrant(clientId, redirectUri, challenge, method, q["scope"].ToString(),
                nonce.Length > 0 ? nonce : null, sessionId, DateTimeOffset.UtcNow.AddMinutes(5));

            app.Logger.LogInformation("Signed in {User} for client {ClientId}", settings.User.PreferredUsername, clientId);
            return Answer(("code", code), ("state", state), ("session_state", sessionId), ("iss", Issuer(request, settings)));
        });

        realm.MapPost("/protocol/openid-connect/token", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType)
            {
                return TokenError("invalid_request", "Form body expected");
            }

            var form = await request.ReadFormAsync();
            string clientId = form["client_id"].ToString();
            if (!ClientAllowed(settings, clientId))
            {
                return TokenError("invalid_client", "Unknown client_id", 401);
            }

            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                {
                    if (!Codes.TryRemove(form["code"].ToString(), out var grant) || grant.Expires < DateTimeOffset.UtcNow)
                    {
                        return TokenError("invalid_grant", "Code not valid");
                    }

                    if (grant.ClientId != clientId || grant.RedirectUri != form["redirect_uri"].ToString())
                    {
                        return TokenError("invalid_grant", "Code was issued to another client or redirect_uri");
                    }

                    if (!PkceMatches(grant, form["code_verifier"].ToString()))
                    {
                        return TokenError("invalid_grant", "PKCE verification failed");
                    }

                    return Results.Json(IssueTokens(request, settings, tokens, clientId, grant.Scope, grant.SessionId, grant.Nonce));
                }
                case "refresh_token":
                {
                    // TryRemove makes each refresh token good for only one use, so a second
                    // refresh with the same token gets invalid_grant. Keycloak by default keeps a
                    // refresh token usable until it expires.
                    if (!RefreshTokens.TryRemove(form["refresh_token"].ToString(), out var grant) || grant.Expires < DateTimeOffset.UtcNow)
                    {
                        return TokenError("invalid_grant", "Token is not active");
                    }

                    if (grant.ClientId != clientId)
                    {
                        return TokenError("invalid_grant", "Token was issued to another client");
                    }

                    string scope = form["scope"].ToString() is { Length: > 0 } s ? s : grant.Scope;
                    return Results.Json(IssueTokens(request, settings, tokens, clientId, scope, grant.SessionId, null));
                }
                default:
                    return TokenError("unsupported_grant_type", "Only authorization_code and refresh_token are supported");
            }
        });

        realm.MapMethods("/protocol/openid-connect/userinfo", ["GET", "POST"], (HttpContext context) =>
        {
            if (context.User.Identity?.IsAuthenticated != true)
            {
                context.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
                return Results.Unauthorized();
            }

            // The answer always carries the settings' user, whatever the token's sub or session.
            // The token only decides whether the call gets through at all. Keycloak answers with
            // the claims of the token's own user.
            return Results.Json(UserClaims(settings));
        });

        realm.MapGet("/protocol/openid-connect/logout", (HttpRequest request) =>
        {
            // Ends every session: the refresh tokens stop working and the next sign-in is a new one.
            RefreshTokens.Clear();
            app.Logger.LogInformation("Signed out {User}", settings.User.PreferredUsername);

            string redirect = request.Query["post_logout_redirect_uri"].ToString();
            if (redirect.Length > 0 && RedirectAllowed(redirect))
            {
                string state = request.Query["state"].ToString();
                return Results.Redirect(state.Length > 0 ? AddQuery(redirect, ("state", state)) : redirect);
            }

            return Results.Text("Signed out.", "text/plain");
        });
    }

    private static JsonObject IssueTokens(HttpRequest request, SignInSettings settings, TokenIssuer tokens,
        string clientId, string scope, string sessionId, string? nonce)
    {
        var now = DateTimeOffset.UtcNow;
        var issuer = Issuer(request, settings);
        var lifetime = settings.AccessTokenMinutes * 60;

        var access = UserClaims(settings);
        access["iss"] = issuer;
        access["aud"] = clientId;
        access["azp"] = clientId;
        access["typ"] = "Bearer";
        access["iat"] = now.ToUnixTimeSeconds();
        access["exp"] = now.ToUnixTimeSeconds() + lifetime;
        access["jti"] = Guid.NewGuid().ToString();
        access["sid"] = sessionId;
        access["scope"] = scope;
        access["realm_access"] = new JsonObject { ["roles"] = new JsonArray(settings.User.Roles.Select(r => (JsonNode?)r).ToArray()) };

        var id = UserClaims(settings);
        id["iss"] = issuer;
        id["aud"] = clientId;
        id["azp"] = clientId;
        id["typ"] = "ID";
        id["iat"] = now.ToUnixTimeSeconds();
        id["auth_time"] = now.ToUnixTimeSeconds();
        id["exp"] = now.ToUnixTimeSeconds() + lifetime;
        id["jti"] = Guid.NewGuid().ToString();
        id["sid"] = sessionId;
        if (nonce is not null)
        {
            id["nonce"] = nonce;
        }

        var refreshToken = RandomToken();
        var refreshLifetime = TimeSpan.FromHours(settings.RefreshTokenHours);
        RefreshTokens[refreshToken] = new RefreshGrant(clientId, scope, sessionId, now + refreshLifetime);

        return new JsonObject
        {
            ["access_token"] = tokens.Sign(access),
            ["token_type"] = "Bearer",
            ["expires_in"] = lifetime,
            ["refresh_token"] = refreshToken,
            ["refresh_expires_in"] = (long)refreshLifetime.TotalSeconds,
            ["id_token"] = tokens.Sign(id),
            ["scope"] = scope,
            ["session_state"] = sessionId
        };
    }

    private static JsonObject UserClaims(SignInSettings settings) => new()
    {
        ["sub"] = settings.User.Sub,
        ["preferred_username"] = settings.User.PreferredUsername,
        ["name"] = settings.User.Name,
        ["given_name"] = settings.User.GivenName,
        ["family_name"] = settings.User.FamilyName,
        ["email"] = settings.User.Email,
        ["email_verified"] = true
    };

    private static bool PkceMatches(CodeGrant grant, string verifier)
    {
        if (verifier.Length == 0)
        {
            return false;
        }

        var expected = grant.Method == "S256"
            ? TokenIssuer.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
            : verifier;
        return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(grant.Challenge));
    }

    private static bool ClientAllowed(SignInSettings settings, string clientId) =>
        clientId.Length > 0 && (settings.ClientIds.Length == 0 || settings.ClientIds.Contains(clientId));

    /// <summary>Web redirects only go back to this machine; app schemes (e.g. msal...://) pass.</summary>
    private static bool RedirectAllowed(string redirectUri)
    {
        if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var uri))
        {
            return false;
        }

        // This check is the same for every client. Keycloak instead matches a redirect URI against
        // the ones registered for that client.
        return uri.Scheme is not ("http" or "https") || uri.IsLoopback;
    }

    private static string AddQuery(string uri, params (string Name, string Value)[] values)
    {
        var pairs = values.Where(v => v.Value.Length > 0)
            .Select(v => Uri.EscapeDataString(v.Name) + "=" + Uri.EscapeDataString(v.Value));
        return uri + (uri.Contains('?') ? "&" : "?") + string.Join("&", pairs);
    }

    /// <summary>The form_post response mode: a page whose form posts the answer to the redirect URI.</summary>
    private static IResult FormPost(string redirectUri, (string Name, string Value)[] values)
    {
        var html = new StringBuilder();
        html.Append("<!DOCTYPE html><html><head><title>Submit This Form</title></head>");
        html.Append("<body onload=\"javascript:document.forms[0].submit()\">");
        html.Append("<form method=\"post\" action=\"").Append(HtmlEncoder.Default.Encode(redirectUri)).Append("\">");
        foreach (var (name, value) in values.Where(v => v.Value.Length > 0))
        {
            html.Append("<input type=\"hidden\" name=\"").Append(HtmlEncoder.Default.Encode(name))
                .Append("\" value=\"").Append(HtmlEncoder.Default.Encode(value)).Append("\"/>");
        }

        html.Append("<noscript><button type=\"submit\">Continue</button></noscript></form></body></html>");
        return Results.Content(html.ToString(), "text/html; charset=utf-8");
    }

    private static IResult TokenError(string error, string description, int status = 400) =>
        Results.Json(new JsonObject { ["error"] = error, ["error_description"] = description }, statusCode: status);

    private static string RandomToken() => TokenIssuer.Base64Url(RandomNumberGenerator.GetBytes(32));
}
