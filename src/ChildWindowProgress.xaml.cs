/*
 * A progress dialog: the caller pushes step counts and a message through updateStetus, and polls
 * StopRequested, which the Stop button sets, to decide when to end its work.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Plotier001
{
    public partial class ChildWindowProgress : ChildWindow
    {
        public ChildWindowProgress()
        {
            InitializeComponent();
        }

        public void updateStetus(int step, int max, String message)
        {
            // The bar runs from 0 to max, so step 3 with max 10 fills 30%.
            progressBarAll.Minimum = 0;
            progressBarAll.Maximum = max;
            progressBarAll.Value = step;
            textBlockProgress.Text = message;
        }

        public bool StopRequested { get; set; }

        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            StopRequested = true;
            // The stopping notice stays visible until the caller reads the flag and ends its work.
            textBlockStopping.Visibility = Visibility.Visible;
        }

    }
}
