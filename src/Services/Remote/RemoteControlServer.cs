using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;

namespace StageFlow.Services.Remote;

/// <summary>
/// HTTP server on every interface that takes a RemoteCommand as JSON on POST /command: 200 when
/// the command was carried out, 400 when the body or the command is refused.
/// </summary>
public sealed class RemoteControlServer
{
    public const int DefaultPort = 8085;

    private readonly HttpListener _listener = new();
    private readonly Func<RemoteCommand, Task<bool>> _execute;

    public RemoteControlServer(int port, Func<RemoteCommand, Task<bool>> execute)
    {
        _listener.Prefixes.Add($"http://+:{port}/");
        _execute = execute;
    }

    public void Start()
    {
        _listener.Start();
        _ = ListenAsync();
    }

    public void Stop() => _listener.Close();

    private async Task ListenAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            _ = HandleAsync(context);
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var status = HttpStatusCode.NotFound;
        if (context.Request.HttpMethod == "POST" && context.Request.Url?.AbsolutePath == "/command")
        {
            try
            {
                var command = await JsonSerializer.DeserializeAsync<RemoteCommand>(
                    context.Request.InputStream, JsonSerializerOptions.Web);
                status = command is not null && await _execute(command) ? HttpStatusCode.OK : HttpStatusCode.BadRequest;
            }
            catch (JsonException)
            {
                status = HttpStatusCode.BadRequest;
            }
        }
        context.Response.StatusCode = (int)status;
        context.Response.Close();
    }

    /// <summary>
    /// This machine's first non-loopback IPv4 address, the one a phone on the same network types.
    /// </summary>
    public static IPAddress? LocalAddress() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(network => network.OperationalStatus == OperationalStatus.Up)
            .SelectMany(network => network.GetIPProperties().UnicastAddresses)
            .Select(unicast => unicast.Address)
            .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address));
}
