/*
 * Exports the mail of the PST file named in global_var.pst_file into EML files under
 * global_var.output, with one directory per folder path. Eml_format loads the licence and hands
 * on to Eml_export, which makes two passes: first it
 * walks the root's subfolders, collects backslash-joined folder paths for the chosen del_emails
 * mode and sums their ContentCount; then it revisits each path, recreates it as a directory and
 * converts every message through a temporary MSG file into an EML file. Progress counters, the
 * mode and the stp and pause flags are static fields of global_var shared with the rest of the
 * program. IsInsideOutput and CheckFileName are guards run before each folder and each message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Aspose.Email.Outlook.Pst;
using Aspose.Email.Mail;
using Aspose.Email.Outlook;
using Mbox_Converter;

namespace OutlookExport_new
{
    /// <summary>
    /// Holds only static members, so no instance is ever needed; the one field, tmp, is the staging
    /// folder shared by every conversion.
    /// </summary>
    public class Convertion
    {

        /// <summary>
        /// Intermediate .msg files are written here and deleted right after their EML copy is
        /// saved, so each temp file lives only while one message is being converted.
        /// </summary>
        public static string tmp = Path.GetTempPath() + "\\";

        /* 
         * Function: Eml_format
         * Purpose: Converting PST file into EML format
         * Parameters: Static
         * Return: Nil
         */

        public static void Eml_format()
        {
            // A failed licence load ends the method with no message, before anything is read or
            // written, and the counters keep their values.
            try
            {
                Aspose.Email.License lic = new Aspose.Email.License();
                // The licence file name is relative, so it is resolved against the process working
                // directory.
                lic.SetLicense("Aspose.Email.lic");
            }
            catch (System.Exception ex)
            {
                return;
            }
            Eml_export();
        }

        /* 
         * Function: Eml_export
         * Purpose: Writing the mail of the PST file into EML files, once the licence is loaded
         * Parameters: Static
         * Return: Nil
         */

        internal static void Eml_export()
        {
            // Relative folder paths such as "Inbox\Work\Old", built in the first pass. Each one
            // serves as a directory name under the output folder and as the key for finding the
            // folder again in the second pass.
            List<string> lst = new List<string>();

            // Any exception that escapes the inner handlers, including a failed PST open, ends
            // the method in the catch below, which closes the PST and shows the error.
            PersonalStorage pst = null;
            try
            {
                pst = PersonalStorage.FromFile(global_var.pst_file);
                // The first pass starts from the top-level folders only; deeper levels are reached
                // through the explicit nested loops below.
                FolderInfoCollection fc = pst.RootFolder.GetSubFolders();
                int total_emails = 0;
                // done stays false while counting and only turns true after a non-zero total has
                // been stored in the shared counters.
                global_var.done = false;
                string operation_folder;

                foreach (FolderInfo fi in fc)
                {
                    // "All" mode descends five levels, from fi down to fi4; folders below fi4 are
                    // neither listed nor counted. Each level's ContentCount is added, so a parent
                    // and each of its children add their own items.
                    if (global_var.del_emails == "All")
                    {
                        lst.Add(fi.DisplayName);
                        total_emails = total_emails + fi.ContentCount;
                        if (fi.HasSubFolders == true)
                        {
                            // The Normal and Search flags are combined so that subfolders of both
                            // kinds are listed.
                            FolderInfoCollection fic = fi.GetSubFolders(FolderKind.Normal | FolderKind.Search);
                            foreach (FolderInfo fi1 in fic)
                            {
                                lst.Add(fi.DisplayName + "\\" + fi1.DisplayName);
                                total_emails = total_emails + fi1.ContentCount;

                                if (fi1.HasSubFolders == true)
                                {
                                    FolderInfoCollection fic1 = fi1.GetSubFolders(FolderKind.Normal | FolderKind.Search);
                                    foreach (FolderInfo fi2 in fic1)
                                    {
                                        lst.Add(fi.DisplayName + "\\" + fi1.DisplayName + "\\" + fi2.DisplayName);
                                        total_emails = total_emails + fi2.ContentCount;

                                        if (fi2.HasSubFolders == true)
                                        {
                                            FolderInfoCollection fic2 = fi2.GetSubFolders(FolderKind.Normal | FolderKind.Search);
                                            foreach (FolderInfo fi3 in fic2)
                                            {
                                                lst.Add(fi.DisplayName + "\\" + fi1.DisplayName + "\\" + fi2.DisplayName + "\\" + fi3.DisplayName);
                                                total_emails = total_emails + fi3.ContentCount;

                                                if (fi3.HasSubFolders == true)
                                                {
                                                    FolderInfoCollection fic3 = fi3.GetSubFolders(FolderKind.Normal | FolderKind.Search);
                                                    foreach (FolderInfo fi4 in fic3)
                                                    {
                                                        lst.Add(fi.DisplayName + "\\" + fi1.DisplayName + "\\" + fi2.DisplayName + "\\" + fi3.DisplayName + "\\" + fi4.DisplayName);
                                                        total_emails = total_emails + fi4.ContentCount;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (global_var.del_emails == "Except")
                    {
                        // ToUpper makes the match case-insensitive, so "Deleted Items" and
                        // "DELETED ITEMS" are both skipped along with their subfolders. Other top
                        // folders are listed together with their direct subfolders only, two
                        // levels in all.
                        if (fi.DisplayName.ToUpper() != "DELETED ITEMS")
                        {
                            lst.Add(fi.DisplayName);
                            total_emails = total_emails + fi.ContentCount;
                            if (fi.HasSubFolders == true)
                            {
                                FolderInfoCollection fic = fi.GetSubFolders(FolderKind.Normal | FolderKind.Search);
                                foreach (FolderInfo fi1 in fic)
                                {
                                    lst.Add(fi.DisplayName + "\\" + fi1.DisplayName);
                                    total_emails = total_emails + fi1.ContentCount;
                                }
                            }
                        }
                    }
                    else if (global_var.del_emails == "Only")
                    {
                        // "Only" mode lists just the top-level Deleted Items folder itself; its
                        // subfolders are not listed or counted.
                        if (fi.DisplayName.ToUpper() == "DELETED ITEMS")
                        {
                            lst.Add(fi.DisplayName);
                            total_emails = total_emails + fi.ContentCount;
                        }
                    }
                }

                // Zero happens when every listed folder is empty or, in "Only" mode, when no
                // top-level folder is named Deleted Items. The user is told, the PST is closed and
                // the method returns with done still false.
                if (total_emails == 0)
                {
                    System.Windows.Forms.MessageBox.Show("The PST file(s) you have selected has no emails" + Environment.NewLine + "Please select any other PST file(s)!", "PST to EML", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    pst.Dispose();
                    return;
                }

                // Set before any conversion. Each message saved moves one unit from total_left
                // to total_done: with a total of 10, after three messages done is 3 and left is 7.
                global_var.total_emails = total_emails;
                global_var.total_left = total_emails;
                global_var.done = true;
                global_var.total_done = 0;


                foreach (string folder_path in lst)
                {
                    // t is the numeric suffix used for duplicate subjects inside this folder; it
                    // is set to 1 again before each search for a free name.
                    int t = 0;
                    // A display name containing ".." could point outside the output folder once
                    // joined, so such paths are skipped entirely.
                    if (!IsInsideOutput(folder_path))
                        continue;
                    if (global_var.del_emails == "All")
                    {
                        // CreateDirectory also creates any missing parents and does nothing if the
                        // directory already exists, so the order of paths in lst does not matter.
                        Directory.CreateDirectory(global_var.output + "\\" + folder_path);
                        operation_folder = global_var.output + "\\" + folder_path + "\\";

                        FolderInfo fi;

                        // Nested paths are resolved one segment at a time: "Inbox\Work\Old"
                        // becomes root.GetSubFolder("Inbox"), then .GetSubFolder("Work"), then
                        // .GetSubFolder("Old").
                        if (folder_path.Contains("\\"))
                        {
                            string[] list = folder_path.Split('\\');

                            fi = pst.RootFolder.GetSubFolder(list[0]);

                            for (int i = 0, n = list.Length; i < (n - 1); i++)
                            {
                                fi = fi.GetSubFolder(list[i + 1]);
                            }
                        }
                        else
                        {
                            fi = pst.RootFolder.GetSubFolder(folder_path);

                        }
                        // A failure while reading this folder's contents ends only this folder;
                        // the outer loop moves on to the next path.
                        try
                        {
                            MessageInfoCollection mic = fi.GetContents();
                            foreach (MessageInfo x in mic)
                            {
                                // Once stp is set, the remaining messages are passed over without
                                // extraction, yet later folders are still visited and their
                                // directories still created.
                                if (!global_var.stp)
                                {
                                    // Busy-waits while pause is set. Application.DoEvents handles
                                    // pending window messages, so a resume action can clear the
                                    // flag when this runs on the UI thread.
                                    while (global_var.pause)
                                        Application.DoEvents();
                                    MapiMessage l_message = pst.ExtractMessage(x);
                                    try
                                    {
                                        // A subject with characters not allowed in file names
                                        // throws here, sending the message to the catch block that
                                        // builds a cleaned name. A null subject passes this check.
                                        CheckFileName(l_message.Subject);

                                        // Duplicate subjects get a numbered name: if "Hello.eml"
                                        // and "Hello(1).eml" both exist, t climbs to 2 and the
                                        // file is saved as "Hello(2).eml".
                                        if (File.Exists((operation_folder + l_message.Subject + ".eml")))
                                        {
                                            t = 1;

                                            while (File.Exists((operation_folder + l_message.Subject + "(" + t.ToString() + ").eml")))
                                            {
                                                t += 1;
                                            }

                                            // The MapiMessage is saved as MSG in the temp folder,
                                            // reloaded as a MailMessage and written with EML save
                                            // options, and then the temp file is removed.
                                            l_message.Save(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                            MailMessage eml_content = MailMessage.Load(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                            EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                            eml_content.Save(operation_folder + l_message.Subject + "(" + t.ToString() + ").eml", options);
                                            File.Delete(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                            // The counters move only after the EML file has been
                                            // saved on this path.
                                            global_var.total_done += 1;
                                            global_var.total_left -= 1;
                                        }
                                        else
                                        {
                                            l_message.Save(tmp + l_message.Subject + ".msg");
                                            MailMessage eml_content = MailMessage.Load(tmp + l_message.Subject + ".msg");
                                            EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                            eml_content.Save(operation_folder + l_message.Subject + ".eml", options);
                                            File.Delete(tmp + l_message.Subject + ".msg");
                                            global_var.total_done += 1;
                                            global_var.total_left -= 1;
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        // The fallback name keeps only ASCII letters, digits, '.',
                                        // '_', ' ' and '-'. For example "Re: Q&A / plan" becomes
                                        // "Re QA  plan" because ':', '&' and '/' are dropped. A
                                        // name already taken gets a numeric suffix, as above.
                                        StringBuilder createdFileName = new StringBuilder();
                                        string subj = l_message.Subject ?? "";

                                        for (int i = 0; i < subj.Length; i++)
                                        {
                                            char temp_char = subj[i];
                                            if ((temp_char >= '0' && temp_char <= '9') || (temp_char >= 'A' && temp_char <= 'Z') || (temp_char >= 'a' && temp_char <= 'z') || (temp_char == '.' || temp_char == '_' || temp_char == ' ' || temp_char == '-'))
                                                createdFileName.Append(temp_char);
                                        }
                                        if (File.Exists(operation_folder + createdFileName.ToString() + ".eml"))
                                        {
                                            t = 1;
                                            while (File.Exists(operation_folder + createdFileName.ToString() + "(" + t.ToString() + ").eml"))
                                            {
                                                t += 1;
                                            }
                                            createdFileName.Append("(" + t.ToString() + ")");
                                        }
                                        // If the cleaned name also fails to save, the message is
                                        // left out and not counted as done.
                                        try
                                        {
                                            l_message.Save(tmp + createdFileName.ToString() + ".msg");
                                            MailMessage eml_content = MailMessage.Load(tmp + createdFileName.ToString() + ".msg");
                                            EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                            eml_content.Save(operation_folder + createdFileName.ToString() + ".eml", options);
                                            File.Delete(tmp + createdFileName.ToString() + ".msg");
                                            global_var.total_done += 1;
                                            global_var.total_left -= 1;
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {

                        }
                    }
                    else if (global_var.del_emails == "Except")
                    {
                        // Repeats the first pass's filter on the stored path, so only paths other
                        // than the top-level Deleted Items are exported.
                        if (folder_path.ToUpper() != "DELETED ITEMS")
                        {
                            Directory.CreateDirectory(global_var.output + "\\" + folder_path);
                            operation_folder = global_var.output + "\\" + folder_path + "\\";
                            // The stored path is resolved one segment at a time from the root,
                            // as in the "All" branch.
                            FolderInfo fi = pst.RootFolder;
                            foreach (string name in folder_path.Split('\\'))
                                fi = fi.GetSubFolder(name);
                            try
                            {
                                // Each message goes through the same steps as in the "All" branch:
                                // a stp check, the pause wait, extraction, a numbered name for
                                // duplicates and the MSG-to-EML round trip.
                                MessageInfoCollection mic = fi.GetContents();
                                foreach (MessageInfo x in mic)
                                {
                                    if (!global_var.stp)
                                    {
                                        while (global_var.pause)
                                            Application.DoEvents();
                                        MapiMessage l_message = pst.ExtractMessage(x);
                                        try
                                        {
                                            // An invalid subject throws here and is handled by the
                                            // cleaned-name fallback below.
                                            CheckFileName(l_message.Subject);

                                            if (File.Exists((operation_folder + l_message.Subject + ".eml")))
                                            {
                                                t = 1;

                                                while (File.Exists((operation_folder + l_message.Subject + "(" + t.ToString() + ").eml")))
                                                {
                                                    t += 1;
                                                }

                                                l_message.Save(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                                MailMessage eml_content = MailMessage.Load(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                                EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                                eml_content.Save(operation_folder + l_message.Subject + "(" + t.ToString() + ").eml", options);
                                                File.Delete(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                                global_var.total_done += 1;
                                                global_var.total_left -= 1;
                                            }
                                            else
                                            {
                                                l_message.Save(tmp + l_message.Subject + ".msg");
                                                MailMessage eml_content = MailMessage.Load(tmp + l_message.Subject + ".msg");
                                                EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                                eml_content.Save(operation_folder + l_message.Subject + ".eml", options);
                                                File.Delete(tmp + l_message.Subject + ".msg");
                                                global_var.total_done += 1;
                                                global_var.total_left -= 1;
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            // Same character filter as the "All" branch: only
                                            // ASCII letters, digits, '.', '_', ' ' and '-' are
                                            // kept.
                                            StringBuilder createdFileName = new StringBuilder();
                                            string subj = l_message.Subject ?? "";

                                            for (int i = 0; i < subj.Length; i++)
                                            {
                                                char temp_char = subj[i];
                                                if ((temp_char >= '0' && temp_char <= '9') || (temp_char >= 'A' && temp_char <= 'Z') || (temp_char >= 'a' && temp_char <= 'z') || (temp_char == '.' || temp_char == '_' || temp_char == ' ' || temp_char == '-'))
                                                    createdFileName.Append(temp_char);
                                            }
                                            if (File.Exists(operation_folder + createdFileName.ToString() + ".eml"))
                                            {
                                                t = 1;
                                                while (File.Exists(operation_folder + createdFileName.ToString() + "(" + t.ToString() + ").eml"))
                                                {
                                                    t += 1;
                                                }
                                                createdFileName.Append("(" + t.ToString() + ")");
                                            }
                                            try
                                            {
                                                l_message.Save(tmp + createdFileName.ToString() + ".msg");
                                                MailMessage eml_content = MailMessage.Load(tmp + createdFileName.ToString() + ".msg");
                                                EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                                eml_content.Save(operation_folder + createdFileName.ToString() + ".eml", options);
                                                File.Delete(tmp + createdFileName.ToString() + ".msg");
                                                global_var.total_done += 1;
                                                global_var.total_left -= 1;
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {

                            }
                        }
                    }
                    else if (global_var.del_emails == "Only")
                    {
                        // Only a path equal to "Deleted Items", ignoring case, is exported, which
                        // matches the single kind of entry the first pass adds in this mode.
                        if (folder_path.ToUpper() == "DELETED ITEMS")
                        {
                            Directory.CreateDirectory(global_var.output + "\\" + folder_path);
                            operation_folder = global_var.output + "\\" + folder_path + "\\";
                            // The folder is looked up directly under the root, since this mode
                            // only lists that top-level folder.
                            FolderInfo fi = pst.RootFolder.GetSubFolder(folder_path);
                            try
                            {
                                MessageInfoCollection mic = fi.GetContents();
                                foreach (MessageInfo x in mic)
                                {
                                    if (!global_var.stp)
                                    {
                                        while (global_var.pause)
                                            Application.DoEvents();
                                        MapiMessage l_message = pst.ExtractMessage(x);
                                        try
                                        {
                                            // An invalid subject switches to the cleaned-name
                                            // fallback, the same as in the other branches.
                                            CheckFileName(l_message.Subject);

                                            if (File.Exists((operation_folder + l_message.Subject + ".eml")))
                                            {
                                                t = 1;

                                                while (File.Exists((operation_folder + l_message.Subject + "(" + t.ToString() + ").eml")))
                                                {
                                                    t += 1;
                                                }

                                                l_message.Save(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                                MailMessage eml_content = MailMessage.Load(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                                EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                                eml_content.Save(operation_folder + l_message.Subject + "(" + t.ToString() + ").eml", options);
                                                File.Delete(tmp + l_message.Subject + "(" + t.ToString() + ").msg");
                                                global_var.total_done += 1;
                                                global_var.total_left -= 1;
                                            }
                                            else
                                            {
                                                l_message.Save(tmp + l_message.Subject + ".msg");
                                                MailMessage eml_content = MailMessage.Load(tmp + l_message.Subject + ".msg");
                                                EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                                eml_content.Save(operation_folder + l_message.Subject + ".eml", options);
                                                File.Delete(tmp + l_message.Subject + ".msg");
                                                global_var.total_done += 1;
                                                global_var.total_left -= 1;
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            // Same cleaned-name rule as the other branches, so the
                                            // three modes name fallback files the same way.
                                            StringBuilder createdFileName = new StringBuilder();
                                            string subj = l_message.Subject ?? "";

                                            for (int i = 0; i < subj.Length; i++)
                                            {
                                                char temp_char = subj[i];
                                                if ((temp_char >= '0' && temp_char <= '9') || (temp_char >= 'A' && temp_char <= 'Z') || (temp_char >= 'a' && temp_char <= 'z') || (temp_char == '.' || temp_char == '_' || temp_char == ' ' || temp_char == '-'))
                                                    createdFileName.Append(temp_char);
                                            }
                                            if (File.Exists(operation_folder + createdFileName.ToString() + ".eml"))
                                            {
                                                t = 1;
                                                while (File.Exists(operation_folder + createdFileName.ToString() + "(" + t.ToString() + ").eml"))
                                                {
                                                    t += 1;
                                                }
                                                createdFileName.Append("(" + t.ToString() + ")");
                                            }
                                            try
                                            {
                                                l_message.Save(tmp + createdFileName.ToString() + ".msg");
                                                MailMessage eml_content = MailMessage.Load(tmp + createdFileName.ToString() + ".msg");
                                                EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                                eml_content.Save(operation_folder + createdFileName.ToString() + ".eml", options);
                                                File.Delete(tmp + createdFileName.ToString() + ".msg");
                                                global_var.total_done += 1;
                                                global_var.total_left -= 1;
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {

                            }
                        }
                    }

                }

                // Reached when the second pass finishes, including after stp was set. Resetting
                // total_emails to 0 marks the end of the run, while total_done keeps its final
                // count.
                pst.Dispose();
                global_var.total_emails = 0;
            }
            catch (System.Exception ex)
            {
                if (pst != null)
                    pst.Dispose();
                System.Windows.Forms.MessageBox.Show(ex.Message, "PST to EML", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Path.GetFullPath resolves "." and ".." segments. With output "C:\Out" and folder "..\x",
        /// full is "C:\x\", which does not start with "C:\Out\", so the folder is rejected. The
        /// trailing backslash on root stops a sibling such as "C:\Out2" from matching, and
        /// OrdinalIgnoreCase follows Windows' case-insensitive paths.
        /// </summary>
        private static bool IsInsideOutput(string folder)
        {
            string root = Path.GetFullPath(global_var.output + "\\");
            string full = Path.GetFullPath(global_var.output + "\\" + folder + "\\");
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Throws ArgumentException when the name contains any character from
        /// Path.GetInvalidFileNameChars, for example the ':' in "Re: hi". Callers use this throw as
        /// their signal to switch to a cleaned file name. A null name returns without throwing.
        /// </summary>
        private static void CheckFileName(string name)
        {
            if (name != null && name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Invalid file name: " + name);
        }
    }
}
