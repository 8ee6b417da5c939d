using System;
using System.Net.Mail;
using System.Web;

namespace WirelessWizard
{
    /// <summary>
    /// Derives from MarshalByRefObject, so callers in another application domain reach this
    /// instance through a proxy instead of a copy.
    /// </summary>
    public class Email : MarshalByRefObject
    {
        // Class variables
        private string m_messageBody;
        private string m_sendTo;
        private string m_sendFrom;
        private string m_subject;
        private string m_smtpServerName;
        private string m_attachment;

        // global email variable
        private System.Net.Mail.MailMessage mail;

        /// <summary> Default constructor </summary>
        public Email()
        {
        }

        /// <summary> The body of the text in the email message </summary>
        public string MessageBody
        {
            get { return m_messageBody; }
            set { m_messageBody = value; }
        }

        /// <summary> Email To </summary>
        public string SendTo
        {
            get { return m_sendTo; }
            set { m_sendTo = value; }
        }

        /// <summary> Email From </summary>
        public string SendFrom
        {
            get { return m_sendFrom; }
            set { m_sendFrom = value; }
        }

        /// <summary>  Email Subject</summary>
        public string Subject
        {
            get { return m_subject; }
            set { m_subject = value; }
        }

        /// <summary>  SMTP server name</summary>
        public string SmtpServer
        {
            get { return m_smtpServerName; }
            set { m_smtpServerName = value; }
        }

        /// <summary>  Path of the file to attach</summary>
        public string Attachment
        {
            // Write-only; there is no getter for the path.
            set { m_attachment = value; }
        }

        /// <summary> Send the built email
        /// ::Call SendEmail::</summary>
        public void SendEmail()
        {
            //create an email message

            mail = new System.Net.Mail.MailMessage(m_sendFrom, m_sendTo, m_subject, m_messageBody);

            try
            {
                // A message without an attachment is sent as it is. Runs inside the outer try, so a
                // missing or unreadable attachment path lands in the general handler below, which
                // passes it on; the mail is not sent.
                if (m_attachment != null)
                    mail.Attachments.Add(new Attachment(m_attachment));

                // Only HttpException is caught here; SmtpException and every other send failure
                // falls through to the outer handler instead.
                try
                {
                    // send the email message
                    System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(m_smtpServerName);
                    // Blocks until the server accepts or rejects the message; a null or empty
                    // server name fails here or at construction.
                    client.Send(mail);
                }
                catch (HttpException ex)
                {
                    Console.WriteLine("{0}", ex.Message);
                    Console.WriteLine("Here is the full error message output");
                    Console.Write("{0}", ex.ToString());
                }
            }
            catch (Exception ex)
            {
                // Catch-all: every failure is written to the console and passed on, so the caller
                // knows that sending failed.
                Console.WriteLine("Unknown Exception occurred {0}", ex.Message);
                Console.WriteLine("Here is the Full Message output");
                Console.WriteLine("{0}", ex.ToString());
                throw;
            }
        }
    }
}
