/*
 * Shows an exception as a dialog titled with its message, listing the message and stack trace,
 * then each inner exception from outermost to innermost, separated by blank lines.
 */
using System;
using System.Windows.Forms;

namespace VppMigrationTool
{
    public partial class ExceptionDetails : Form
    {
        public ExceptionDetails(Exception e)
        {
            InitializeComponent();

            Text = e.Message;
            lblStacktrace.Text = e.Message + "\n\r\n\r\n\r";
            lblStacktrace.Text += e.StackTrace + "\n\r\n\r\n\r";
            // Walks the InnerException chain until it ends in null.
            for (Exception ex = e.InnerException; ex != null; ex = ex.InnerException)
            {
                lblStacktrace.Text += "--- Inner exception ---\n\r\n\r\n\r";
                lblStacktrace.Text += ex.Message + "\n\r\n\r\n\r";
                lblStacktrace.Text += ex.StackTrace;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
