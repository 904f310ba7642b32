/*
 * Lets the user pick a date and time and sets the device clock to it as seconds since 1970. In
 * demo mode it only stores the value in the device's dynamic values. The window closes only when
 * this succeeds.
 */
using System;
using System.Windows;

namespace RalroMex
{
    /// <summary>
    /// Установка часов прибора
    /// </summary>
    public partial class DateTimeEnter : Window
    {
        public DateTimeEnter()
        {
            InitializeComponent();
            DatePicker_Date.SelectedDate = DateTime.Now.Date;
            TBox_Time.Text = DateTime.Now.ToString("HH:mm:ss");
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (DatePicker_Date.SelectedDate == null || !TimeSpan.TryParse(TBox_Time.Text, out TimeSpan time))
            {
                Label_Result.Content = "Проверьте значения!";
                return;
            }
            // The local date and time are counted as if they were UTC, the same way
            // FromUnixTimeSeconds reads them back; for example, 01.01.1970 00:01:00 gives 60.
            uint unixTime = (uint)(DatePicker_Date.SelectedDate.Value + time).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            if (MainWindow.DemoMode)
                MainWindow.device.DynamicValues.UnixTime = unixTime;
            else if (MainWindow.device.SetTime(unixTime) != 0)
            {
                Label_Result.Content = "Не удалось установить время";
                return;
            }
            Close();
        }
    }
}
