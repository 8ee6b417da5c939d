// Stand-in for an SMTP server (none can be had here): listens on loopback, holds the SMTP conversation that
// System.Net.Mail.SmtpClient holds, and writes each message it receives, as sent (headers, body and
// attachments), to a file <n>.eml in a folder.
// Usage: mono SmtpStandIn.exe <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpStandIn
{
    public static class SmtpServer
    {
        static int count;

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string folder = args[1];
            Directory.CreateDirectory(folder);
            count = Directory.GetFiles(folder, "*.eml").Length;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SMTP stand-in on 127.0.0.1:{0}, messages to {1}", port, folder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Converse(client, folder)) { IsBackground = true }.Start();
            }
        }

        static void Converse(TcpClient client, string folder)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost SMTP stand-in ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    // Every MAIL and RCPT gets 250 here, with no address or order checked; a real
                    // SMTP server answers DATA before any accepted recipient with 503.
                    if (verb == "EHLO" || verb == "HELO")
                        writer.WriteLine("250 localhost");
                    else if (verb == "MAIL" || verb == "RCPT")
                        writer.WriteLine("250 OK");
                    else if (verb == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        string file = Path.Combine(folder, Interlocked.Increment(ref count) + ".eml");
                        File.WriteAllText(file, message.ToString());
                        writer.WriteLine("250 OK queued as " + Path.GetFileName(file));
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    else
                        writer.WriteLine("502 Command not implemented");
                }
            }
        }
    }
}
