// Stands in for the outside library `Common`: its mail sender (Common.Mailer), which writes the mail into an outbox folder instead of the system mail client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Common.Mailer
{
    /// <summary>Simple MAPI result codes.</summary>
    public static class MapiError
    {
        public const int MAPI_E_SUCCESS = 0;
        public const int MAPI_E_USER_ABORT = 1;
        public const int MAPI_E_FAILURE = 2;
        public const int MAPI_E_LOGIN_FAILURE = 3;
        public const int MAPI_E_INSUFFICIENT_MEMORY = 5;
        public const int MAPI_E_TOO_MANY_FILES = 9;
        public const int MAPI_E_TOO_MANY_RECIPIENTS = 10;
        public const int MAPI_E_ATTACHMENT_NOT_FOUND = 11;
        public const int MAPI_E_ATTACHMENT_OPEN_FAILURE = 12;
        public const int MAPI_E_UNKNOWN_RECIPIENT = 14;
        public const int MAPI_E_BAD_RECIPTYPE = 15;
        public const int MAPI_E_TEXT_TOO_LARGE = 18;
        public const int MAPI_E_AMBIGUOUS_RECIPIENT = 21;
        public const int MAPI_E_INVALID_RECIPS = 25;
        public const int E_FAIL = unchecked((int)0x80004005);
    }

    /// <summary>
    /// Builds one mail. Send writes it as a MIME .eml file that holds its attachments into the folder that the
    /// environment variable MAILER_OUTBOX_FOLDER names (default: the program's "Outbox" folder in the
    /// local application data).
    /// </summary>
    public class Mailer
    {
        private const string OutboxFolderVariable = "MAILER_OUTBOX_FOLDER";

        private readonly List<string> m_Recipients = new List<string>();
        private readonly List<string> m_Attachments = new List<string>();
        private string m_Subject = "";
        private string m_Note = "";

        public void AddTORecipient(string address)
        {
            m_Recipients.Add(address);
        }

        public void SetSubject(string subject)
        {
            m_Subject = subject;
        }

        public void SetNote(string text)
        {
            m_Note = text;
        }

        public void AddAttachmentFile(Uri file)
        {
            m_Attachments.Add(file.IsFile ? file.LocalPath : file.OriginalString);
        }

        /// <summary>Writes the mail file; returns a MapiError code.</summary>
        public int Send()
        {
            foreach (string attachment in m_Attachments)
            {
                if (!File.Exists(attachment))
                    return MapiError.MAPI_E_ATTACHMENT_NOT_FOUND;
            }

            string boundary = "=_" + Guid.NewGuid().ToString("N");
            StringBuilder mail = new StringBuilder();
            mail.Append("To: ").Append(string.Join(", ", m_Recipients)).Append("\r\n");
            mail.Append("Subject: ").Append(m_Subject).Append("\r\n");
            mail.Append("Date: ").Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
            mail.Append("MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            mail.Append("--").Append(boundary).Append("\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n");
            mail.Append((m_Note ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n")).Append("\r\n");

            try
            {
                foreach (string attachment in m_Attachments)
                {
                    string name = Path.GetFileName(attachment);
                    mail.Append("--").Append(boundary).Append("\r\nContent-Type: application/octet-stream; name=\"").Append(name);
                    mail.Append("\"\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=\"").Append(name).Append("\"\r\n\r\n");
                    mail.Append(Convert.ToBase64String(File.ReadAllBytes(attachment), Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
                }
                mail.Append("--").Append(boundary).Append("--\r\n");
                string folder = Environment.GetEnvironmentVariable(OutboxFolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), entry != null ? entry.GetName().Name : "Common", "Outbox");
                }
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, "mail_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".eml");
                File.WriteAllText(file, mail.ToString(), new UTF8Encoding(false));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return MapiError.MAPI_E_FAILURE;
            }
            return MapiError.MAPI_E_SUCCESS;
        }
    }
}
