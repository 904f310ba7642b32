/*
 * Shows a modal message window whose text passes through a static field: Show sets the title and
 * MessageText, ShowDialog blocks until the window closes, and Window_Loaded copies MessageText
 * into the text block. Every button only closes the window, so no choice is returned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Shared by all instances; Show sets it before ShowDialog because the Loaded handler reads
        /// it.
        /// </summary>
        private static string MessageText = "";

        public static void Show(string text, string title)
        {
            var msg = new MessageWindow();

            msg.Title = title;
            MessageText = text;

            msg.ShowDialog();
        }

        public MessageWindow()
        {
            InitializeComponent();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Btn_Yes_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_No_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBlock_Msg.Text = MessageText;
        }
    }
}
