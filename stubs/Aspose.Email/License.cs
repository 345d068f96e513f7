/*
 * Stand-in for Aspose.Email, which no registry serves here: it needs a paid licence key. This
 * library holds only the members that Convertion.cs calls. PST files are read by Debian's
 * pst-utils (readpst), messages by MimeKit and Outlook .msg files written and read by MsgKit.
 */
using System;

namespace Aspose.Email
{
    /// <summary>
    /// The licence check stays in force: this stand-in holds no key and accepts no licence.
    /// </summary>
    public class License
    {
        /// <summary>
        /// Always throws, whatever file is named.
        /// </summary>
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("The Aspose.Email stand-in accepts no licence: " + licenseName);
        }
    }
}
