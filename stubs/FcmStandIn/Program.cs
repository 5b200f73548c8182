// Stand-in for Firebase Cloud Messaging (HTTP v1) and the Google OAuth 2.0 token endpoint that its service-account
// credential calls. It serves HTTPS for fcm.googleapis.com and oauth2.googleapis.com (mapped here by ../certs.sh):
//   POST /token                               a signed JWT assertion of the service account -> an access token
//   POST /v1/projects/{project}/messages:send  a message, with a token it issued -> { "name": "projects/{project}/messages/{id}" }
//   GET  /stand-in/messages[?token=...]        what it was sent (also written to <data>/messages/)
// Usage: FcmStandIn <address> <port> <server.pem> <server.key> <service-account.json> <data folder>
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var (address, port, pem, key, accountFile, data) = (args[0], int.Parse(args[1]), args[2], args[3], args[4], args[5]);
var account = JsonNode.Parse(File.ReadAllText(accountFile));
var projectId = (string)account["project_id"];
var clientEmail = (string)account["client_email"];
var tokenUri = (string)account["token_uri"];
using var accountKey = RSA.Create();
accountKey.ImportFromPem((string)account["private_key"]);
Directory.CreateDirectory(Path.Combine(data, "messages"));

var accessTokens = new ConcurrentDictionary<string, DateTimeOffset>();
var messages = new ConcurrentQueue<JsonObject>();
var sent = 0;

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
var certificate = X509Certificate2.CreateFromPemFile(pem, key);
builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Parse(address), port, l => l.UseHttps(certificate)));
var app = builder.Build();

static IResult GoogleError(int code, string status, string message) =>
    Results.Json(new { error = new { code, message, status } }, statusCode: code);

static byte[] FromBase64Url(string s)
{
    s = s.Replace('-', '+').Replace('_', '/');
    return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
}

app.MapPost("/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "urn:ietf:params:oauth:grant-type:jwt-bearer")
        return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
    var parts = ((string)form["assertion"] ?? "").Split('.');
    if (parts.Length != 3)
        return Results.Json(new { error = "invalid_request", error_description = "Invalid JWT." }, statusCode: 400);
    var header = JsonNode.Parse(FromBase64Url(parts[0]));
    var claims = JsonNode.Parse(FromBase64Url(parts[1]));
    var signed = accountKey.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]),
        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    if ((string)header["alg"] != "RS256" || !signed || (string)claims["iss"] != clientEmail)
        return Results.Json(new { error = "invalid_grant", error_description = "Invalid JWT Signature." }, statusCode: 400);
    // Only aud and exp are checked here. Google's token endpoint also requires the scope and iat
    // claims and rejects an assertion whose exp lies more than an hour after iat.
    if ((string)claims["aud"] != tokenUri || DateTimeOffset.FromUnixTimeSeconds((long)claims["exp"]) < DateTimeOffset.UtcNow)
        return Results.Json(new { error = "invalid_grant", error_description = "Invalid JWT: Token must be a short-lived token and in a reasonable timeframe." }, statusCode: 400);
    var accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    accessTokens[accessToken] = DateTimeOffset.UtcNow.AddHours(1);
    return Results.Json(new { access_token = accessToken, expires_in = 3599, token_type = "Bearer" });
});

app.MapPost("/v1/projects/{project}/{operation}", async (string project, string operation, HttpRequest request) =>
{
    if (operation != "messages:send")
        return GoogleError(404, "NOT_FOUND", "Method not found.");
    var bearer = request.Headers.Authorization.ToString();
    if (!bearer.StartsWith("Bearer ") || !accessTokens.TryGetValue(bearer[7..], out var expires) || expires < DateTimeOffset.UtcNow)
        return GoogleError(401, "UNAUTHENTICATED", "Request had invalid authentication credentials.");
    if (project != projectId)
        return GoogleError(403, "PERMISSION_DENIED", $"Permission denied on project {project}.");
    JsonNode body;
    try { body = await JsonNode.ParseAsync(request.Body); }
    catch (JsonException) { return GoogleError(400, "INVALID_ARGUMENT", "Invalid JSON payload received."); }
    if (body?["message"] is not JsonObject message)
        return GoogleError(400, "INVALID_ARGUMENT", "Request contains an invalid argument.");
    // Only the number of targets is checked, so any token string gets a name. FCM instead answers
    // a token that belongs to no registered app instance with an error.
    if (new[] { "token", "topic", "condition" }.Count(t => message[t] != null) != 1)
        return GoogleError(400, "INVALID_ARGUMENT", "Exactly one of token, topic or condition must be specified.");
    var name = $"projects/{project}/messages/{Interlocked.Increment(ref sent)}{DateTime.UtcNow.Ticks}";
    if ((bool?)body["validate_only"] == true)
        return Results.Json(new { name });
    var record = new JsonObject { ["name"] = name, ["received"] = DateTime.UtcNow, ["message"] = message.DeepClone() };
    messages.Enqueue(record);
    await File.WriteAllTextAsync(Path.Combine(data, "messages", name.Split('/')[^1] + ".json"), record.ToJsonString());
    return Results.Json(new { name });
});

app.MapGet("/stand-in/messages", (string token) =>
    Results.Json(messages.Where(m => token == null || (string)m["message"]["token"] == token).ToArray()));

app.Run();
