// Stands in for the Stripe API (https://api.stripe.com) on this machine: stubs/certs.sh maps api.stripe.com to
// 127.0.0.2 and trusts the certificate it serves. It answers the endpoints the back end calls through Stripe.net
// (tokens, customers, charges, connected accounts, checkout sessions, setup intents, payment intents, payment
// methods), reading form-encoded requests and keeping every object in memory.
// Nothing it is sent is ever paid: charges are declined and payment intents never succeed. Only the tests set a
// token, card, payment method, customer or payment intent to paid, with POST /test/paid (id=...).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var certs = args.Length > 0 ? args[0] : ".certs";
var address = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.2");
var port = args.Length > 2 ? int.Parse(args[2]) : 443;

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "server.pem"), Path.Combine(certs, "server.key"));
builder.WebHost.ConfigureKestrel(k => k.Listen(address, port, l => l.UseHttps(certificate)));
var app = builder.Build();
var stripe = new Stripe();

app.MapPost("/test/paid", async (HttpContext c) =>
{
    var form = await c.Request.ReadFormAsync();
    string id = form["id"];
    if (string.IsNullOrEmpty(id) || stripe.Find(id) == null) return Results.NotFound();
    stripe.Paid.TryAdd(id, true);
    return Results.Ok();
});
app.Map("/v1/{**path}", async (HttpContext c, string path) =>
{
    var (status, body) = await stripe.Handle(c, "/v1/" + path);
    c.Response.Headers["Request-Id"] = "req_" + Stripe.NewId();
    return Results.Json(body, statusCode: status);
});
Console.WriteLine($"Stripe stand-in listening on https://{address}:{port}");
app.Run();

class Stripe
{
    readonly ConcurrentDictionary<string, Dictionary<string, object>> _objects = new();
    public readonly ConcurrentDictionary<string, bool> Paid = new();
    readonly object _lock = new();
    readonly List<string> _order = new();

    public static string NewId() => Guid.NewGuid().ToString("N")[..24];
    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public Dictionary<string, object> Find(string id) => id != null && _objects.TryGetValue(id, out var o) ? o : null;

    static (int, object) Error(int status, string type, string message, string code = null, Dictionary<string, object> extra = null)
    {
        var error = new Dictionary<string, object> { ["type"] = type, ["message"] = message };
        if (code != null) error["code"] = code;
        if (extra != null) foreach (var e in extra) error[e.Key] = e.Value;
        return (status, new Dictionary<string, object> { ["error"] = error });
    }

    static (int, object) Missing(string what, string id) =>
        Error(404, "invalid_request_error", $"No such {what}: '{id}'", "resource_missing");

    Dictionary<string, object> Add(string prefix, string objectName, bool live, Dictionary<string, object> fields)
    {
        var id = prefix + NewId();
        var o = new Dictionary<string, object> { ["id"] = id, ["object"] = objectName, ["created"] = Now(), ["livemode"] = live };
        foreach (var f in fields) o[f.Key] = f.Value;
        _objects[id] = o;
        _order.Add(id);
        return o;
    }

    /// <summary>
    /// No starting_after or ending_before cursor is read, so each call gives the newest objects
    /// again. The limit is also not held to Stripe's 1 to 100 range, except for accounts.
    /// </summary>
    static object List(string url, IEnumerable<Dictionary<string, object>> items, int limit) =>
        new Dictionary<string, object> { ["object"] = "list", ["url"] = url, ["data"] = items.Take(limit).ToList(), ["has_more"] = items.Count() > limit };

    // Form fields as Stripe.net encodes them: a[b]=v, a[0][b]=v.
    static Dictionary<string, string> Sub(Dictionary<string, string> form, string prefix) =>
        form.Where(f => f.Key.StartsWith(prefix + "[")).ToDictionary(f => f.Key[(prefix.Length + 1)..].Split(']')[0], f => f.Value);

    static long? Long(Dictionary<string, string> form, string key) => form.TryGetValue(key, out var v) && long.TryParse(v, out var n) ? n : null;

    /// <summary>
    /// The card number is never checked. Brand comes from the first digits only, funding is always
    /// credit, and an unreadable expiry gives 0. Stripe instead refuses invalid numbers and
    /// expiries, and reports debit or prepaid funding for such test cards.
    /// </summary>
    static Dictionary<string, object> Card(Dictionary<string, string> card, string prefix, bool live)
    {
        var number = card.GetValueOrDefault("number") ?? "";
        var brand = number.StartsWith("4") ? "visa" : number.StartsWith("5") ? "mastercard" : number.StartsWith("34") || number.StartsWith("37") ? "amex" : "unknown";
        return new Dictionary<string, object>
        {
            ["id"] = prefix + NewId(), ["object"] = "card", ["brand"] = brand,
            ["last4"] = number.Length >= 4 ? number[^4..] : number,
            ["exp_month"] = long.TryParse(card.GetValueOrDefault("exp_month"), out var m) ? m : 0,
            ["exp_year"] = long.TryParse(card.GetValueOrDefault("exp_year"), out var y) ? y : 0,
            ["funding"] = "credit", ["livemode"] = live,
        };
    }

    public async Task<(int, object)> Handle(HttpContext c, string path)
    {
        var auth = c.Request.Headers.Authorization.ToString();
        var key = auth.StartsWith("Bearer ") ? auth[7..].Trim()
            : auth.StartsWith("Basic ") ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..].Trim())).Split(':')[0] : "";
        if (key == "")
            return Error(401, "invalid_request_error", "You did not provide an API key.");
        // Any key with one of these prefixes and at least 12 characters is accepted, with no
        // account behind it. Stripe answers 401 for keys it did not issue.
        if (!(key.StartsWith("sk_test_") || key.StartsWith("sk_live_") || key.StartsWith("rk_test_") || key.StartsWith("rk_live_")
              || key.StartsWith("pk_test_") || key.StartsWith("pk_live_")) || key.Length < 12)
            return Error(401, "invalid_request_error", $"Invalid API Key provided: {key[..Math.Min(8, key.Length)]}****");
        var live = key.Contains("_live_");
        var method = c.Request.Method;
        var form = new Dictionary<string, string>();
        if (method == "POST" && c.Request.HasFormContentType)
            foreach (var f in await c.Request.ReadFormAsync()) form[f.Key] = f.Value.ToString();
        foreach (var q in c.Request.Query) form[q.Key] = q.Value.ToString();
        var publishable = key.StartsWith("pk_");
        if (publishable && !(method == "POST" && (path == "/v1/tokens" || path == "/v1/payment_methods")))
            return Error(401, "invalid_request_error", "This API call cannot be made with a publishable API key. Please use a secret API key.");
        var parts = path.TrimEnd('/').Split('/');
        var limit = (int)(Long(form, "limit") ?? 10);
        lock (_lock)
        {
            switch (method, parts.Length > 2 ? parts[2] : "", parts.Length)
            {
                case ("POST", "tokens", 3):
                {
                    var card = Sub(form, "card");
                    if (!card.ContainsKey("number")) return Error(400, "invalid_request_error", "Missing required param: card.", "parameter_missing");
                    return (200, Add("tok_", "token", live, new() { ["type"] = "card", ["used"] = false, ["card"] = Card(card, "card_", live) }));
                }
                case ("POST", "customers", 3):
                {
                    var fields = new Dictionary<string, object> { ["email"] = form.GetValueOrDefault("email"), ["name"] = form.GetValueOrDefault("name"), ["default_source"] = null };
                    if (form.TryGetValue("source", out var source))
                    {
                        var token = Find(source);
                        if (token == null || (string)token["object"] != "token") return Missing("token", source);
                        if ((bool)token["used"]) return Error(400, "invalid_request_error", $"You cannot use a Stripe token more than once: {source}.", "token_already_used");
                        token["used"] = true;
                        var card = (Dictionary<string, object>)token["card"];
                        _objects[(string)card["id"]] = card;
                        if (Paid.ContainsKey(source)) Paid.TryAdd((string)card["id"], true);
                        fields["default_source"] = card["id"];
                    }
                    var customer = Add("cus_", "customer", live, fields);
                    if (fields["default_source"] is string cardId) _objects[cardId]["customer"] = customer["id"];
                    return (200, customer);
                }
                case ("GET", "customers", 3):
                    return (200, List("/v1/customers", Of("customer").Where(o => !form.ContainsKey("email") || (string)o["email"] == form["email"]), limit));
                case ("POST", "charges", 3):
                {
                    var amount = Long(form, "amount");
                    if (amount == null || !form.ContainsKey("currency")) return Error(400, "invalid_request_error", "Missing required param: amount or currency.", "parameter_missing");
                    // The minimum is 50 in every currency, while Stripe's minimum charge depends
                    // on the currency.
                    if (amount < 50) return Error(400, "invalid_request_error", "Amount must be at least 50 cents.", "amount_too_small");
                    var customerId = form.GetValueOrDefault("customer");
                    var customer = customerId == null ? null : Find(customerId);
                    if (customerId != null && customer == null) return Missing("customer", customerId);
                    var sourceId = form.GetValueOrDefault("source") ?? customer?["default_source"] as string;
                    if (sourceId == null) return Error(400, "card_error", "Cannot charge a customer that has no active card", "missing");
                    var paid = Paid.ContainsKey(sourceId) || (customerId != null && Paid.ContainsKey(customerId));
                    var charge = Add("ch_", "charge", live, new()
                    {
                        ["amount"] = amount, ["currency"] = form["currency"].ToLowerInvariant(), ["customer"] = customerId,
                        ["description"] = form.GetValueOrDefault("description"), ["receipt_email"] = form.GetValueOrDefault("receipt_email"),
                        ["source"] = Find(sourceId), ["paid"] = paid, ["captured"] = paid, ["status"] = paid ? "succeeded" : "failed",
                        ["failure_code"] = paid ? null : "card_declined", ["failure_message"] = paid ? null : "Your card was declined.",
                    });
                    if (!paid) return Error(402, "card_error", "Your card was declined.", "card_declined", new() { ["decline_code"] = "generic_decline", ["charge"] = charge["id"] });
                    return (200, charge);
                }
                case ("GET", "charges", 3):
                    return (200, List("/v1/charges", Of("charge").Where(o => !form.ContainsKey("customer") || (string)o["customer"] == form["customer"]), limit));
                case ("POST", "accounts", 3):
                {
                    var capabilities = form.Keys.Where(k => k.StartsWith("capabilities[")).Select(k => k.Split('[', ']')[1]).Distinct()
                        .ToDictionary(k => k, k => (object)"inactive");
                    return (200, Add("acct_", "account", live, new()
                    {
                        ["type"] = form.GetValueOrDefault("type"), ["email"] = form.GetValueOrDefault("email"), ["business_type"] = form.GetValueOrDefault("business_type"),
                        ["metadata"] = Sub(form, "metadata"), ["capabilities"] = capabilities,
                        ["charges_enabled"] = false, ["payouts_enabled"] = false, ["details_submitted"] = false,
                    }));
                }
                case ("GET", "accounts", 3):
                    return (200, List("/v1/accounts", Of("account"), Math.Min(limit, 100)));
                case ("POST", "checkout", 4) when parts[3] == "sessions":
                {
                    var mode = form.GetValueOrDefault("mode");
                    if (mode == null) return Error(400, "invalid_request_error", "Missing required param: mode.", "parameter_missing");
                    long total = 0; string currency = null;
                    for (var i = 0; form.Keys.Any(k => k.StartsWith($"line_items[{i}]")); i++)
                    {
                        // A line item that names a price id instead of price_data adds 0 to the
                        // total, since no price is looked up.
                        total += (Long(form, $"line_items[{i}][price_data][unit_amount]") ?? 0) * (Long(form, $"line_items[{i}][quantity]") ?? 1);
                        currency ??= form.GetValueOrDefault($"line_items[{i}][price_data][currency]");
                    }
                    if (mode == "payment" && currency == null) return Error(400, "invalid_request_error", "You must provide at least one line item.", "parameter_missing");
                    var session = Add("cs_", "checkout.session", live, new()
                    {
                        ["mode"] = mode, ["status"] = "open", ["payment_status"] = "unpaid", ["amount_total"] = total, ["currency"] = currency,
                        ["success_url"] = form.GetValueOrDefault("success_url"), ["cancel_url"] = form.GetValueOrDefault("cancel_url"),
                        ["payment_method_types"] = Sub(form, "allowed_payment_method_types").Values.ToList(),
                    });
                    // This app has no route for this URL, so opening it gives 404 and the session
                    // stays open and unpaid. A session also cannot be fetched back, because GET
                    // /v1/checkout/sessions/{id} falls through to the unrecognized-URL error,
                    // unlike Stripe.
                    session["url"] = $"https://{c.Request.Host}/checkout/{session["id"]}";
                    return (200, session);
                }
                case ("POST", "setup_intents", 3):
                {
                    var intent = Add("seti_", "setup_intent", live, new()
                    {
                        ["status"] = "requires_payment_method", ["usage"] = form.GetValueOrDefault("usage") ?? "off_session",
                        ["customer"] = form.GetValueOrDefault("customer"), ["payment_method_types"] = Sub(form, "allowed_payment_method_types").Values.ToList(),
                    });
                    intent["client_secret"] = intent["id"] + "_secret_" + NewId();
                    return (200, intent);
                }
                case ("POST", "payment_methods", 3):
                {
                    if (form.GetValueOrDefault("type") != "card") return Error(400, "invalid_request_error", "Missing required param: type.", "parameter_missing");
                    var card = Card(Sub(form, "card"), "", live);
                    card.Remove("id"); card.Remove("object"); card.Remove("livemode");
                    return (200, Add("pm_", "payment_method", live, new() { ["type"] = "card", ["card"] = card, ["customer"] = null }));
                }
                case ("POST", "payment_intents", 3):
                {
                    var amount = Long(form, "amount");
                    if (amount == null || !form.ContainsKey("currency")) return Error(400, "invalid_request_error", "Missing required param: amount or currency.", "parameter_missing");
                    var pm = form.GetValueOrDefault("payment_method");
                    if (pm != null && Find(pm) == null) return Missing("PaymentMethod", pm);
                    var intent = Add("pi_", "payment_intent", live, new()
                    {
                        ["amount"] = amount, ["currency"] = form["currency"].ToLowerInvariant(), ["customer"] = form.GetValueOrDefault("customer"),
                        ["payment_method"] = pm, ["confirmation_method"] = form.GetValueOrDefault("confirmation_method") ?? "automatic",
                        ["status"] = pm == null ? "requires_payment_method" : "requires_confirmation", ["last_payment_error"] = null,
                    });
                    intent["client_secret"] = intent["id"] + "_secret_" + NewId();
                    return form.GetValueOrDefault("confirm") == "true" ? Confirm(intent, form) : (200, intent);
                }
                case ("POST", "payment_intents", 5) when parts[4] == "confirm":
                {
                    var intent = Find(parts[3]);
                    if (intent == null || (string)intent["object"] != "payment_intent") return Missing("payment_intent", parts[3]);
                    return Confirm(intent, form);
                }
                case ("GET", _, 4):
                {
                    var o = Find(parts[3]);
                    var kinds = new Dictionary<string, string> { ["customers"] = "customer", ["charges"] = "charge", ["accounts"] = "account", ["tokens"] = "token",
                        ["setup_intents"] = "setup_intent", ["payment_intents"] = "payment_intent", ["payment_methods"] = "payment_method" };
                    if (o == null || !kinds.TryGetValue(parts[2], out var kind) || (string)o["object"] != kind) return Missing(kinds.GetValueOrDefault(parts[2]) ?? parts[2], parts[3]);
                    return (200, o);
                }
            }
        }
        return Error(404, "invalid_request_error", $"Unrecognized request URL ({method}: {path}).");
    }

    IEnumerable<Dictionary<string, object>> Of(string objectName) =>
        Enumerable.Reverse(_order).Select(id => _objects[id]).Where(o => (string)o["object"] == objectName).ToList();

    (int, object) Confirm(Dictionary<string, object> intent, Dictionary<string, string> form)
    {
        if ((string)intent["status"] == "succeeded")
            return Error(400, "invalid_request_error", "This PaymentIntent's status is succeeded, so it cannot be confirmed.", "payment_intent_unexpected_state");
        if (form.TryGetValue("payment_method", out var pm))
        {
            if (Find(pm) == null) return Missing("PaymentMethod", pm);
            intent["payment_method"] = pm;
        }
        if (intent["payment_method"] == null)
            return Error(400, "invalid_request_error", "You cannot confirm this PaymentIntent because it's missing a payment method.", "payment_intent_unexpected_state");
        if (Paid.ContainsKey((string)intent["id"]) || Paid.ContainsKey((string)intent["payment_method"]))
        {
            intent["status"] = "succeeded";
            intent["last_payment_error"] = null;
            return (200, intent);
        }
        intent["status"] = "requires_payment_method";
        intent["last_payment_error"] = new Dictionary<string, object> { ["type"] = "card_error", ["code"] = "card_declined", ["message"] = "Your card was declined." };
        return Error(402, "card_error", "Your card was declined.", "card_declined", new() { ["decline_code"] = "generic_decline", ["payment_intent"] = intent });
    }
}
