// Stands in for the SMTP server the back end sends its e-mail through (Email_Configuration: SmtpServer, Port).
// TLS on connect, EHLO/HELO, AUTH PLAIN and LOGIN (takes what it is sent), MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT.
// Each message is written as it arrived (.eml) to the mail folder.
// The mail client checks revocation, so the stand-in signs its own certificate for localhost/127.0.0.1 with the local CA
// of stubs/certs.sh (stubs/.certs/ca.pem + ca.key), naming a CRL distribution point that it serves over HTTP (port + 1).
// Arguments: --port N (default 2465), --dir FOLDER (default stubs/.data/mail), --ca PEM --ca-key KEY.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

// Each AUTH gets 235, even for a mechanism name other than PLAIN or LOGIN. A real server answers
// 504 for a mechanism it does not offer.
var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}
var port = int.Parse(Arg("--port", "2465"));
var folder = Path.GetFullPath(Arg("--dir", Path.Combine(stubs, ".data", "mail")));
var ca = X509Certificate2.CreateFromPemFile(Arg("--ca", Path.Combine(stubs, ".certs", "ca.pem")), Arg("--ca-key", Path.Combine(stubs, ".certs", "ca.key")));
Directory.CreateDirectory(folder);

// The CRL of the CA (nothing revoked), served at http://127.0.0.1:<port+1>/<CA thumbprint>.crl.
var crlUrl = $"http://127.0.0.1:{port + 1}/{ca.Thumbprint}.crl";
var crl = new CertificateRevocationListBuilder().Build(ca, 1, DateTimeOffset.UtcNow.AddDays(1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var http = new HttpListener();
http.Prefixes.Add($"http://127.0.0.1:{port + 1}/");
http.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        var context = await http.GetContextAsync();
        context.Response.ContentType = "application/pkix-crl";
        await context.Response.OutputStream.WriteAsync(crl);
        context.Response.Close();
    }
});

// The server certificate: localhost and 127.0.0.1, signed by the CA, naming the CRL.
using var rsa = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("localhost");
names.AddIpAddress(IPAddress.Loopback);
request.CertificateExtensions.Add(names.Build());
request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
request.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { crlUrl }));
var serial = RandomNumberGenerator.GetBytes(16);
serial[0] &= 0x7f;
using var signed = request.Create(ca, ca.NotBefore, ca.NotAfter, serial);
var certificate = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(rsa).Export(X509ContentType.Pkcs12), null);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SMTP stand-in on 127.0.0.1:{port}, mail to {folder}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

async Task Serve(TcpClient client)
{
    using (client)
    {
        try
        {
            using var tls = new SslStream(client.GetStream());
            await tls.AuthenticateAsServerAsync(certificate);
            using var reader = new StreamReader(tls, new UTF8Encoding(false));
            using var writer = new StreamWriter(tls, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            await writer.WriteLineAsync("220 localhost SMTP stand-in ready");
            var recipients = new List<string>();
            string sender = null;
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                var verb = line.Split(' ')[0].ToUpperInvariant();
                switch (verb)
                {
                    case "EHLO":
                        await writer.WriteLineAsync("250-localhost");
                        await writer.WriteLineAsync("250-AUTH PLAIN LOGIN");
                        await writer.WriteLineAsync("250 8BITMIME");
                        break;
                    case "HELO":
                        await writer.WriteLineAsync("250 localhost");
                        break;
                    case "AUTH":
                        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length > 1 && parts[1].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
                        {
                            if (parts.Length < 3)
                            {
                                await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                                await reader.ReadLineAsync();
                            }
                            await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                            await reader.ReadLineAsync();
                        }
                        else if (parts.Length == 2)
                        {
                            await writer.WriteLineAsync("334 ");
                            await reader.ReadLineAsync();
                        }
                        await writer.WriteLineAsync("235 2.7.0 Authentication successful");
                        break;
                    case "MAIL":
                        sender = line.Substring(line.IndexOf(':') + 1).Trim();
                        recipients.Clear();
                        await writer.WriteLineAsync("250 2.1.0 OK");
                        break;
                    case "RCPT":
                        recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim());
                        await writer.WriteLineAsync("250 2.1.5 OK");
                        break;
                    // DATA is taken with no MAIL or RCPT before it, and RCPT is taken before MAIL.
                    // After a message is stored, the sender and recipients stay set for the next
                    // DATA. A real server refuses these out-of-order commands with 503. It also
                    // ends the mail transaction at the final dot, so a new MAIL and RCPT are
                    // needed for each message.
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var message = new StringBuilder();
                        while ((line = await reader.ReadLineAsync()) != null && line != ".")
                            message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        var name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml";
                        await File.WriteAllTextAsync(Path.Combine(folder, name), message.ToString());
                        Console.WriteLine($"{name}: from {sender} to {string.Join(", ", recipients)}");
                        await writer.WriteLineAsync("250 2.0.0 OK queued as " + name);
                        break;
                    case "RSET":
                        sender = null;
                        recipients.Clear();
                        await writer.WriteLineAsync("250 2.0.0 OK");
                        break;
                    case "NOOP":
                        await writer.WriteLineAsync("250 2.0.0 OK");
                        break;
                    case "QUIT":
                        await writer.WriteLineAsync("221 2.0.0 Bye");
                        return;
                    default:
                        await writer.WriteLineAsync("502 5.5.2 Command not recognized");
                        break;
                }
            }
        }
        catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException)
        {
            Console.WriteLine("connection dropped: " + e.Message);
        }
    }
}
