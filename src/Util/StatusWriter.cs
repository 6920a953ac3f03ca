namespace VppMigrationTool.Util
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.ComponentModel;

    /// <summary>
    /// Writes messages to a text box.
    /// </summary>
    public class StatusWriter : MarshalByRefObject
    {
        /// <summary>
        /// These are static, so all instances in the app domain share one queue and lock.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Only in memory, since we're using crossdomain"), NonSerialized]
        public static ConcurrentQueue<StatusEventArgs> _messages = new ConcurrentQueue<StatusEventArgs>();

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Only in memory, since we're using crossdomain"), NonSerialized]
        public static object _syncObject = new object();

        private EventHandler<StatusEventArgs> done;

        /// <summary>
        /// Gets or sets the synchronization context.
        /// </summary>
        /// <value>The synchronization context.</value>
        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// Gets or sets the status text box.
        /// </summary>
        /// <value>The status text box.</value>
        public TextBox StatusTextBox { get; set; }

        public ProgressBar Progress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show the log output (if we are trying to get a performance boost)
        /// </summary>
        /// <value><c>true</c> if log is to be shown; otherwise, <c>false</c>.</value>
        public bool ShowLog { get; set; }

        /// <summary>
        /// Writes the status message.
        /// </summary>
        /// <param name="statusEventArgs">The <see cref="VppMigrationTool.Util.StatusEventArgs"/> instance containing the event data.</param>
        public void Write(StatusEventArgs statusEventArgs)
        {
            // The worker is created lazily on the first Write after startup or after a previous
            // run has completed. The check is made under the lock, so threads that write at once
            // start one worker between them.
            lock (_syncObject)
            {
                if (Converter.BGThread == null)
                {
                    Converter.BGThread = new BackgroundWorker();
                    Converter.BGThread.DoWork += new DoWorkEventHandler(bkgThread_DoWork);
                    Converter.BGThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGThread_RunWorkerCompleted);
                    Converter.BGThread.WorkerSupportsCancellation = true;
                    var now = DateTime.Now;
                    // Date parts are not zero-padded, so 9:05:07 contributes "957". The name has no
                    // folder, so it resolves against the current directory.
                    string fileName = String.Format("MigratingVPP{0}{1}{2}{3}{4}{5}.log", now.Year.ToString(), now.Month.ToString(), now.Day.ToString(), now.Hour.ToString(), now.Minute.ToString(), now.Second.ToString());
                    if (!Converter.BGThread.IsBusy)
                        Converter.BGThread.RunWorkerAsync(fileName);
                }
            }

            _messages.Enqueue(statusEventArgs);
        }

        private void BGThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the worker lets a later Write start a fresh worker with a new log file
            // name. Messages queued after the final drain but before this runs stay queued until
            // that happens. It is cleared on the UI thread, after the last batch that DoWork posted
            // there, so the Done handler's messages are always queued: a worker started for them
            // would never see a done message, never end and refuse the next job.
            SynchronizationContext.Post(state => Converter.BGThread = null, null);
        }

        private void bkgThread_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                Thread.Sleep(100);
                try
                {
                    // When any queued message is done, the whole queue is drained in one pass and
                    // the worker ends. Setting Cancel marks the run as cancelled, and
                    // RunWorkerCompleted still fires.
                    if (_messages.Any(s => s.IsDone))
                    {
                        LogStatuses(e, int.MaxValue);
                        e.Cancel = true;
                        return;
                    }

                    // Each 100 ms poll writes at most 100 messages, which caps throughput near
                    // 1000 per second. A done message queued since the check above may be among
                    // them, and ends the worker as well.
                    if (LogStatuses(e, 100))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <returns>Whether a done message was among those written.</returns>
        private bool LogStatuses(DoWorkEventArgs e, int takeCount)
        {
            var statusList = new List<StatusEventArgs>();
            StatusEventArgs status;
            // Count is checked before TryDequeue, so no message is taken beyond takeCount and then
            // lost.
            while (statusList.Count < takeCount && _messages.TryDequeue(out status))
            {
                statusList.Add(status);
            }

            // Post runs UpdateUI on the UI thread. The list is new on each pass, so the UI and
            // file writes never share it. It is posted even when empty.
            SynchronizationContext.Post(UpdateUI, statusList);
            // Argument is the file name passed to RunWorkerAsync.
            SaveToFile(e.Argument.ToString(), statusList);
            return statusList.Any(s => s.IsDone);
        }

        private void SaveToFile(string fileName, IEnumerable<StatusEventArgs> statusEventArgs)
        {
            if (!File.Exists(fileName))
            {
                using (File.Open(fileName, FileMode.Append))
                {
                }
            }

            using (StreamWriter sw = File.AppendText(fileName))
            {
                foreach (var se in statusEventArgs)
                {
                    // The file always gets the detailed form, including ConvertedItemInfo.
                    sw.WriteLine(CreateMessage(se, true));
                }

                sw.Flush();
            }
        }

        #region Events
        /// <summary>
        /// Occurs when the migration is done.
        /// </summary>
        public event EventHandler<StatusEventArgs> Done
        {
            // The compare-and-swap loop retries whenever another thread changed the delegate
            // between the read and the exchange, so no subscription is lost.
            add
            {
                EventHandler<StatusEventArgs> handler;
                EventHandler<StatusEventArgs> currentHandler = this.done;
                do
                {
                    handler = currentHandler;
                    EventHandler<StatusEventArgs> combinedHandler = (EventHandler<StatusEventArgs>)Delegate.Combine(handler, value);
                    currentHandler = Interlocked.CompareExchange(ref this.done, combinedHandler, handler);
                }
                while (currentHandler != handler);
            }

            remove
            {
                EventHandler<StatusEventArgs> handler;
                EventHandler<StatusEventArgs> currentHandler = this.done;
                do
                {
                    handler = currentHandler;
                    EventHandler<StatusEventArgs> removedHandler = (EventHandler<StatusEventArgs>)Delegate.Remove(handler, value);
                    currentHandler = Interlocked.CompareExchange(ref this.done, removedHandler, handler);
                }
                while (currentHandler != handler);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Updates the UI.
        /// </summary>
        /// <param name="state">The state.</param>
        private void UpdateUI(object state)
        {
            var statusEventArgs = state as IEnumerable<StatusEventArgs>;

            if (ShowLog)
            {
                // Build message from all incoming messages
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var se in statusEventArgs)
                {
                    stringBuilder.Append(CreateMessage(se, false));
                }

                // Write buld message to textbox
                StatusTextBox.AppendText(stringBuilder.ToString());
                StatusTextBox.Update();
            }

            // Is Done when at least one message is done.
            var firstDone = statusEventArgs.FirstOrDefault(s => s.IsDone);

            // This runs on the UI thread through Post, so Done handlers, the progress bar and the
            // message box are all touched from that thread.
            if (firstDone != null)
            {
                done.Invoke(this, firstDone);
                Progress.MarqueeAnimationSpeed = 0;
                MessageBox.Show("Migration has completed.");
            }
        }

        /// <summary>
        /// Creates the message.
        /// </summary>
        /// <param name="statusEventArgs">The <see cref="VppMigrationTool.Util.StatusEventArgs"/> instance containing the event data.</param>
        /// <returns>A message as a string.</returns>
        private string CreateMessage(StatusEventArgs statusEventArgs, bool detailed)
        {
            var message = new StringBuilder(512);
            message.AppendLine(statusEventArgs.Message);

            if (!string.IsNullOrEmpty(statusEventArgs.StackTrace))
            {
                message.AppendLine(statusEventArgs.StackTrace);
            }

            // ConvertedItemInfo is shown in the text box only for done messages, and it is always
            // written to the file.
            if (statusEventArgs.IsDone || detailed) // logging all done items
            {
                message.AppendLine(statusEventArgs.ConvertedItemInfo.ToString());
            }

            return message.ToString();
        }
        #endregion
    }
}
