using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WirelessWizard;
using Xunit;

namespace Tests
{
    // Email (003) against the SMTP stand-in. Email is a MarshalByRefObject: it is made in an application domain with
    // the console's own configuration (WiFiAccessManager.exe.config), whose mail settings give SmtpClient its port.
    public class EmailTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty mail folder
        /// and the file counts below see only that test's messages.
        /// </summary>
        readonly string mailDir = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
        readonly Process smtp;

        public EmailTests()
        {
            string exe = Path.Combine(Run.Root, "stubs/smtp/bin/Debug/net48/SmtpStandIn.exe");
            // The port given here has to match the one in the console's mail settings, since
            // SmtpClient takes its port from that configuration.
            smtp = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 2525 \"" + mailDir + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the first line waits for the process to print its banner before any test
            // sends.
            Assert.StartsWith("SMTP stand-in on", smtp.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            smtp.Kill();
            // Waiting for exit lets the next test start another process on the same port.
            smtp.WaitForExit();
        }

        Email Message(string attachment)
        {
            string bin = Path.Combine(Run.Root, "005_WirelessWizard/bin/Debug/net48/");
            // A separate domain makes Email read WiFiAccessManager.exe.config rather than the test
            // host's configuration.
            AppDomain console = AppDomain.CreateDomain("console", null, new AppDomainSetup
            { ApplicationBase = bin, ConfigurationFile = bin + "WiFiAccessManager.exe.config" });
            var mail = (Email)console.CreateInstanceFromAndUnwrap(bin + "WiFiAccessManager.exe", typeof(Email).FullName);
            mail.SendFrom = "console@example.org";
            mail.SendTo = "admin@example.org";
            mail.Subject = "Weekly report";
            mail.MessageBody = "Settings attached.";
            mail.SmtpServer = "127.0.0.1";
            mail.Attachment = attachment;
            return mail;
        }

        [Fact]
        public void MessageWithAttachmentArrives()
        {
            string file = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "SSID=Temporary1234");
            Message(file).SendEmail();
            // Only one .eml exists at this point, so index 0 is the message just sent.
            string mail = File.ReadAllText(Directory.GetFiles(mailDir, "*.eml")[0]);
            Assert.Contains("Subject: Weekly report", mail);
            Assert.Contains("Settings attached.", mail);
            Assert.Contains(Path.GetFileName(file), mail);
            Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(file)), mail);
            File.Delete(file);

            // a message with no attachment set goes as it is
            Message(null).SendEmail();
            // One message with the attachment and one without.
            Assert.Equal(2, Directory.GetFiles(mailDir, "*.eml").Length);
        }

        [Fact]
        public void MissingAttachmentSendsNothingAndTellsTheCaller()
        {
            // The exception raised inside the console's domain reaches the caller as
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Message(Path.Combine(mailDir, "missing.txt")).SendEmail());
            // Gives a message that did go out time to be written before checking that none
            // arrived.
            Thread.Sleep(500);
            Assert.Empty(Directory.GetFiles(mailDir, "*.eml"));
        }
    }
}
