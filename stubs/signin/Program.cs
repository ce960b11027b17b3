// Stand-in for the Microsoft identity platform (login.microsoftonline.com), run only through stubs/run.
// It answers what MSAL asks for a username/password sign-in: the user realm and the token endpoint; 404 otherwise.
using System.Buffers.Text;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

const string TenantId = "5e1f7a2c-0d3b-4c1e-9a6f-2b8d4e7c9f10";
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443,
    l => l.UseHttps(X509Certificate2.CreateFromPemFile(args[0], args[1]))));
var app = builder.Build();

app.MapGet("/common/userrealm/{user}", (string user) => Results.Json(new
{
    ver = "1.0",
    account_type = "Managed",
    domain_name = user.Split('@').Last(),
    cloud_instance_name = "microsoftonline.com",
    cloud_audience_urn = "urn:federation:MicrosoftOnline",
}));

app.MapPost("/{tenant}/oauth2/v2.0/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "password")
    {
        return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
    }
    // This stub accepts any non-empty password, whereas the real token endpoint checks the
    // password against the account and rejects a wrong one.
    if (string.IsNullOrEmpty(form["password"]))
    {
        return Results.Json(new { error = "invalid_grant", error_description = "The password is empty." }, statusCode: 400);
    }
    string user = form["username"];
    string oid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(user))).ToString();
    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    // The ID token here is unsigned (alg none, empty signature part), whereas the real service
    // signs its ID tokens.
    string idToken = Encode(new { alg = "none", typ = "JWT" }) + "." + Encode(new
    {
        aud = form["client_id"].ToString(),
        iss = $"https://login.microsoftonline.com/{TenantId}/v2.0",
        iat = now,
        nbf = now,
        exp = now + 3600,
        name = user,
        oid,
        preferred_username = user,
        sub = oid,
        tid = TenantId,
        ver = "2.0",
    }) + ".";
    return Results.Json(new
    {
        token_type = "Bearer",
        scope = form["scope"].ToString(),
        expires_in = 3600,
        ext_expires_in = 3600,
        access_token = RandomToken(),
        refresh_token = RandomToken(),
        id_token = idToken,
        client_info = Encode(new { uid = oid, utid = TenantId }),
    });
});

app.Run();

static string Encode(object value) => Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(value));

static string RandomToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
