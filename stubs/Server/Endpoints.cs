using CaltaZa.DTO;

namespace Server
{
    /// <summary>
    /// The endpoints of the contract, each computed from <see cref="ServerState"/>.
    /// </summary>
    public static class Endpoints
    {
        public static void Map(WebApplication app, ServerState s)
        {
            // Settings and system
            app.MapGet("/api/Restart", () => Reply.Ok<object?>(null));
            app.MapGet("/api/SupportedLngList", () => Reply.Ok(s.Languages));
            app.MapGet("/api/GetMainConfig", () => Reply.Ok(s.MainConfig));
            app.MapPost("/api/SaveMainConfig", (MainConfig config) =>
            {
                lock (s) s.MainConfig = config;
                return Reply.Ok<object?>(null);
            });
            app.MapPost("/api/ChangePassword", (PasswordChangeRequest req) =>
            {
                lock (s)
                {
                    if (req.OldServerKey != s.Key) return Reply.Fail("The old server key is wrong.");
                    if (string.IsNullOrEmpty(req.NewServerKey)) return Reply.Fail("The new server key is empty.");
                    if (req.NewServerKey != req.ConfirmServerKey) return Reply.Fail("The new key and its confirmation differ.");
                    s.Key = req.NewServerKey;
                }
                return Reply.Ok<object?>(null);
            });
        }
    }
}
