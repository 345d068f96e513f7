/*
 * The main window: picks the PST file, the output folder and the Deleted Items mode, runs
 * Convertion.Eml_format on a background thread and shows its progress from global_var.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Mbox_Converter;

namespace OutlookExport_new
{
    /// <summary>
    /// Window laid out in code at fixed pixel positions. It hands every choice to the worker
    /// through global_var's static fields. Convert stays disabled from a click until Progress_tick
    /// sees the worker thread end, so a second run cannot start over the first.
    /// </summary>
    public class Main_window : Form
    {
        private TextBox txt_pst = new TextBox();
        private TextBox txt_output = new TextBox();
        private ComboBox cmb_del_emails = new ComboBox();
        private Button btn_convert = new Button();
        private Button btn_pause = new Button();
        private Label lbl_progress = new Label();
        private System.Windows.Forms.Timer tmr_progress = new System.Windows.Forms.Timer();
        /// <summary>
        /// Null until the first Convert click. Progress_tick reads it without a null check, which
        /// works because the timer is started only after this is assigned.
        /// </summary>
        private Thread worker;

        public Main_window()
        {
            Text = "PST to EML";
            ClientSize = new Size(480, 170);

            Add_row("PST file", txt_pst, 10, Browse_pst);
            Add_row("Output folder", txt_output, 40, Browse_output);

            Controls.Add(new Label { Text = "Deleted Items", Location = new Point(10, 73), AutoSize = true });
            cmb_del_emails.DropDownStyle = ComboBoxStyle.DropDownList;
            cmb_del_emails.Items.AddRange(new object[] { "All", "Except", "Only" });
            // Index 0 selects "All", so SelectedItem always holds one of the three strings when
            // Convert_click casts it.
            cmb_del_emails.SelectedIndex = 0;
            cmb_del_emails.Location = new Point(110, 70);
            Controls.Add(cmb_del_emails);

            btn_convert.Text = "Convert";
            btn_convert.Location = new Point(110, 105);
            btn_convert.Click += Convert_click;
            btn_pause.Text = "Pause";
            btn_pause.Location = new Point(195, 105);
            btn_pause.Click += Pause_click;
            Button btn_stop = new Button { Text = "Stop", Location = new Point(280, 105) };
            btn_stop.Click += Stop_click;
            Controls.AddRange(new Control[] { btn_convert, btn_pause, btn_stop });

            lbl_progress.Location = new Point(10, 140);
            lbl_progress.Size = new Size(460, 20);
            Controls.Add(lbl_progress);

            // Progress is polled from global_var every 500 ms on the UI thread rather than pushed
            // by the worker.
            tmr_progress.Interval = 500;
            tmr_progress.Tick += Progress_tick;
        }

        // One labelled text box with a Browse button that fills it.
        private void Add_row(string caption, TextBox box, int top, EventHandler browse)
        {
            // The label sits 3 pixels lower and the button 1 pixel higher than the box, so all
            // three line up in the row.
            Controls.Add(new Label { Text = caption, Location = new Point(10, top + 3), AutoSize = true });
            box.Location = new Point(110, top);
            box.Width = 270;
            Button btn_browse = new Button { Text = "Browse...", Location = new Point(390, top - 1) };
            btn_browse.Click += browse;
            Controls.Add(box);
            Controls.Add(btn_browse);
        }

        private void Browse_pst(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "PST files (*.pst)|*.pst";
            // Cancelling the dialog leaves the box's text as it was.
            if (dialog.ShowDialog(this) == DialogResult.OK)
                txt_pst.Text = dialog.FileName;
        }

        private void Browse_output(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
                txt_output.Text = dialog.SelectedPath;
        }

        // Hands the choices to global_var and runs the export off the UI thread.
        private void Convert_click(object sender, EventArgs e)
        {
            global_var.pst_file = txt_pst.Text;
            global_var.output = txt_output.Text;
            global_var.del_emails = (string)cmb_del_emails.SelectedItem;
            // Flags left over from a stopped or paused run are cleared, or the new run would skip
            // or wait. done is cleared so the label keeps "Counting emails..." until the worker
            // has counted.
            global_var.stp = false;
            global_var.pause = false;
            global_var.done = false;
            global_var.total_done = 0;
            // pause was just cleared, so the button goes back to "Pause" even if the last run
            // ended paused.
            btn_pause.Text = "Pause";
            btn_convert.Enabled = false;
            lbl_progress.Text = "Counting emails...";

            // A background thread does not keep the process alive, so closing the window ends a
            // running export without waiting for it.
            worker = new Thread(Convertion.Eml_format);
            worker.IsBackground = true;
            worker.Start();
            tmr_progress.Start();
        }

        private void Pause_click(object sender, EventArgs e)
        {
            // Toggles the flag the worker checks on each message; clicking it with no run going is
            // undone by the next Convert click.
            global_var.pause = !global_var.pause;
            btn_pause.Text = global_var.pause ? "Resume" : "Pause";
        }

        // Clearing pause lets a paused run reach the stop.
        private void Stop_click(object sender, EventArgs e)
        {
            // The worker is not interrupted: it keeps running and passes over the messages left,
            // so Progress_tick reports the end only once it has reached them.
            global_var.stp = true;
            global_var.pause = false;
            btn_pause.Text = "Pause";
        }

        private void Progress_tick(object sender, EventArgs e)
        {
            // While the worker runs, the label shows counts only after done is set. Before that it
            // keeps "Counting emails...".
            if (worker.IsAlive)
            {
                if (global_var.done)
                    lbl_progress.Text = "Done: " + global_var.total_done + "   Left: " + global_var.total_left + "   Total: " + global_var.total_emails;
                return;
            }
            // Reached the first tick after the thread ends, whether it finished or stopped, so the
            // count shown is what was saved.
            tmr_progress.Stop();
            lbl_progress.Text = "Finished: " + global_var.total_done + " emails saved";
            btn_convert.Enabled = true;
        }
    }
}
