/*
 * Edits the two LMP configuration registers of the selected sensor through combo boxes and a sign
 * button, then writes them to the device or, in demo mode, only to the sensor object. On load, the
 * 16-bit registers are split into byte copies: TIACN is the low byte of LMP1, REFCN is its high
 * byte, and MODECN is the low byte of LMP2. Each handler clears its bit field in the byte copy,
 * ORs in the new value, merges the byte back into its register and refreshes the hex text. The
 * TextChanged handlers then mark any difference from the last loaded or written value in orange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для LMP.xaml
    /// </summary>
    public partial class LMP : Window
    {
        /// <summary>
        /// Stays false while Window_Loaded sets the combo indices, so the SelectionChanged handlers
        /// raised by that setup do not rewrite the registers.
        /// </summary>
        private bool FormIsInitialized = false;

        byte TIACN = 0;
        byte REFCN = 0;
        byte MODECN = 0;

        bool BiasSign_minus = false;

        UInt16 Reg_LMP1 = 0;
        UInt16 Reg_LMP2 = 0;

        const int REF_mV = 2500;

        /// <summary>
        /// Field layout: LMP1 bits 0-1 are load, 2-4 gain, 8-11 bias, 12 sign, 13-14 internal zero
        /// and 15 reference source; LMP2 bits 0-2 are the operating mode.
        /// </summary>
        const byte Mask_Load = 0b00000011;
        const byte Mask_Gain = 0b00011100;
        const byte Mask_OpMode = 0b00000111;
        const byte Mask_Bias = 0b00001111;
        const byte Mask_Sign = 0b00010000;
        const byte Mask_Int = 0b1100000;
        const byte Mask_RefSrc = 0b10000000;


        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Hex texts as last loaded or written; the TextChanged handlers compare against them to
        /// flag unsaved changes.
        /// </summary>
        string TBox_Result1_orig;
        string TBox_Result2_orig;

        public LMP()
        {
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CBox_Bias.Items.Clear();
            CBox_Bias.Items.Add("0");
            CBox_Bias.Items.Add("25");

            MainWindow.device.Read_Sensor(MainWindow.SelectedSensorNumber);

            // The bias list is 0 and 25, then 2500 * n / 100 for n = 2, 4, ..., 24, which gives
            // 50, 100, ..., 600, so index i matches bias field value i.
            int n = 2;
            for (int i = 0; i < 12; i++)
            {
                int k = REF_mV * n / 100;
                CBox_Bias.Items.Add(k.ToString());
                n += 2;
            }
            CBox_Bias.SelectedIndex = 0;

            // The registers are copied only after Read_Sensor has been called for the selected
            // sensor.
            Reg_LMP1 = MainWindow.SelectedSensor.Registers.LMP1;
            Reg_LMP2 = MainWindow.SelectedSensor.Registers.LMP2;

            TBox_Result1.Text = "LMP1 = 0x" + string.Format("{0:X4}", Reg_LMP1);
            TBox_Result2.Text = "LMP2 = 0x" + string.Format("{0:X4}", Reg_LMP2);

            TBox_Result1_orig = TBox_Result1.Text;
            TBox_Result2_orig = TBox_Result2.Text;

            TIACN = (byte)(Reg_LMP1 & 0xff);
            REFCN = (byte)((Reg_LMP1 & 0xff00) >> 8);
            MODECN = (byte)(Reg_LMP2 & 0xff);

            int load = Reg_LMP1 & Mask_Load;
            int gain = (Reg_LMP1 & Mask_Gain) >> 2;
            int opmode = Reg_LMP2 & Mask_OpMode;
            // Bits 8-11, 12 and 13-14 of LMP1 are the bias, sign and internal-zero fields of the
            // REFCN byte.
            int bias = (Reg_LMP1 & 0b0000111100000000) >> 8;
            int sign = (Reg_LMP1 & 0b0001000000000000) >> 12;
            int IntZ = (Reg_LMP1 & 0b0110000000000000) >> 13;

            // Combo indices equal the raw field values; for example, gain field 3 selects the
            // fourth gain entry.
            CBox_Bias.SelectedIndex = bias;
            CBox_Gain.SelectedIndex = gain;
            CBox_Load.SelectedIndex = load;
            CBox_IntZ.SelectedIndex = IntZ;

            // A cleared sign bit is shown as NEG.
            if (sign == 0)
            {
                Btn_Sign.Content = "NEG";
                BiasSign_minus = true;
            }
            else
            {
                Btn_Sign.Content = "POS";
                BiasSign_minus = false;
            }

            // Only mode values 1 and 3 map to combo entries; any other value leaves the
            // operating-mode selection as it is.
            if (opmode == 1)
            {
                CBox_OpMode.SelectedIndex = 0;      // 2-lead zero
            }
            else if(opmode == 3)
            {
                CBox_OpMode.SelectedIndex = 1;      // 3-lead ground referred
            }
            else
            {
            }


            FormIsInitialized = true;
        }

        private void CBox_Gain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormIsInitialized) return;
            // Example: TIACN 0x1D (gain 7, load 1) with index 2. Masking with 0xE3 leaves 0x01 and
            // OR 0x08 gives 0x09, so the low byte of LMP1 becomes 0x09 while the high byte is
            // kept.
            TIACN &= 0b11100011;
            TIACN |= (byte)(((ComboBox)sender).SelectedIndex << 2);
            Reg_LMP1 &= 0xff00;
            Reg_LMP1 |= TIACN;

            TBox_Result1.Text = "LMP1 = 0x" + string.Format("{0:X4}", Reg_LMP1);
        }

        private void CBox_Bias_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedIndex > 255) return;
            if (!FormIsInitialized) return;
            // Clears bits 0-3, stores the index as the bias field and sets bit 7 every time; for
            // example, REFCN 0x10 with index 3 becomes 0x93, the high byte of LMP1.
            REFCN &= 0xf0;
            REFCN |= (byte)((ComboBox)sender).SelectedIndex;
            REFCN |= Mask_RefSrc;
            Reg_LMP1 &= 0x00ff;
            Reg_LMP1 |= (UInt16)(REFCN << 8);

            byte polar;
            // Bit 7 of MODECN is 1 only when bias index 0 (zero bias) is chosen, and 0 for every
            // nonzero bias.
            if (((ComboBox)sender).SelectedIndex == 0) polar = 1; else { polar = 0; };

            MODECN &= 0b01111111;
            MODECN |= (byte)(polar << 7);
            Reg_LMP2 &= 0xff00;
            Reg_LMP2 |= (UInt16)MODECN;

            TBox_Result1.Text = "LMP1 = 0x" + string.Format("{0:X4}", Reg_LMP1);
            TBox_Result2.Text = "LMP2 = 0x" + string.Format("{0:X4}", Reg_LMP2);
        }

        private void CBox_Load_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormIsInitialized) return;
            TIACN &= 0b11111100;
            TIACN |= (byte)(((ComboBox)sender).SelectedIndex);
            Reg_LMP1 &= 0xff00;
            Reg_LMP1 |= TIACN;

            TBox_Result1.Text = "LMP1 = 0x" + string.Format("{0:X4}", Reg_LMP1);
        }

        private void CBox_IntZ_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormIsInitialized) return;
            // 0x9F clears bits 5-6; index 2 puts 0x40 there, which is bit 14 of LMP1.
            REFCN &= 0x9f;
            REFCN |= (byte)(((ComboBox)sender).SelectedIndex << 5);
            REFCN |= Mask_RefSrc;
            Reg_LMP1 &= 0x00ff;
            Reg_LMP1 |= (UInt16)(REFCN << 8);

            TBox_Result1.Text = "LMP1 = 0x" + string.Format("{0:X4}", Reg_LMP1);
        }

        private void CBox_OpMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!FormIsInitialized) return;
            MODECN &= 0b11111000;

            // Index 0 writes mode 1 and any other index writes mode 3, the same two values
            // Window_Loaded recognises.
            if (((ComboBox)sender).SelectedIndex == 0)
            {
                MODECN |= 0x01;     // 2wire
            }
            else
            {
                MODECN |= 0x03;     // 3wire
            }

            Reg_LMP2 &= 0xff00;
            Reg_LMP2 |= (UInt16)MODECN;

            TBox_Result2.Text = "LMP2 = 0x" + string.Format("{0:X4}", Reg_LMP2);
        }


        /// <summary>
        /// Each click flips the flag and the label, writes the new sign into bit 4 of REFCN, and
        /// also sets bit 7.
        /// </summary>
        private void Btn_Sign_Click(object sender, RoutedEventArgs e)
        {

            byte sign;
            if(BiasSign_minus)
            {
                BiasSign_minus = false;
                Btn_Sign.Content = "POS";
                sign = 1;
            }
            else
            {
                BiasSign_minus = true;
                Btn_Sign.Content = "NEG";
                sign = 0;
            }

            REFCN &= 0b11101111;
            REFCN |= (byte)(sign << 4);
            REFCN |= Mask_RefSrc;
            Reg_LMP1 &= 0x00ff;
            Reg_LMP1 |= (UInt16)(REFCN << 8);

            TBox_Result1.Text = "LMP1 = 0x" + string.Format("{0:X4}", Reg_LMP1);
        }

        private void Btn_Write_Click(object sender, RoutedEventArgs e)
        {
            // Demo mode stores both registers in the sensor object without touching the device,
            // and resets the baselines so the texts lose their orange marking.
            if (MainWindow.DemoMode)
            {
                MainWindow.SelectedSensor.Registers.LMP1 = Reg_LMP1;
                MainWindow.SelectedSensor.Registers.LMP2 = Reg_LMP2;

                TBox_Result1_orig = TBox_Result1.Text;
                TBox_Result2_orig = TBox_Result2.Text;

                TBox_Result1.Foreground = Brushes.Black;
                TBox_Result2.Foreground = Brushes.Black;

                TBox_Result1.BorderBrush = Brushes.Transparent;
                TBox_Result2.BorderBrush = Brushes.Transparent;

                MessageBox.Show("Настройки LMP записаны успешно!");

            }
            else
            {
                // A return value of 0 counts as success. LMP2 is tried only after LMP1 succeeds,
                // following a 500 ms pause that blocks the UI thread; if LMP2 fails, LMP1 stays
                // written and its baseline stays updated.
                if (MainWindow.device.WriteLMP1(MainWindow.SelectedSensorNumber, Reg_LMP1) == 0)
                {
                    MainWindow.SelectedSensor.Registers.LMP1 = Reg_LMP1;

                    // Colours are reset here directly because updating the baseline does not raise
                    // TextChanged.
                    TBox_Result1_orig = TBox_Result1.Text;

                    TBox_Result1.BorderBrush = Brushes.Transparent;
                    TBox_Result1.Foreground = Brushes.Black;

                    System.Threading.Thread.Sleep(500);

                    if (MainWindow.device.WriteLMP2(MainWindow.SelectedSensorNumber, Reg_LMP2) == 0)
                    {
                        MainWindow.SelectedSensor.Registers.LMP2 = Reg_LMP2;

                        TBox_Result2_orig = TBox_Result2.Text;

                        TBox_Result2.BorderBrush = Brushes.Transparent;
                        TBox_Result2.Foreground = Brushes.Black;

                        MessageBox.Show("Настройки LMP записаны успешно!");
                    }
                    else
                    {
                        MessageBox.Show("Не удалось записать LMP2");
                    }
                }
                else
                {
                    MessageBox.Show("Не удалось записать LMP1 и LMP2");
                }
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TBox_Result1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!FormIsInitialized) return;
            // Orange marks a text that differs from the last loaded or written value; setting a
            // field back to its former value clears the marking.
            if (((TextBox)sender).Text != TBox_Result1_orig)
            {
                ((TextBox)sender).BorderBrush = Brushes.Orange;
                ((TextBox)sender).Foreground = Brushes.Orange;
            }
            else
            {
                ((TextBox)sender).BorderBrush = Brushes.Transparent;
                ((TextBox)sender).Foreground = Brushes.Black;
            }
        }

        private void TBox_Result2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!FormIsInitialized) return;
            if (((TextBox)sender).Text != TBox_Result2_orig)
            {
                ((TextBox)sender).BorderBrush = Brushes.Orange;
                ((TextBox)sender).Foreground = Brushes.Orange;
            }
            else
            {
                ((TextBox)sender).BorderBrush = Brushes.Transparent;
                ((TextBox)sender).Foreground = Brushes.Black;
            }
        }
    }
}
