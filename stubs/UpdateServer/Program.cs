// Stand-in for the update web server (http://www.tool-updates.example/) that the launcher reads its
// version, its file list and the files from. A plain static file server on 127.0.0.1 that the launcher
// reaches as its HTTP proxy, so a request line may hold an absolute URI.
// Usage: UpdateServer SITE_FOLDER PORT
using System.Net;
using System.Net.Sockets;
using System.Text;

var root = Path.GetFullPath(args[0]) + Path.DirectorySeparatorChar;
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
listener.Start();
Console.WriteLine($"update server: serving {root} on 127.0.0.1:{args[1]}");
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => Serve(client));
}

void Serve(TcpClient client)
{
    using (client)
    {
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var line = reader.ReadLine();
        if (line == null) return;
        var request = line.Split(' ');
        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
        var target = request.Length > 1 ? request[1] : "/";
        var path = Uri.UnescapeDataString(Uri.TryCreate(target, UriKind.Absolute, out var uri) ? uri.AbsolutePath : target);
        var file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
        var found = request[0] == "GET" && file.StartsWith(root) && File.Exists(file);
        var body = found ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes("not found\n");
        var status = found ? "200 OK" : "404 Not Found";
        Console.WriteLine($"{request[0]} {path} {status[..3]}");
        stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
        stream.Write(body);
    }
}
