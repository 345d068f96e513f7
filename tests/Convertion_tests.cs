/*
 * xUnit tests that drive Convertion's exports directly through global_var, as the main window
 * would, against a PST and an OST sample in the testdata folder. Start gives each run its inputs
 * and a fresh temporary output folder. The assertions then count the .eml files written below it
 * and read the progress counters. xUnit runs the tests of one class one after another, and each
 * test relies on Start resetting the shared stp and pause flags first.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Mbox_Converter;
using Xunit;

namespace OutlookExport_new
{
    public class Convertion_tests
    {
        /// <summary>
        /// Found from the test assembly's folder, three levels up.
        /// </summary>
        private static string testdata = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "data", "package", "example", "testdata");
        private static string enron = Path.Combine(testdata, "enron.pst");
        private static string ost = Path.Combine(testdata, "pstextractortest@outlook.com.ost");
        /// <summary>
        /// Relative folder under the output where the PST sample's mail folders are written.
        /// </summary>
        private static string mlokay = Path.Combine("lokay-m", "MLOKAY (Non-Privileged)");

        // Sets global_var as the main window does, with a new output folder.
        private static string Start(string pst_file, string del_emails)
        {
            global_var.pst_file = pst_file;
            // A new random folder per run keeps one run from seeing another's files. The folders
            // are not deleted afterwards.
            global_var.output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(global_var.output);
            global_var.del_emails = del_emails;
            global_var.stp = false;
            global_var.pause = false;
            return global_var.output;
        }

        private static string[] Emls(string folder)
        {
            return Directory.GetFiles(folder, "*.eml", SearchOption.AllDirectories);
        }

        [Fact]
        public void Refused_licence_writes_nothing()
        {
            string output = Start(enron, "All");
            // Seeded with 5 so the test can show that the run leaves the counter untouched as well
            // as writing nothing.
            global_var.total_done = 5;
            Convertion.Eml_format();
            Assert.Empty(Directory.GetFileSystemEntries(output));
            Assert.Equal(5, global_var.total_done);
        }

        // A PST that cannot be opened is reported in a message box, which the test closes.
        [Fact]
        public void Failed_open_is_shown()
        {
            Start(Path.Combine(testdata, "missing.pst"), "All");
            Thread worker = new Thread(Convertion.Eml_export);
            worker.Start();
            Form box = null;
            // Polls for up to 500 × 10 ms, five seconds, for the first open form.
            for (int i = 0; i < 500 && box == null; i++)
            {
                Thread.Sleep(10);
                box = Application.OpenForms.Cast<Form>().FirstOrDefault();
            }
            Assert.NotNull(box);
            Assert.Equal("PST to EML", box.Text);
            // The box belongs to the worker thread, so it is closed through Invoke. Closing it
            // lets Eml_export return and the Join finish.
            box.Invoke((MethodInvoker)box.Close);
            worker.Join();
        }

        [Fact]
        public void All_saves_every_folder_and_message()
        {
            string output = Start(enron, "All");
            Convertion.Eml_export();
            foreach (string folder in new[] { "Personal", "Sent Items", "Systems", "TW-Commercial Group" })
                Assert.True(Directory.Exists(Path.Combine(output, mlokay, folder)), folder);
            // Every message is counted once the run ends: 71 files and 71 saved. The test also
            // expects the left and total counters at 0.
            Assert.Equal(71, Emls(output).Length);
            Assert.Equal(71, global_var.total_done);
            Assert.Equal(0, global_var.total_left);
            Assert.Equal(0, global_var.total_emails);
            // Messages are named after their subjects.
            string saved = File.ReadAllText(Path.Combine(output, mlokay, "Power Mart '01 - Register online for your FREE exhibition pass!.eml"));
            Assert.Contains("Subject: Power Mart '01 - Register online for your FREE exhibition pass!", saved);
            Assert.Contains("From: Mailbox - Ftenergy1 <ftenergy1@FTENERGY.COM>", saved);
        }

        // A second run into the same folder makes the suffix climb past the files of the first.
        [Fact]
        public void Duplicate_and_invalid_subjects_get_other_names()
        {
            string output = Start(enron, "All");
            Convertion.Eml_export();
            // Each run saves two messages with the ski trip subject. The first run writes "" and
            // "(1)", and the second finds those and writes "(2)" and "(3)", so no "(4)" exists.
            Convertion.Eml_export();
            string personal = Path.Combine(output, mlokay, "Personal");
            foreach (string name in new[] { "", "(1)", "(2)", "(3)" })
                Assert.True(File.Exists(Path.Combine(personal, "FW: ONEOK ski trip" + name + ".eml")), name);
            Assert.False(File.Exists(Path.Combine(personal, "FW: ONEOK ski trip(4).eml")));
            foreach (string name in new[] { "", "(1)" })
                Assert.True(File.Exists(Path.Combine(personal, "Fwd RE Party Request-the Galleria - Sat 8112001 400 PM" + name + ".eml")), name);
        }

        [Fact]
        public void Only_and_Except_pick_Deleted_Items()
        {
            string output = Start(ost, "Only");
            Convertion.Eml_export();
            // "Only" writes just the Deleted Items folder at the top, holding one message.
            Assert.Equal(new[] { "Deleted Items" }, Directory.GetDirectories(output).Select(Path.GetFileName));
            Assert.Single(Emls(output));

            output = Start(ost, "Except");
            Convertion.Eml_export();
            Assert.False(Directory.Exists(Path.Combine(output, "Deleted Items")));
            // "Except" drops Deleted Items but keeps the 10 Inbox messages.
            Assert.Equal(10, Emls(Path.Combine(output, "Inbox")).Length);
        }

        [Fact]
        public void Except_saves_subfolder_mail()
        {
            string output = Start(enron, "Except");
            Convertion.Eml_export();
            // The search is recursive, so the one message may sit in any subfolder below the root.
            Assert.Single(Emls(Path.Combine(output, mlokay)));
            Assert.Equal(0, global_var.total_left);
        }

        [Fact]
        public void Stop_and_pause_hold_back_the_messages()
        {
            string output = Start(enron, "All");
            // With stop set before the run, folders are still created but no message is saved.
            global_var.stp = true;
            Convertion.Eml_export();
            Assert.True(Directory.Exists(Path.Combine(output, mlokay, "Personal")));
            Assert.Empty(Emls(output));

            output = Start(enron, "All");
            global_var.pause = true;
            // done is cleared here because the wait below has no timeout and would loop forever if
            // it kept the last test's true.
            global_var.done = false;
            Thread worker = new Thread(Convertion.Eml_export);
            worker.Start();
            while (!global_var.done)
                Thread.Sleep(10);
            // A second after counting, a paused run has still saved nothing. Clearing pause then
            // lets all 71 messages through.
            Thread.Sleep(1000);
            Assert.Empty(Emls(output));
            Assert.Equal(0, global_var.total_done);
            global_var.pause = false;
            worker.Join();
            Assert.Equal(71, Emls(output).Length);
        }
    }
}
