// A plain stand-in for the trading-bot server the client logs into (that server commands
// exchanges and is not rebuilt here). It serves the endpoints the client calls, as listed in the
// contract, keeps what the client sends in memory, starts from one seed file of its own and
// computes every answer from that state.
//
// Settings (appsettings.json, overridden on the command line): Urls (address and port),
// AdminKey (the server key the client signs with), SeedFile (the seed data, beside the program).
//
// Choices where the contract leaves one:
// - Every call under /api must carry X-Client-Signature = MD5 hex of
//   "{Language}:{Nonce}:{Timestamp}:{VersionCode}:{ClientType}:{AdminKey}" (compared without
//   regard to case); timestamps and nonces are not checked further. A mismatch is 401, except
//   on POST /api/logincheck, which answers 200 with success false and a message.
// - Replies are ApiResponse objects, camelCase; errors are 200 with success false and a message;
//   an unknown path is 404 with a ProblemDetails title.
// - Where the caller reads ApiResponse<string> as its data, data is null; messages are null
//   or real text.
// - The admin key lives in memory: a change lasts until the program stops.
// - Seed times: an order's createTime in the seed counts seconds before the start (so "today"
//   has orders whatever the day); candles are one-minute [open, high, low, close, volume] rows
//   per data source ("ba_BTC_USDT"), the last one closing at the start; longer K-line types
//   merge them. Today's profit counts filled and partly filled orders, net of fees.
// - Exchanges carry the rule product types they serve (ProductCode filter) and whether they are
//   crypto exchanges (the Crypto… lists); futures symbols carry their time type in Category.
// - A bulk action on rules answers with how many rules it changed; an old-version position
//   file is a JSON array of {apiCode, accountGID, coinsName, equalCoinName, positions}.
// - The licence calls are refused: this is no licence server.
// - Restart restarts nothing: it clears the seeded "new server version" flag, the update that
//   the home page offers a restart for.
using System.Security.Cryptography;
using System.Text;
using CaltaZa.DTO;
using Server;

ServerApp.Create(args).Run();

namespace Server
{
    public static class ServerApp
    {
        /// <summary>
        /// Builds the stand-in from the command line (--urls, --AdminKey=…, --SeedFile=…) over
        /// appsettings.json, with fresh state read from the seed file.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var config = builder.Configuration;
            var state = ServerState.Load(Path.Combine(AppContext.BaseDirectory, config["SeedFile"] ?? "seed.json"), config["AdminKey"] ?? "");
            builder.Services.AddSingleton(state);
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                if (!context.Request.Path.StartsWithSegments("/api") || SignatureMatches(context.Request.Headers, state.Key))
                {
                    await next();
                }
                else if (context.Request.Path.Equals("/api/logincheck", StringComparison.OrdinalIgnoreCase))
                {
                    await Reply.Fail("The server key is wrong.").ExecuteAsync(context);
                }
                else
                {
                    await Results.Problem(title: "Unauthorized: the signature does not match the server key.", statusCode: 401).ExecuteAsync(context);
                }
            });

            app.MapPost("/api/logincheck", () => Reply.Ok<object?>(null));
            Endpoints.Map(app, state);
            app.MapFallback((HttpContext context) => Results.Problem(title: "Not found: " + context.Request.Path, statusCode: 404));
            return app;
        }

        private static bool SignatureMatches(IHeaderDictionary headers, string key)
        {
            string text = $"{headers["X-Client-Language"]}:{headers["X-Client-Nonce"]}:{headers["X-Client-Timestamp"]}:{headers["X-Client-VersionCode"]}:{headers["X-Client-ClientType"]}:{key}";
            string signature = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
            return string.Equals(signature, headers["X-Client-Signature"].ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The reply envelope the client reads (ApiResponse).
    /// </summary>
    public static class Reply
    {
        public static IResult Ok<T>(T data, string? message = null) =>
            Results.Json(new ApiResponse<T> { Success = true, HttpCode = 200, Message = message!, Data = data });

        public static IResult Fail(string message) =>
            Results.Json(new ApiResponse<object?> { Success = false, HttpCode = 200, Message = message, Data = null });
    }
}
