/*
 * A message dialog with OK and Cancel buttons that can also close itself after a set number of
 * seconds. A BackgroundWorker waits off the UI thread, and its completion handler closes the
 * window as if OK had been pressed. KillInXSeconds is read only when the window loads, so it must
 * be set before the window is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace IXVONO.Black.Controls
{
    public partial class MsgBoxWnd : Window
    {
        /// <summary>
        /// Zero disables the timed close; for example, 3 closes the window about 3 seconds after it
        /// loads.
        /// </summary>
        public double KillInXSeconds;
        public MsgBoxWnd()
        {
            InitializeComponent();
            // The worker starts on Loaded rather than in the constructor, so a value assigned
            // after construction still takes effect.
            this.Loaded += new RoutedEventHandler(MsgBoxWnd_Loaded);
        }

        void MsgBoxWnd_Loaded(object sender, RoutedEventArgs e)
        {
            if (KillInXSeconds != 0)
            {
                BackgroundWorker backWorker = new BackgroundWorker();
                backWorker.DoWork += new DoWorkEventHandler(bgw_DoWork);
                backWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
                backWorker.WorkerReportsProgress = true;
                backWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs back on the UI thread, so setting DialogResult here is allowed; a timed close
        /// counts as OK. If a button already closed the window, nothing is left to do.
        /// </summary>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!this.IsVisible)
            {
                return;
            }
            this.DialogResult = true;
            this.Close();
        }
        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Busy-waits by re-reading the clock until killtime has passed; with a negative value
            // the loop runs once and ends at once.
            DateTime begin = DateTime.Now;
            DateTime killtime = begin.AddSeconds(KillInXSeconds);
            DateTime done;
           
            do
            {
                done = DateTime.Now;

            } while (killtime > done);


        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // WPF allows setting DialogResult only when the window was opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
