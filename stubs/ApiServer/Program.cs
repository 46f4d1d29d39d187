// Backend stand-in: the app's backend as an ASP.NET Core minimal API on 127.0.0.1, state in memory.
// POST /Token issues bearer tokens (OAuth password grant); every request type with [ApiCall] in
// ObsaVia.DTO.Device is served at its path: the JSON body is read into that type with Newtonsoft,
// its handler runs, and the reply is the attribute's return type as Newtonsoft JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ObsaVia.DTO.Device;

namespace EvsaRix.ApiServer
{
    // What a handler gets besides the request: the state, the caller (from the bearer token) and
    // this server's own base URL.
    public record Call(Store Store, User User, string BaseUrl);

    public static class Api
    {
        public static readonly Dictionary<Type, Func<object, Call, Message>> Handlers = new();
        public static void On<T>(Func<T, Call, Message> handler) => Handlers[typeof(T)] = (r, c) => handler((T)r, c);
        public static R Fail<R>(R response, string error) where R : Message
        {
            (response.Errors ??= new List<string>()).Add(error);
            return response;
        }
    }

    public static class Program
    {
        // Calls that carry MustAuthenticate but are also made in trial mode without a token.
        static readonly HashSet<Type> AnonymousAllowed = new() { typeof(SongBookRequest) };

        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var store = new Store();

            Accounts.Register(app, store);
            Songs.Register(app, Path.Combine(AppContext.BaseDirectory, "Songs"), store);
            Praisecharts.Register(app, store);
            Kws.Register(app, store);

            app.MapPost("/Token", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                if (form["grant_type"] != "password")
                    return Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                lock (store.Gate)
                {
                    var user = store.UserByLogin(form["username"]);
                    if (user == null || user.Password != form["password"])
                        return Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
                    var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                    store.Tokens[token] = user.Id;
                    return Json(new { access_token = token, token_type = "bearer", expires_in = 315360000 });
                }
            });

            foreach (var type in DtoTypes())
            {
                var call = type.GetCustomAttribute<ApiCallAttribute>(false);
                if (!Api.Handlers.TryGetValue(type, out var handler))
                    throw new InvalidOperationException($"No handler for {type.Name} ({call.Path})");
                app.MapPost(call.Path, async (HttpContext ctx) =>
                {
                    string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                    object request;
                    try { request = JsonConvert.DeserializeObject(string.IsNullOrWhiteSpace(body) ? "{}" : body, type); }
                    catch (JsonException e)
                    {
                        return Json(new { Message = "The request is invalid.", ModelState = new Dictionary<string, string[]> { ["request"] = new[] { e.Message } } }, statusCode: 400);
                    }
                    Message response;
                    lock (store.Gate)
                    {
                        User user = null;
                        string auth = ctx.Request.Headers.Authorization;
                        if (auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                            && store.Tokens.TryGetValue(auth.Substring(7).Trim(), out var userId))
                            user = store.UserById(userId);
                        if (call.MustAuthenticate && user == null && !AnonymousAllowed.Contains(type))
                            return Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
                        var baseUrl = $"{ctx.Request.Scheme}://{ctx.Request.Host}";
                        try { response = handler(request, new Call(store, user, baseUrl)); }
                        catch (Exception e)
                        {
                            Console.WriteLine($"[error] {call.Path}: {e}");
                            return Json(new { Message = e.Message }, statusCode: 500);
                        }
                    }
                    response.Errors ??= new List<string>();
                    response.Success = response.Errors.Count == 0;
                    if (request is Message m) response.TransactionID = m.TransactionID;
                    return Json(response);
                });
            }

            return app;
        }

        // Newtonsoft keeps the names as written (the app reads "Message" and "ModelState" from errors).
        static IResult Json(object body, int statusCode = 200) =>
            Results.Text(JsonConvert.SerializeObject(body), "application/json; charset=utf-8", statusCode: statusCode);

        static IEnumerable<Type> DtoTypes()
        {
            Type[] types;
            try { types = typeof(Message).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => t.Namespace == "ObsaVia.DTO.Device" && t.GetCustomAttribute<ApiCallAttribute>(false) != null);
        }
    }
}
