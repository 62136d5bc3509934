/*
 * Counts the minutes of a connection with a one-minute DispatcherTimer and writes a readable
 * duration into a ConnectionViewModel's TxtConnectionTime. CountConnectTime starts the timer and
 * stores the view model that each tick updates. ResetConnectTime sets the count back to zero and
 * stops the timer, and the constructor calls it once.
 */
using System;
using System.Windows.Threading;
using SyreTec.ViewModels;

namespace SyreTec.Utils
{
    public class ConnectionTimeUtils
    {
        private int connected_time;

        private DispatcherTimer timer = new DispatcherTimer();

        private ConnectionViewModel _connectionViewModel;

        public ConnectionTimeUtils()
        {
            ResetConnectTime();
        }

        public void CountConnectTime(ConnectionViewModel connectionViewModel)
        {
            timer.Interval = new TimeSpan(0, 1, 0);
            timer.Tick += ConnectTime_Tick;
            timer.Start();
            _connectionViewModel = connectionViewModel;
            _connectionViewModel.TxtConnectionTime = "0 minutes";
        }

        public void ConnectTime_Tick(object sender, EventArgs e)
        {
            try
            {
                // Below 60 minutes, the plain "N minutes" text set on the next lines is the text
                // that stays.
                this.connected_time++;
                var time = this.connected_time;
                _connectionViewModel.TxtConnectionTime = time.ToString() + " minutes";
                // The minute count becomes a TimeSpan so that hours and days can be split out. For
                // example, 90 gives "1h 30m " and 1500 gives "1d 1h 0m".
                TimeSpan timeSpan = new TimeSpan(0, 0, time, 0);
                if (time >= 60 && time < 1440)
                {
                    _connectionViewModel.TxtConnectionTime = timeSpan.Hours.ToString() + "h " + timeSpan.Minutes.ToString() + "m ";

                }
                else if (time >= 1440)
                {
                    _connectionViewModel.TxtConnectionTime = timeSpan.Days.ToString() + "d " + timeSpan.Hours.ToString() + "h " + timeSpan.Minutes.ToString() + "m";
                }

            }
            catch
            {
                _connectionViewModel.TxtConnectionTime = this.connected_time.ToString() + " minutes";
            }


        }

        public void ResetConnectTime()
        {
            this.connected_time = 0;
            timer.Stop();
        }

    }
}
