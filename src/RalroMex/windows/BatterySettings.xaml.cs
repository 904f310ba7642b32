/*
 * A WPF window that shows and edits two battery thresholds of MainWindow.device, packed into the
 * 16-bit BatteryLevels with green in the high byte and red in the low byte. On load it unpacks
 * them into two text boxes, remembers the text as originals and draws a three-band bar. The key
 * handlers keep input to digits and restyle a box when its text differs from its original. Writing
 * validates the values and calls SetBattery; on a zero result it repacks the cached value,
 * refreshes the originals and redraws.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace RalroMex
{
    /// <summary> Окно с настройками батареи УО </summary>
    public partial class BatterySettings : Window
    {
        /// <summary>
        /// These hold the text last loaded or written; TBox_CheckChanges compares against them to
        /// mark edited boxes.
        /// </summary>
        string TBox_green_orig = "";
        string TBox_red_orig = "";
        public BatterySettings()
        {
            InitializeComponent();
        }
        /// <summary> Перемещение по экрану </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        /// <summary> Закрыть </summary>
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close(); 
        }
        /// <summary> Загрузка окна </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // For example, BatteryLevels 0x4614 gives green 70 and red 20.
            TBox_green.Text = ((MainWindow.device.DeviceInfo.BatteryLevels & 0xFF00) >> 8).ToString();
            TBox_red.Text = (MainWindow.device.DeviceInfo.BatteryLevels & 0xFF).ToString();
            Label_Result.Content = "";
            TBox_green_orig = TBox_green.Text;
            TBox_red_orig = TBox_red.Text;

            DrawBattery();
        }
        /// <summary> Записать </summary>
        private void Btn_Write_Click(object sender, RoutedEventArgs e)
        {
            byte green;
            byte red;
            try
            {
                // byte.Parse throws on empty text or values over 255, so the message is shown and
                // nothing is written.
                green = byte.Parse(TBox_green.Text);
                red = byte.Parse(TBox_red.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // The values must satisfy red <= green <= 100; being bytes, neither can be negative.
            if (red > green || green > 100)
            {
                MessageBox.Show("Проверьте значения");
            }
            else if (MainWindow.device.SetBattery(green, red) == 0)
            {
                // Only a zero return from SetBattery counts as success; the cached value is
                // repacked, so green 70 and red 20 gives 0x4614.
                MainWindow.device.DeviceInfo.BatteryLevels = (ushort)(green << 8 | red);
                Label_Result.Foreground = (System.Windows.Media.Brush)this.FindResource("Theme.DetailsColorGreen");
                Label_Result.Content = "Записано";
                TBox_green_orig = TBox_green.Text;
                TBox_red_orig = TBox_red.Text;
                TBox_green.Style = (Style)this.FindResource("TextBox_SensorData");
                TBox_red.Style = (Style)this.FindResource("TextBox_SensorData");

                DrawBattery();
            }
            else
            {
                Label_Result.Foreground = (System.Windows.Media.Brush)this.FindResource("Theme.DetailsColorRed");
                Label_Result.Content = "Ошибка";
            }
        }

        #region --- Обработки нажатий в полях ---
        /// <summary> Копировать - вставить </summary>
        void ProhibitPaste(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste is swallowed so text cannot get past the digit filter in
            // NumberValidationTextBox.
            if (e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }
        /// <summary> Нажатие на пробел в поле ввода </summary>
        private void TBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is rejected at the key level, in addition to the regex filter on text input.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        /// <summary> Разрешить ввод только цифр в текстовую строку (и масштабируемые строки) </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The input is marked handled, and so rejected, when it contains any non-digit
            // character.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary> События при изменениях в полях </summary>
        private void TBox_CheckChanges(object sender, KeyEventArgs e)
        {
            string origValue = "";
            // A sender with any other name leaves origValue empty.
            switch (((System.Windows.Controls.TextBox)sender).Name)
            {
                case "TBox_green": origValue = TBox_green_orig; break;
                case "TBox_red": origValue = TBox_red_orig; break;
            }

            if (((System.Windows.Controls.TextBox)sender).Text != origValue)
            {
                ((System.Windows.Controls.TextBox)sender).Style = (Style)this.FindResource("TextBox_ChangedSettings");
            }
            else
            {
                ((System.Windows.Controls.TextBox)sender).Style = (Style)this.FindResource("TextBox_SensorData");
            }

            // Every call shows the prompt, even when the text matches its original again.
            Label_Result.Foreground = (System.Windows.Media.Brush)this.FindResource("Theme.DetailsColorYellow");
            Label_Result.Content = "Записать?";
        }
        #endregion

        /// <summary> Нарисовать батарею на экранной форме настройки батареи </summary>
        void DrawBattery()
        {
            // int.Parse throws on empty or non-numeric text; the callers run it after load or
            // after a successful write, when both boxes hold parsed numbers.
            int red = int.Parse(TBox_red.Text);
            // The green band is 100 minus the green threshold: green 70 and red 20 on a 200-pixel
            // grid give red 40, green 60 and yellow 100.
            int green = 100 - int.Parse(TBox_green.Text);

            double gridSize = Grid_Battery.ActualHeight;
            Grid_Red.Height = gridSize * red / 100;
            Grid_Green.Height = gridSize * green / 100;
            Grid_Yellow.Height = gridSize - Grid_Red.Height - Grid_Green.Height;
        }
    }
}
