/*
 * State shared between the main window and Convertion.Eml_format: what to convert, the progress
 * counters, and the stop and pause flags.
 */
namespace Mbox_Converter
{
    public class global_var
    {
        // The PST file to read and the folder the EML files are written under.
        public static string pst_file;
        public static string output;

        // The Deleted Items mode: "All", "Except" or "Only".
        public static string del_emails;

        // done turns true once total_emails has been counted; total_left and total_done move by
        // one for each message saved.
        public static bool done;
        public static int total_emails;
        public static int total_left;
        public static int total_done;

        // Read by Eml_format on every message: stp passes over the rest, pause waits.
        public static bool stp;
        public static bool pause;
    }
}
