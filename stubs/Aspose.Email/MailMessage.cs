/*
 * Stand-in for Aspose.Email's MailMessage: an Outlook .msg file read back by MsgKit into a
 * MimeKit message and written as an .eml file.
 */
using System.IO;
using MimeKit;
using MsgKit;

namespace Aspose.Email.Mail
{
    public enum MailMessageSaveType
    {
        EmlFormat
    }

    /// <summary>
    /// EML is the one format this stand-in writes, so the options hold nothing.
    /// </summary>
    public class EmlSaveOptions
    {
        public EmlSaveOptions(MailMessageSaveType saveType)
        {
        }
    }

    public class MailMessage
    {
        private MimeMessage message;

        /// <summary>
        /// Reads an Outlook .msg file.
        /// </summary>
        public static MailMessage Load(string fileName)
        {
            using (FileStream msg = File.OpenRead(fileName))
            using (MemoryStream eml = new MemoryStream())
            {
                Converter.ConvertMsgToEml(msg, eml);
                eml.Position = 0;
                return new MailMessage { message = MimeMessage.Load(eml) };
            }
        }

        public void Save(string fileName, EmlSaveOptions options)
        {
            message.WriteTo(fileName);
        }
    }
}
