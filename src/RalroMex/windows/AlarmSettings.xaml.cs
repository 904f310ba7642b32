/*
 * Shows a dialog that edits a packed 16-bit alarm signaling word through five checkboxes. The
 * caller sets Signaling_Value and WindowTitle before the window loads, and Window_Loaded unpacks
 * the bits into the checkboxes. Apply repacks the checkboxes into Signaling_Value and sets
 * ApplyChanges, while close and cancel leave both properties untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalroMex
{
    /// <summary>
    /// Interaction logic for AlarmSettings.xaml
    /// </summary>
    public partial class AlarmSettings : Window
    {
        /// <summary>
        /// Read once in Window_Loaded, so it must be set before the window is shown.
        /// </summary>
        public ushort Signaling_Value { set; get; }
        /// <summary>
        /// Stays false unless Apply is pressed; after the dialog closes, the caller can check it to
        /// decide whether Signaling_Value holds new flags.
        /// </summary>
        public bool ApplyChanges { set; get; }
        public string WindowTitle { set; get; }

        public AlarmSettings()
        {
            InitializeComponent();
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, so it is called only in that
            // case.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each mask is compared with its own value; for example, 0x31 checks UpDown, Led and
            // Vibro and leaves Hold and Mute clear.
            ChBox_UpDown.IsChecked = (Signaling_Value & 0x01) == 1;
            ChBox_Led.IsChecked = (Signaling_Value & 0x10) == 16;
            ChBox_Vibro.IsChecked = (Signaling_Value & 0x20) == 32;
            ChBox_Hold.IsChecked = (Signaling_Value & 0x40) == 64;
            ChBox_Mute.IsChecked = (Signaling_Value & 0x80) == 128;
            Label_Title.Content = WindowTitle;
        }

        private void Btn_Toggle_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves every toggle button and dispatches on its XAML Name, so a renamed
            // button falls to default and does nothing.
            switch (((Button)sender).Name)
            {
                case "Btn_UpDown_Toggle":
                    // IsChecked is bool?, so negating a null state leaves it null.
                    ChBox_UpDown.IsChecked = !ChBox_UpDown.IsChecked;
                    break;
                case "Btn_Led_Toggle":
                    ChBox_Led.IsChecked = !ChBox_Led.IsChecked;
                    break;
                case "Btn_Vibro_Toggle":
                    ChBox_Vibro.IsChecked = !ChBox_Vibro.IsChecked;
                    break;
                case "Btn_Hold_Toggle":
                    ChBox_Hold.IsChecked = !ChBox_Hold.IsChecked;
                    break;
                case "Btn_Mute_Toggle":
                    ChBox_Mute.IsChecked = !ChBox_Mute.IsChecked;
                    break;
                case "Btn_Tone_Toggle":
                    //Tones
                    CBox_Tone.IsDropDownOpen = !CBox_Tone.IsDropDownOpen;
                    break;
                default:
                    break;
            }
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            //Close
            Close();
        }

        private void Btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            //Close with save
            ushort temp = 0;
            // temp starts from zero, so bits outside the five masks in the incoming value are not
            // kept, and "== true" counts a null state as unchecked.
            if (ChBox_UpDown.IsChecked == true)
                temp |= 0x01;
            if (ChBox_Led.IsChecked == true)
                temp |= 0x10;
            if (ChBox_Vibro.IsChecked == true)
                temp |= 0x20;
            if (ChBox_Hold.IsChecked == true)
                temp |= 0x40;
            if (ChBox_Mute.IsChecked == true)
                temp |= 0x80;
            ApplyChanges = true;
            Signaling_Value = temp;
            Close();
        }
    }
}
