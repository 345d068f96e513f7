/*
 * Stand-in for Aspose.Email's PST reading: the members that Convertion.cs calls, handed on to
 * Debian's pst-utils. readpst writes each PST folder as a directory and each email in it as a
 * numbered RFC 822 file (1.eml, 2.eml, ...); FolderInfo and MessageInfo stand for those.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Aspose.Email.Outlook;
using MimeKit;

namespace Aspose.Email.Outlook.Pst
{
    /// <summary>
    /// readpst writes no search folders, so each kind asked for lists the same folders.
    /// </summary>
    [Flags]
    public enum FolderKind
    {
        Normal = 1,
        Search = 2
    }

    public class FolderInfoCollection : List<FolderInfo>
    {
        internal FolderInfoCollection(IEnumerable<FolderInfo> folders) : base(folders)
        {
        }
    }

    public class MessageInfoCollection : List<MessageInfo>
    {
        internal MessageInfoCollection(IEnumerable<MessageInfo> messages) : base(messages)
        {
        }
    }

    /// <summary>
    /// One message file that readpst wrote.
    /// </summary>
    public class MessageInfo
    {
        internal string path;

        internal MessageInfo(string path)
        {
            this.path = path;
        }
    }

    /// <summary>
    /// One folder of the PST, read from the directory that readpst wrote for it.
    /// </summary>
    public class FolderInfo
    {
        private string path;

        internal FolderInfo(string path)
        {
            this.path = path;
        }

        public string DisplayName
        {
            get { return Path.GetFileName(path); }
        }

        public int ContentCount
        {
            get { return GetContents().Count; }
        }

        public bool HasSubFolders
        {
            get { return Directory.GetDirectories(path).Length > 0; }
        }

        public FolderInfoCollection GetSubFolders(FolderKind kind = FolderKind.Normal)
        {
            return new FolderInfoCollection(Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal).Select(d => new FolderInfo(d)));
        }

        /// <summary>
        /// The direct subfolder with this display name, or null when there is none.
        /// </summary>
        public FolderInfo GetSubFolder(string name)
        {
            return GetSubFolders().FirstOrDefault(f => f.DisplayName == name);
        }

        /// <summary>
        /// The folder's messages in the order readpst numbered them.
        /// </summary>
        public MessageInfoCollection GetContents()
        {
            return new MessageInfoCollection(Directory.GetFiles(path, "*.eml")
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(f => new MessageInfo(f)));
        }
    }

    /// <summary>
    /// A PST file unpacked by readpst into a temporary folder, which Dispose deletes.
    /// </summary>
    public class PersonalStorage : IDisposable
    {
        private string folder;

        public FolderInfo RootFolder { get; private set; }

        /// <summary>
        /// Throws when readpst cannot read the file. -D keeps the items of Deleted Items, and -j 0
        /// runs readpst as one process, since its parallel jobs sometimes lose messages.
        /// </summary>
        public static PersonalStorage FromFile(string fileName)
        {
            PersonalStorage pst = new PersonalStorage();
            pst.folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(pst.folder);
            ProcessStartInfo start = new ProcessStartInfo("readpst", "-q -j 0 -D -e -t e -o \"" + pst.folder + "\" \"" + fileName + "\"");
            start.UseShellExecute = false;
            using (Process readpst = Process.Start(start))
            {
                readpst.WaitForExit();
                if (readpst.ExitCode != 0)
                {
                    pst.Dispose();
                    throw new IOException("readpst could not read " + fileName + " (exit code " + readpst.ExitCode + ")");
                }
            }
            // readpst writes the store's root as the one top folder; a PST with no email gets none.
            pst.RootFolder = new FolderInfo(Directory.GetDirectories(pst.folder).FirstOrDefault() ?? pst.folder);
            return pst;
        }

        public MapiMessage ExtractMessage(MessageInfo message)
        {
            return new MapiMessage(MimeMessage.Load(message.path));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
