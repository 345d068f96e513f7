/*
 * Stand-in for Aspose.Email's MapiMessage: a message read by MimeKit and written as an Outlook
 * .msg file by MsgKit.
 */
using System.IO;
using MimeKit;
using MsgKit;

namespace Aspose.Email.Outlook
{
    public class MapiMessage
    {
        private MimeMessage message;

        internal MapiMessage(MimeMessage message)
        {
            this.message = message;
        }

        public string Subject
        {
            get { return message.Subject; }
        }

        /// <summary>
        /// Writes the message as an Outlook .msg file, creating or replacing it.
        /// </summary>
        public void Save(string fileName)
        {
            using (MemoryStream eml = new MemoryStream())
            using (FileStream msg = File.Create(fileName))
            {
                message.WriteTo(eml);
                eml.Position = 0;
                Converter.ConvertEmlToMsg(eml, msg);
            }
        }
    }
}
