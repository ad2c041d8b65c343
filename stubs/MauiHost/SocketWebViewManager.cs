// The web view of the MAUI platform, for a browser: blazor.webview.js in the page talks through
// window.external.sendMessage/receiveMessage, which the script put into the host page carries over
// a WebSocket to this manager. One manager serves one page's socket; content requests get a
// manager of their own that only reads files.
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.FileProviders;
using RootComponent = Microsoft.AspNetCore.Components.WebView.Maui.RootComponent;

namespace MauiHost;

public sealed class SocketWebViewManager : WebViewManager
{
    public const string SocketPath = "/_webview";

    private const string BridgeScript = $$"""
        <script>
        (function () {
            const socket = new WebSocket((location.protocol === "https:" ? "wss://" : "ws://") + location.host + "{{SocketPath}}");
            const queue = [];
            let receive = null;
            socket.onopen = () => queue.splice(0).forEach(m => socket.send(m));
            socket.onmessage = e => receive && receive(e.data);
            window.external.sendMessage = m => socket.readyState === WebSocket.OPEN ? socket.send(m) : queue.push(m);
            window.external.receiveMessage = callback => receive = callback;
            window.addEventListener("load", () => Blazor.start());
        })();
        </script>
        """;

    private readonly Uri _baseUri;
    private readonly WebSocket? _socket;
    private readonly Channel<string> _outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });

    public SocketWebViewManager(IServiceProvider services, Uri baseUri, IFileProvider files, string hostPageFile, WebSocket? socket)
        : base(services, Microsoft.AspNetCore.Components.Dispatcher.CreateDefault(), baseUri, files, new JSComponentConfigurationStore(), hostPageFile)
    {
        _baseUri = baseUri;
        _socket = socket;
    }

    /// <summary>
    /// Adds the page's root components, then passes the socket's messages in and the manager's
    /// out, one send at a time, until the page goes away.
    /// </summary>
    public async Task RunAsync(IEnumerable<RootComponent> rootComponents, CancellationToken cancellation)
    {
        foreach (var root in rootComponents)
        {
            await Dispatcher.InvokeAsync(() => AddRootComponentAsync(root.ComponentType!, root.Selector!, ParameterView.Empty));
        }
        var sending = SendLoopAsync(cancellation);
        var buffer = new byte[64 * 1024];
        var message = new MemoryStream();
        while (_socket!.State == WebSocketState.Open && !cancellation.IsCancellationRequested)
        {
            WebSocketReceiveResult result;
            try
            {
                result = await _socket.ReceiveAsync(buffer, cancellation);
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
                break;
            }
            if (result.MessageType == WebSocketMessageType.Close) break;
            message.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage) continue;
            var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
            message.SetLength(0);
            MessageReceived(_baseUri, text);
        }
        _outgoing.Writer.TryComplete();
        await sending;
    }

    private async Task SendLoopAsync(CancellationToken cancellation)
    {
        try
        {
            await foreach (var text in _outgoing.Reader.ReadAllAsync(cancellation))
            {
                await _socket!.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, cancellation);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Answers a GET as the platform's web view would: a file, or the host page for any other path
    /// the page navigates to (a script's fetch of a missing file gets none).
    /// </summary>
    public async Task ServeAsync(HttpContext context)
    {
        var url = new Uri(_baseUri, context.Request.Path + context.Request.QueryString).ToString();
        var navigation = context.Request.Headers["Sec-Fetch-Dest"] != "empty";
        if (!TryGetResponseContent(url, navigation, out var status, out _, out var content, out var headers))
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }
        context.Response.StatusCode = status;
        foreach (var header in headers)
        {
            if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
            context.Response.Headers[header.Key] = header.Value;
        }
        await using (content)
        {
            var isHostPage = headers.TryGetValue("Content-Type", out var type) && type.StartsWith("text/html");
            if (!isHostPage)
            {
                await content.CopyToAsync(context.Response.Body);
                return;
            }
            var page = await new StreamReader(content).ReadToEndAsync();
            var at = page.IndexOf("<script src=\"_framework/blazor.webview.js\"", StringComparison.Ordinal);
            await context.Response.WriteAsync(at < 0 ? page : page.Insert(at, BridgeScript + "\n    "));
        }
    }

    protected override void NavigateCore(Uri absoluteUri)
    {
        // The browser has loaded the page already; it navigates on its own.
    }

    protected override void SendMessage(string message) => _outgoing.Writer.TryWrite(message);
}
