using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WirelessWizard;
using Xunit;

namespace Tests
{
    // Email (003) against the SMTP stand-in; SmtpClient's port comes from tests/App.config as in the console's.
    public class EmailTests : IDisposable
    {
        readonly string mailDir = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
        readonly Process smtp;

        public EmailTests()
        {
            string exe = Path.Combine(Run.Root, "stubs/smtp/bin/Debug/net48/SmtpStandIn.exe");
            smtp = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 2525 \"" + mailDir + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            smtp.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            smtp.Kill();
            smtp.WaitForExit();
        }

        Email Message(string attachment)
        {
            return new Email
            {
                SendFrom = "console@example.org", SendTo = "admin@example.org", Subject = "Weekly report",
                MessageBody = "Settings attached.", SmtpServer = "127.0.0.1", Attachment = attachment
            };
        }

        [Fact]
        public void MessageWithAttachmentArrives()
        {
            string file = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "SSID=Temporary1234");
            Message(file).SendEmail();
            string mail = File.ReadAllText(Directory.GetFiles(mailDir, "*.eml")[0]);
            Assert.Contains("Subject: Weekly report", mail);
            Assert.Contains("Settings attached.", mail);
            Assert.Contains(Path.GetFileName(file), mail);
            Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(file)), mail);
            File.Delete(file);
        }

        [Fact]
        public void MissingAttachmentSendsNothing()
        {
            Message(Path.Combine(mailDir, "missing.txt")).SendEmail();
            Thread.Sleep(500);
            Assert.Empty(Directory.GetFiles(mailDir, "*.eml"));
        }
    }
}
