using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для Password.xaml
    /// </summary>
    public partial class Password : Window
    {
        /// <summary>
        /// Верный ли пароль после завершения работы
        /// </summary>
        public bool PasswordServiceIsOk = false;
        /// <summary>
        /// Set only when the device reports a level above user after the password is entered.
        /// </summary>
        public bool PasswordAdminIsOk = false;
        /// <summary>
        /// When true, the entered number is sent as the new password instead of being used to log
        /// in.
        /// </summary>
        bool ChangePasswordMode = false;

        public Password()
        {
            ChangePasswordMode = false;
            InitializeComponent();
        }

        public Password(bool changePasswordMode)
        {
            ChangePasswordMode = changePasswordMode;
            InitializeComponent();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            SendPassword();
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        #region Проверки вводимых значений
        /// <summary>
        /// Only digits can be typed. A space is stopped separately in the key-down handlers.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TBox_GasFormula_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void TBox_Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) SendPassword();
        }

        /// <summary>
        /// The value is read from whichever box is visible. The two boxes are kept in sync when
        /// they swap.
        /// </summary>
        private void SendPassword()
        {
            ushort pass;
            try
            {
                // Anything that is not a number from 0 to 65535, for example "70000", throws and
                // shows the format message.
                pass = PBox_Password.Visibility == Visibility.Visible
                    ? Convert.ToUInt16(PBox_Password.Password)
                    : Convert.ToUInt16(TBox_Password.Text);
            }
            catch
            {
                Label_IncorPswrd.Content = "Неверный формат пароля";
                Label_IncorPswrd.Visibility = Visibility.Visible;
                return;
            }

            if (ChangePasswordMode)
            {
                // A return of 0 from ChangePassword counts as success.
                if (MainWindow.device.ChangePassword(pass) == 0)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    Label_IncorPswrd.Content = "Не удалось сменить пароль";
                    Label_IncorPswrd.Visibility = Visibility.Visible;
                }
                return;
            }

            // Demo mode sets the access level locally from fixed codes, without the device, and
            // leaves DialogResult unset.
            if (MainWindow.DemoMode)
            {
                if (pass == 1234)
                {
                    MainWindow.device.DynamicValues.AccessLevel = (ushort)IXRIVIO_426.AccessLevels._Admin;
                }
                else if (pass == 4321)
                {
                    MainWindow.device.DynamicValues.AccessLevel = (ushort)IXRIVIO_426.AccessLevels._Service;
                }
                else
                {
                    MainWindow.device.DynamicValues.AccessLevel = (ushort)IXRIVIO_426.AccessLevels._User;
                }
                Close();
                return;
            }

            // Login succeeds only if both EnterPassword and ReadAccessLevel return 0. If the level
            // read back is still user, the password was wrong.
            int result = MainWindow.device.EnterPassword(pass);
            if (result == 0)
            {
                result = MainWindow.device.ReadAccessLevel();
            }
            if (result == 0)
            {
                if (MainWindow.device.DynamicValues.AccessLevel == (int)IXRIVIO_426.AccessLevels._User)
                {
                    Label_IncorPswrd.Content = "Неверный пароль";
                    Label_IncorPswrd.Visibility = Visibility.Visible;
                }
                else
                {
                    DialogResult = true;
                    Close();
                }
            }
            else
            {
                Label_IncorPswrd.Content = "Не удалось установить режим доступа";
                Label_IncorPswrd.Visibility = Visibility.Visible;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PBox_Password.Focus();
        }

        private void PBox_Password_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void PBox_Password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void PBox_Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) SendPassword();
        }

        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public Select, so the non-public method is called through
            // reflection to place the caret.
            passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }
        #endregion

        /// <summary>
        /// Swaps between the masked and plain boxes. The text is copied across first so that the
        /// newly visible box holds the current value.
        /// </summary>
        private void PBox_Password_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((PasswordBox)sender).Visibility == Visibility.Visible)
            {
                ((PasswordBox)sender).Password = TBox_Password.Text;
                TBox_Password.Visibility = Visibility.Hidden;
                ((PasswordBox)sender).Focus();
                SetSelection((PasswordBox)sender, ((PasswordBox)sender).Password.Length, ((PasswordBox)sender).Password.Length);
                Btn_ShowPassword.Content = (Image)FindResource("Invisible_img");
            }
            else
            {
                TBox_Password.Text = ((PasswordBox)sender).Password;
                TBox_Password.Visibility = Visibility.Visible;
                TBox_Password.Focus();
                TBox_Password.SelectionStart = TBox_Password.Text.Length;
                Btn_ShowPassword.Content = (Image)FindResource("Visible_img");
            }
        }

        /// <summary>
        /// True while the masked box is the one shown.
        /// </summary>
        bool IsPasswordHidden = true;
        private void Btn_ShowPassword_Click(object sender, RoutedEventArgs e)
        {
            PBox_Password.Visibility = IsPasswordHidden ? Visibility.Hidden : Visibility.Visible;
            IsPasswordHidden = !IsPasswordHidden;
        }

    }
}
