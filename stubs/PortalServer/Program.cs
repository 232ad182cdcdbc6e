// Stand-in for the portal server that the app signs in to, which is not here: the hosting lookup, /api/auth,
// and the portal's pages behind HTTP Basic auth, set up in appsettings.json. The OAuth2 sign-in service is not
// rebuilt: /agent/mobile only shows its page. Listens where --urls says; https takes Kestrel's certificate settings.
using System.Net;
using System.Text;

var app = WebApplication.CreateBuilder(args).Build();
var config = app.Configuration;

app.MapGet("/hosting/hostingapi/hosting/lookup/bydomain/{domain}", (string domain) =>
    config["Domains:" + domain] is string path ? Results.Text(path) : Results.Text("Not Found", statusCode: 404));

app.MapGet("/{**path}", (HttpContext context, string path) =>
{
    path = "/" + path;
    if (path.EndsWith("/api/auth"))
    {
        return Results.Json(new { Tenant = config["Auth:Tenant"], NativeAppId = config["Auth:NativeAppId"], WebAppUri = config["Auth:WebAppUri"] });
    }
    if (path.EndsWith("/agent/mobile"))
    {
        return Portal("Sign in with your organisation's account.");
    }
    if (!path.EndsWith("/Agent"))
    {
        return Results.NotFound();
    }
    var authorization = context.Request.Headers.Authorization.ToString();
    if (authorization.StartsWith("Basic "))
    {
        var account = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':', 2);
        if (account.Length == 2 && config["Accounts:" + account[0]] is string password && password == account[1])
        {
            var view = context.Request.Query["view"] == "queue" ? "Queue" : "Home";
            return Portal($"{view}: signed in as {account[0]}.");
        }
    }
    context.Response.Headers.WWWAuthenticate = "Basic realm=\"Portal\"";
    return Results.Unauthorized();
});

app.Run();

static IResult Portal(string text) => Results.Content(
    $"<html><body><h1>Portal</h1><p>{WebUtility.HtmlEncode(text)}</p>"
    + "<a href=\"mailto:support@example.test?subject=Portal\">Mail</a> <a href=\"tel:+15550100\">Call</a> "
    + "<a href=\"sip:agent@example.test\">Chat</a> <a href=\"sms:+15550100\">Text</a> "
    + "<a href=\"Agent?mode=Mobile&amp;theme=dark&amp;view=queue\">Queue</a></body></html>", "text/html");
