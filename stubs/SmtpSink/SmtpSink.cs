// Stands in for the SMTP server the business logic mails through (EmailManager: SmtpClient with EnableSsl): a sink on
// 127.0.0.1 that answers EHLO, STARTTLS (with a self-signed certificate it makes), AUTH (any credentials) and
// MAIL/RCPT/DATA, and stores each message as an .eml file in the folder it is given.
// Run: mono SmtpSink.exe <folder> [port] (port 2525 unless given); it runs until Ctrl+C or kill.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mono.Security.X509;

namespace SmtpSink
{
    /// <summary>
    /// MAIL, RCPT and DATA are accepted in any order and without checks, unlike an SMTP server,
    /// which answers 503 to a command out of sequence (RCPT before MAIL, DATA before RCPT).
    /// </summary>
    public class SmtpSink : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly TcpListener listener;
        private readonly string folder;

        public SmtpSink(string folder, int port = 0)
        {
            this.folder = Directory.CreateDirectory(folder).FullName;
            Certificate = MakeCertificate();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Accept);
        }

        public int Port { get; }

        public X509Certificate2 Certificate { get; }

        public void Dispose() => listener.Stop();

        private static X509Certificate2 MakeCertificate()
        {
            var key = new RSACryptoServiceProvider(2048);
            var builder = new X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(), IssuerName = "CN=127.0.0.1", SubjectName = "CN=127.0.0.1",
                NotBefore = DateTime.UtcNow.AddDays(-1), NotAfter = DateTime.UtcNow.AddYears(10), SubjectPublicKey = key
            };
            var pkcs12 = new PKCS12 { Password = "sink" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)));
            pkcs12.AddPkcs8ShroudedKeyBag(key);
            return new X509Certificate2(pkcs12.GetBytes(), "sink", X509KeyStorageFlags.Exportable);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => { using (client) { try { Serve(client.GetStream()); } catch (Exception e) { Console.Error.WriteLine(e); } } });
            }
        }

        private void Serve(Stream stream)
        {
            var reader = new StreamReader(stream, Latin1);
            var writer = new StreamWriter(stream, Latin1) { AutoFlush = true, NewLine = "\r\n" };
            bool secure = false;
            writer.WriteLine("220 127.0.0.1 SMTP sink");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var verb = line.Split(' ')[0].ToUpperInvariant();
                switch (verb)
                {
                    case "EHLO":
                        writer.WriteLine("250-127.0.0.1" + (secure ? "" : "\r\n250-STARTTLS") + "\r\n250-AUTH LOGIN PLAIN\r\n250 8BITMIME");
                        break;
                    case "STARTTLS":
                        writer.WriteLine("220 Ready to start TLS");
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(Certificate);
                        stream = ssl;
                        reader = new StreamReader(stream, Latin1);
                        writer = new StreamWriter(stream, Latin1) { AutoFlush = true, NewLine = "\r\n" };
                        secure = true;
                        break;
                    case "AUTH":
                        // LOGIN asks for the user name and password in turn; PLAIN takes them at once; all are accepted.
                        var parts = line.Split(' ');
                        bool login = parts.Length > 1 && parts[1].ToUpperInvariant() == "LOGIN";
                        if (login && parts.Length < 3)
                        {
                            writer.WriteLine("334 VXNlcm5hbWU6");
                            reader.ReadLine();
                        }
                        if (login || parts.Length < 3)
                        {
                            writer.WriteLine(login ? "334 UGFzc3dvcmQ6" : "334 ");
                            reader.ReadLine();
                        }
                        writer.WriteLine("235 Authentication successful");
                        break;
                    case "DATA":
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        var name = Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N"));
                        File.WriteAllText(name + ".tmp", message.ToString(), Latin1);
                        File.Move(name + ".tmp", name + ".eml");
                        writer.WriteLine("250 OK: stored");
                        break;
                    case "QUIT":
                        writer.WriteLine("221 Bye");
                        return;
                    case "HELO": case "MAIL": case "RCPT": case "RSET": case "NOOP":
                        writer.WriteLine("250 OK");
                        break;
                    default:
                        writer.WriteLine("502 Command not implemented");
                        break;
                }
            }
        }

        public static void Main(string[] args)
        {
            using (var sink = new SmtpSink(args.Length > 0 ? args[0] : "mail", args.Length > 1 ? int.Parse(args[1]) : 2525))
            {
                var stopped = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
                Console.WriteLine("SMTP sink on 127.0.0.1:" + sink.Port + ", storing mails in " + sink.folder);
                stopped.Wait();
            }
        }
    }
}
