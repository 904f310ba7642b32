/*
 * Pushes the state of the device's six sensor channels into the main window and fills the detail
 * editor for the channel currently selected. DisplayAllData is the top-level refresh. It shows
 * concentrations, then runs DisplayUnitsAndFormula, which labels each channel and shows or hides
 * its chart line, then shows device info. Last it runs UpdateSelectedSensorData, which takes the
 * selected channel from device.Sensors and loads its register block through DisplaySensorData. It
 * then stores each editor box's text as that field's original text in SensorDataFields. Float
 * registers arrive as raw uint bit patterns and are reinterpreted by the static helpers before
 * formatting; indexes 0–5 of device.Sensors and mc.Series must exist.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using System.Runtime.Versioning;
using RalroMex;
using LiveCharts;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Collections.Concurrent;
using LiveCharts.Wpf;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;
using System.Windows.Controls.Primitives;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Windows.Markup;
using PrintDialog = System.Windows.Controls.PrintDialog;

namespace RalroMex
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Channel index 0..5 maps to the controls numbered 1..6. The first four blocks fill the
        /// unit labels, gas-type labels, scheme buttons and chart legend labels, and a disabled
        /// channel gets "--" in each, so no stale text stays from a previous device.
        /// </summary>
        private void DisplayUnitsAndFormula() //display gases formulas and units on sensor control buttons and chart control
        {
            // UnitsView is the display unit; the measurement unit is not used in the channel list.
            if (device.Sensors[0].IsEnabled)
Label_Ch1_Units.Content = device.Sensors[0].UnitsView;
            else
Label_Ch1_Units.Content = "--";
            if (device.Sensors[1].IsEnabled)
Label_Ch2_Units.Content = device.Sensors[1].UnitsView;
            else
Label_Ch2_Units.Content = "--";
            if (device.Sensors[2].IsEnabled)
Label_Ch3_Units.Content = device.Sensors[2].UnitsView;
            else
Label_Ch3_Units.Content = "--";
            if (device.Sensors[3].IsEnabled)
Label_Ch4_Units.Content = device.Sensors[3].UnitsView;
            else
Label_Ch4_Units.Content = "--";
            if (device.Sensors[4].IsEnabled)
Label_Ch5_Units.Content = device.Sensors[4].UnitsView;
            else
Label_Ch5_Units.Content = "--";
            if (device.Sensors[5].IsEnabled)
Label_Ch6_Units.Content = device.Sensors[5].UnitsView;
            else
Label_Ch6_Units.Content = "--";
            
            if (device.Sensors[0].IsEnabled)
Label_Ch1_GasType.Content = device.Sensors[0].GasFormula;
            else
Label_Ch1_GasType.Content = "--";
            if (device.Sensors[1].IsEnabled)
Label_Ch2_GasType.Content = device.Sensors[1].GasFormula;
            else
Label_Ch2_GasType.Content = "--";
            if (device.Sensors[2].IsEnabled)
Label_Ch3_GasType.Content = device.Sensors[2].GasFormula;
            else
Label_Ch3_GasType.Content = "--";
            if (device.Sensors[3].IsEnabled)
Label_Ch4_GasType.Content = device.Sensors[3].GasFormula;
            else
Label_Ch4_GasType.Content = "--";
            if (device.Sensors[4].IsEnabled)
Label_Ch5_GasType.Content = device.Sensors[4].GasFormula;
            else
Label_Ch5_GasType.Content = "--";
            if (device.Sensors[5].IsEnabled)
Label_Ch6_GasType.Content = device.Sensors[5].GasFormula;
            else
Label_Ch6_GasType.Content = "--";
           
                            
            // The scheme buttons are fixed by position (TC1, TC2, O2, EC1–EC3), but their text is
            // whatever gas formula the sensor at that index reports.
            if (device.Sensors[0].IsEnabled)
Btn_Scheme_SensorTC1.Content = device.Sensors[0].GasFormula;
            else
Btn_Scheme_SensorTC1.Content = "--";
            if (device.Sensors[1].IsEnabled)
Btn_Scheme_SensorTC2.Content = device.Sensors[1].GasFormula;
            else
Btn_Scheme_SensorTC2.Content = "--";
            if (device.Sensors[2].IsEnabled)
Btn_Scheme_SensorO2.Content = device.Sensors[2].GasFormula;
            else
Btn_Scheme_SensorO2.Content = "--";
            if (device.Sensors[3].IsEnabled)
Btn_Scheme_SensorEC1.Content = device.Sensors[3].GasFormula;
            else
Btn_Scheme_SensorEC1.Content = "--";
            if (device.Sensors[4].IsEnabled)
Btn_Scheme_SensorEC2.Content = device.Sensors[4].GasFormula;
            else
Btn_Scheme_SensorEC2.Content = "--";
            if (device.Sensors[5].IsEnabled)
Btn_Scheme_SensorEC3.Content = device.Sensors[5].GasFormula;
            else
Btn_Scheme_SensorEC3.Content = "--";


            if (device.Sensors[0].IsEnabled)
Label_LineVisible_1.Content = device.Sensors[0].GasFormula;
            else
Label_LineVisible_1.Content = "--";
            if (device.Sensors[1].IsEnabled)
Label_LineVisible_2.Content = device.Sensors[1].GasFormula;
            else
Label_LineVisible_2.Content = "--";
            if (device.Sensors[2].IsEnabled)
Label_LineVisible_3.Content = device.Sensors[2].GasFormula;
            else
Label_LineVisible_3.Content = "--";
            if (device.Sensors[3].IsEnabled)
Label_LineVisible_4.Content = device.Sensors[3].GasFormula;
            else
Label_LineVisible_4.Content = "--";
            if (device.Sensors[4].IsEnabled)
Label_LineVisible_5.Content = device.Sensors[4].GasFormula;
            else
Label_LineVisible_5.Content = "--";
            if (device.Sensors[5].IsEnabled)
Label_LineVisible_6.Content = device.Sensors[5].GasFormula;
            else
Label_LineVisible_6.Content = "--";


            // A disabled channel has its chart series hidden, its legend checkbox unchecked and
            // uncoloured, its line toggle locked and its scheme button switched to the inactive
            // style. FindResource throws if the style key is not found in the window's resource
            // lookup.
            if (!device.Sensors[0].IsEnabled)//ЕСЛИ КАНАЛ ВЫКЛЮЧЕН - ВЫКЛЮЧИТЬ ГРАФИК И ВЫКЛЮЧИТЬ КНОПКУ и СТИЛЬ КНОПКИ и ТОЛЬКО ТЕКСТ СТАВИТЬ "--"
            {
                ChBox_LineVisible_1.IsChecked = false;
                Btn_LineVisibleToggle_1.IsEnabled = false;
                Btn_Scheme_SensorTC1.Style = (Style)FindResource("ButtonStyleRoundNotActive");
                (mc.Series[0] as LineSeries).Visibility = Visibility.Hidden;
                ChBox_LineVisible_1.Background = Brushes.Transparent;
            }
            else
            {
                // Enabling re-checks the legend checkbox and shows the series, so every refresh
                // through this method resets a line the user had hidden by hand.
                ChBox_LineVisible_1.IsChecked = true; //ЕСЛИ КАНАЛ ВКЛЮЧЕН - ВКЛЮЧИТЬ ГРАФИК И ВКЛЮЧИТЬ КНОПКУ, ВЕРНУТЬ ЕМУ СТИЛЬ И ВЕРНУТЬ ЦВЕТ ЧЕКБОКСА
                Btn_LineVisibleToggle_1.IsEnabled = true;
                Btn_Scheme_SensorTC1.Style = (Style)FindResource("ButtonStyleRound");
                (mc.Series[0] as LineSeries).Visibility = Visibility.Visible;
                // The checkbox background takes the series stroke brush, so the legend colour
                // matches the line colour.
                ChBox_LineVisible_1.Background = (mc.Series[0] as LineSeries).Stroke;
            }


            // Channels 2–6 repeat the same pattern, each tied to its own series index and scheme
            // button.
            if (!device.Sensors[1].IsEnabled)
            {
                ChBox_LineVisible_2.IsChecked = false;
                Btn_LineVisibleToggle_2.IsEnabled = false;
                Btn_Scheme_SensorTC2.Style = (Style)FindResource("ButtonStyleRoundNotActive");
                (mc.Series[1] as LineSeries).Visibility = Visibility.Hidden;
                ChBox_LineVisible_2.Background = Brushes.Transparent;
            }
            else
            {
                ChBox_LineVisible_2.IsChecked = true;
                Btn_LineVisibleToggle_2.IsEnabled = true;
                Btn_Scheme_SensorTC2.Style = (Style)FindResource("ButtonStyleRound");
                (mc.Series[1] as LineSeries).Visibility = Visibility.Visible;
                ChBox_LineVisible_2.Background = (mc.Series[1] as LineSeries).Stroke;
            }

            if (!device.Sensors[2].IsEnabled)
            {
                ChBox_LineVisible_3.IsChecked = false;
                Btn_LineVisibleToggle_3.IsEnabled = false;
                Btn_Scheme_SensorO2.Style = (Style)FindResource("ButtonStyleRoundNotActive");
                (mc.Series[2] as LineSeries).Visibility = Visibility.Hidden;
                ChBox_LineVisible_3.Background = Brushes.Transparent;
            }
            else
            {
                ChBox_LineVisible_3.IsChecked = true;
                Btn_LineVisibleToggle_3.IsEnabled = true;
                Btn_Scheme_SensorO2.Style = (Style)FindResource("ButtonStyleRound");
                (mc.Series[2] as LineSeries).Visibility = Visibility.Visible;
                ChBox_LineVisible_3.Background = (mc.Series[2] as LineSeries).Stroke;
            }

            if (!device.Sensors[3].IsEnabled)
            {
                ChBox_LineVisible_4.IsChecked = false;
                Btn_LineVisibleToggle_4.IsEnabled = false;
                Btn_Scheme_SensorEC1.Style = (Style)FindResource("ButtonStyleRoundNotActive");
                (mc.Series[3] as LineSeries).Visibility = Visibility.Hidden;
                ChBox_LineVisible_4.Background = Brushes.Transparent;
            }
            else
            {
                ChBox_LineVisible_4.IsChecked = true;
                Btn_LineVisibleToggle_4.IsEnabled = true;
                Btn_Scheme_SensorEC1.Style = (Style)FindResource("ButtonStyleRound");
                (mc.Series[3] as LineSeries).Visibility = Visibility.Visible;
                ChBox_LineVisible_4.Background = (mc.Series[3] as LineSeries).Stroke;
            }

            if (!device.Sensors[4].IsEnabled)
            {
                ChBox_LineVisible_5.IsChecked = false;
                Btn_LineVisibleToggle_5.IsEnabled = false;
                Btn_Scheme_SensorEC2.Style = (Style)FindResource("ButtonStyleRoundNotActive");
                (mc.Series[4] as LineSeries).Visibility = Visibility.Hidden;
                ChBox_LineVisible_5.Background = Brushes.Transparent;
            }
            else
            {
                ChBox_LineVisible_5.IsChecked = true;
                Btn_LineVisibleToggle_5.IsEnabled = true;
                Btn_Scheme_SensorEC2.Style = (Style)FindResource("ButtonStyleRound");
                (mc.Series[4] as LineSeries).Visibility = Visibility.Visible;
                ChBox_LineVisible_5.Background = (mc.Series[4] as LineSeries).Stroke;
            }

            // Channel 6 pairs Sensors[5] with mc.Series[5] and the EC3 scheme button.
            if (!device.Sensors[5].IsEnabled)
            {
                ChBox_LineVisible_6.IsChecked = false;
                Btn_LineVisibleToggle_6.IsEnabled = false;
                Btn_Scheme_SensorEC3.Style = (Style)FindResource("ButtonStyleRoundNotActive");
                (mc.Series[5] as LineSeries).Visibility = Visibility.Hidden;
                ChBox_LineVisible_6.Background = Brushes.Transparent;
            }
            else
            {
                ChBox_LineVisible_6.IsChecked = true;
                Btn_LineVisibleToggle_6.IsEnabled = true;
                Btn_Scheme_SensorEC3.Style = (Style)FindResource("ButtonStyleRound");
                (mc.Series[5] as LineSeries).Visibility = Visibility.Visible;
                ChBox_LineVisible_6.Background = (mc.Series[5] as LineSeries).Stroke;
            }
            
            // Whatever these branches write is replaced by the DisplayADCValues call at the end of
            // this method. As a result, a disabled channel 1 ends with both Z and S labels empty,
            // not "--".
            if (device.Sensors[0].IsEnabled) //Ch1
            {
                Label_Z1.Content = "Z: " + device.Sensors[0].Registers.adc_zero;
                Label_S1.Content = "S: " + device.Sensors[0].Registers.adc_span;
            }
            else
            {
                Label_S1.Content = "--";
                Label_S1.Content = "--";
            }

            DisplayADCValues();
        }        
        
        /// <summary>
        /// Shows the raw adc_zero and adc_span register values, unscaled and prefixed with "Z: "
        /// and "S: ". Disabled channels get empty text. UpdateSelectedSensorData also calls this,
        /// so the labels refresh when only the selection changes.
        /// </summary>
        private void DisplayADCValues()//вывести только z и s для вольтметров в списке каналов СЛЕВА
        {
            Label_Z1.Content = device.Sensors[0].IsEnabled ? "Z: " + device.Sensors[0].Registers.adc_zero : ""; //Ch1
            Label_S1.Content = device.Sensors[0].IsEnabled ? "S: " + device.Sensors[0].Registers.adc_span : "";

            Label_Z2.Content = device.Sensors[1].IsEnabled ? "Z: " + device.Sensors[1].Registers.adc_zero : ""; //Ch2
            Label_S2.Content = device.Sensors[1].IsEnabled ? "S: " + device.Sensors[1].Registers.adc_span : "";

            Label_Z3.Content = device.Sensors[2].IsEnabled ? "Z: " + device.Sensors[2].Registers.adc_zero : ""; //Ch3
            Label_S3.Content = device.Sensors[2].IsEnabled ? "S: " + device.Sensors[2].Registers.adc_span : "";

            Label_Z4.Content = device.Sensors[3].IsEnabled ? "Z: " + device.Sensors[3].Registers.adc_zero : ""; //Ch4
            Label_S4.Content = device.Sensors[3].IsEnabled ? "S: " + device.Sensors[3].Registers.adc_span : "";

            Label_Z5.Content = device.Sensors[4].IsEnabled ? "Z: " + device.Sensors[4].Registers.adc_zero : ""; //Ch5
            Label_S5.Content = device.Sensors[4].IsEnabled ? "S: " + device.Sensors[4].Registers.adc_span : "";

            Label_Z6.Content = device.Sensors[5].IsEnabled ? "Z: " + device.Sensors[5].Registers.adc_zero : ""; //Ch6
            Label_S6.Content = device.Sensors[5].IsEnabled ? "S: " + device.Sensors[5].Registers.adc_span : "";
        }

        /// <summary>
        /// Order matters. DisplayUnitsAndFormula sets chart-line visibility, and
        /// UpdateSelectedSensorData must run after the editor is filled, because it captures the
        /// loaded texts as the fields' original values.
        /// </summary>
        private void DisplayAllData() //отобразить все данные
        {
            DispayConcentration();
            DisplayUnitsAndFormula();
            DisplayDeviceInfo();

            UpdateSelectedSensorData();
        }


        /// <summary>
        /// Reinterprets the 32 bits as an IEEE-754 single instead of converting the number:
        /// 0x3F800000 gives 1.0f, whereas a numeric cast would give 1065353216. GetBytes and
        /// ToSingle both use machine byte order, so the pattern round-trips unchanged.
        /// </summary>
        public static float Uint32ToFloat(uint val_32)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(val_32), 0);
        }
        /// <summary>
        /// Decodes the bits as a single and then widens the result to double, so precision stays at
        /// float level. For example, 0x3DCCCCCD yields 0.1f, which widens to about
        /// 0.100000001490116.
        /// </summary>
        public static double Uint32ToDouble(uint val_32)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(val_32), 0);
        }
        /// <summary>
        /// Inverse of Uint32ToFloat: it returns the register bit pattern for a float, so 1.0f gives
        /// 0x3F800000.
        /// </summary>
        public static uint FloatToUint32(float val_float)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(val_float), 0);
        }
        
        /// <summary>
        /// Combo boxes are selected directly by the numeric code stored in the register, so the
        /// item order in each list must match the device's code numbering. A code at or past the
        /// item count shows "--" instead, and the catch falls back to "--" if the index assignment
        /// throws.
        /// </summary>
        private void DisplaySensorData(ref IXRIVIO_426.Registers_Sensor Sensor)
        {
            if (Sensor.Type >= Cbox_SensorType.Items.Count)//если приборный код больше чем длина списка
                Cbox_SensorType.Text = "--";
            else
                try
                {
                    Cbox_SensorType.SelectedIndex = Sensor.Type;
                }
                catch { Cbox_SensorType.Text = "--"; }



            if (Sensor.units_meas >= Cbox_SensorUnitsMeas.Items.Count)//если приборный код больше чем длина списка
                Cbox_SensorUnitsMeas.Text = "--";
            else
                try
                {
                    Cbox_SensorUnitsMeas.SelectedIndex = Sensor.units_meas;
                }
                catch { Cbox_SensorUnitsMeas.Text = "--"; }



            if (Sensor.units_view >= Cbox_SensorUnitsView.Items.Count)//если приборный код больше чем длина списка
                Cbox_SensorUnitsView.Text = "--";
            else
                try
                {
                    Cbox_SensorUnitsView.SelectedIndex = Sensor.units_view;
                }
                catch { Cbox_SensorUnitsView.Text = "--"; }

            if (Sensor.discr_view >= Cbox_SensorDiscrView.Items.Count)//если приборный код больше чем длина списка
                Cbox_SensorDiscrView.Text = "--";
            else
                try
                {
                    Cbox_SensorDiscrView.SelectedIndex = Sensor.discr_view;
                }
                catch { Cbox_SensorDiscrView.Text = "--"; }



            if (Sensor.discr_meas >= Cbox_SensorDiscrMeas.Items.Count)//если приборный код больше чем длина списка
                Cbox_SensorDiscrMeas.Text = "--";
            else
                try
                {
                    Cbox_SensorDiscrMeas.SelectedIndex = Sensor.discr_meas;
                }
                catch { Cbox_SensorDiscrMeas.Text = "--"; }

            TBox_ADC_Zero.Text = Convert.ToString(Sensor.adc_zero);
            TBox_ADC_Span.Text = Convert.ToString(Sensor.adc_span);
            // gain is stored as a value, not an index, so it is looked up in gain_arr, whose order
            // must match the gain combo items. A value not in the array selects item 0 instead of
            // leaving the box blank.
            int indx = Array.IndexOf(gain_arr, Sensor.gain);
            Cbox_SensorGain.SelectedIndex = indx == -1 ? 0 : indx;

            // discr_view sets the decimal places for dead zone, limits, hysteresis, Delta and ex.
            // A value of 2 picks "{0:0.00}", so 12.5 shows as "12.50", and any code above 3 falls
            // back to whole numbers.
            string viewFrm;
            switch (Sensor.discr_view)
            {
                case 0:
                    viewFrm = "{0:0}";
                    break;
                case 1:
                    viewFrm = "{0:0.0}";
                    break;
                case 2:
                    viewFrm = "{0:0.00}";
                    break;
                case 3:
                    viewFrm = "{0:0.000}";
                    break;
                default:
                    viewFrm = "{0:0}";
                    break;
            }

            // discr_meas does the same for Range and calibration concentration, so those fields
            // can show a different precision from the thresholds.
            string measFrm;//Форматная строка для локальных значений концентрации

            switch (Sensor.discr_meas)//В зависимости от требуемой разрядности
            {
                case 0:
                    measFrm = "{0:0}";
                    break;

                case 1:
                    measFrm = "{0:0.0}";
                    break;

                case 2:
                    measFrm = "{0:0.00}";
                    break;

                case 3:
                    measFrm = "{0:0.000}";
                    break;

                default:
                    measFrm = "{0:0}";
                    break;
            }


            // Replace turns the comma decimal separator of comma cultures into a dot, so 1.5
            // formatted as "1,5" under ru-RU displays as "1.5". Molar mass always uses three
            // decimals, regardless of the discr settings.
            TBox_MolarMass.Text = string.Format("{0:0.000}", Uint32ToFloat(Sensor.MolarMass)).Replace(',', '.');
            TBox_Range.Text = string.Format(measFrm, Uint32ToFloat(Sensor.Range)).Replace(',', '.');
            TBox_CalibConc.Text = string.Format(measFrm, Uint32ToFloat(Sensor.calibConc)).Replace(',', '.');
            TBox_DeadZone.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.DeadZone)).Replace(',', '.');
            TBox_Limit_1.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.Limit_1)).Replace(',', '.');
            TBox_Limit_2.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.Limit_2)).Replace(',', '.');
            TBox_Limit_3.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.Limit_3)).Replace(',', '.');

            TBox_Hysteresis_1.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.Hysteresis_1)).Replace(',', '.');
            TBox_Hysteresis_2.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.Hysteresis_2)).Replace(',', '.');
            TBox_Hysteresis_3.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.Hysteresis_3)).Replace(',', '.');
            // Signaling words are shown as four uppercase hex digits with a 0x prefix, for example
            // 17 becomes "0x0011".
            TBox_Alarm_1.Text = string.Format("0x{0:X4}", Sensor.Signaling_1);
            TBox_Alarm_2.Text = string.Format("0x{0:X4}", Sensor.Signaling_2);
            TBox_Alarm_3.Text = string.Format("0x{0:X4}", Sensor.Signaling_3);
            
            TBox_WarmUpTime.Text = Sensor.Time_Warming.ToString();
            TBox_CalibPeriod.Text = Sensor.CalibPeriod.ToString();
            // CalibDate holds seconds since the Unix epoch. In a custom .NET date format, "/" is
            // the culture's date separator, so under ru-RU the text reads like 05.03.24.
            TBox_CalibDate.Text = CastingHelper.FromUnixTimeSeconds(Sensor.CalibDate).ToString("dd/MM/yy");

            TBox_Delta.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.Delta)).Replace(',', '.');

            TBox_Ex.Text = string.Format(viewFrm, Uint32ToFloat(Sensor.ex)).Replace(',', '.');

            TBox_DeltaPeriod.Text = Sensor.DeltaPeriod.ToString();

            TBox_MesPID.Text = Sensor.Mes_PID.ToString();
            TBox_PerPID.Text = Sensor.Per_PID.ToString();
            TBox_TH_TC.Text = Sensor.TH_TC.ToString();

            // Bit 0 of each Signaling word sets the trigger direction: set shows "<", clear shows
            // ">". This matches the below/above line in the tooltips set further down.
            if ((Sensor.Signaling_1 & 0b0000000000000001) > 0)
            {
                Btn_Lim1_Sign.Content = "<"; 
            }
            else
            {
                Btn_Lim1_Sign.Content = ">";
            }

            if ((Sensor.Signaling_2 & 0b0000000000000001) > 0)
            {
                Btn_Lim2_Sign.Content = "<";
            }
            else
            {
                Btn_Lim2_Sign.Content = ">";
            }

            if ((Sensor.Signaling_3 & 0b0000000000000001) > 0)
            {
                Btn_Lim3_Sign.Content = "<";
            }
            else
            {
                Btn_Lim3_Sign.Content = ">";
            }



            // The gas formula is held in ten separate char fields. Trim('\0') strips NUL padding
            // from both ends, so a shorter formula displays without it; spaces are kept.
            char[] arr = new char[] { Sensor.GasFormula_0, Sensor.GasFormula_1, Sensor.GasFormula_2, Sensor.GasFormula_3,
            Sensor.GasFormula_4, Sensor.GasFormula_5, Sensor.GasFormula_6, Sensor.GasFormula_7, Sensor.GasFormula_8, Sensor.GasFormula_9 };
            TBox_GasFormula.Text = new string(arr).Trim('\0');

            // The test reads the combo box state just set above, not the raw units_view register.
            // So when units_view is out of range, the branch depends on whatever index the box
            // already had.
            if (Cbox_SensorUnitsView.SelectedIndex == 0)
            {
                Label_Units_Ex.Content = "";
                for (int i = 0; i < Labels_units.Length; i++) Labels_units[i].Content = "";
            }
            else
            {
                // Label_UnitsRange and Label_UnitsCalibConc are set only in this branch, so when
                // index 0 is selected they keep their previous text.
                Label_Units_Ex.Content = Cbox_SensorUnitsMeas.Text;
                for (int i = 0; i < Labels_units.Length; i++) Labels_units[i].Content = Cbox_SensorUnitsView.Text;
                Label_UnitsRange.Content = Cbox_SensorUnitsMeas.Text;
                Label_UnitsCalibConc.Content = Cbox_SensorUnitsMeas.Text;
            }


            // Tooltips are built from SelectedSensor.Registers, not from the Sensor argument. When
            // called from UpdateSelectedSensorData, both refer to the same selected sensor's
            // registers.
            SetTooltipSig(TBox_Alarm_1, SelectedSensor.Registers.Signaling_1);
            SetTooltipSig(TBox_Alarm_2, SelectedSensor.Registers.Signaling_2);
            SetTooltipSig(TBox_Alarm_3, SelectedSensor.Registers.Signaling_3);

        }
        /// <summary>
        /// Устанавливает подсказку на текстбокс порогов
        /// </summary>
        private void SetTooltipSig(TextBox tBox, ushort sigValue)
        {
            // Builds one line per flag, separated by '\r'. Bit 0x0001 sets the direction (set
            // means below the threshold), and set bits 0x0010, 0x0020 and 0x0080 mean light,
            // vibration and sound are off. For example, 0x0011 reads: below threshold, light off,
            // vibration on, sound on.
            string toolTipText = "";
            if ((sigValue & 0x0001) == 0x0001)
            {
                toolTipText += "Срабатывание:\tНИЖЕ порога\r";
            }
            else
            {
                toolTipText += "Срабатывание:\tВЫШЕ порога\r";
            }
            // The tab counts differ per line so that the values line up in the tooltip.
            if ((sigValue & 0x0010) == 0x0010)
            {
                toolTipText += "Свет:\t\t\tоткл. \r";
            }
            else
            {
                toolTipText += "Свет:\t\t\tвкл.\r";
            }
            if ((sigValue & 0x0020) == 0x0020)
            {
                toolTipText += "Вибрация:\t\tоткл. \r";
            }
            else
            {
                toolTipText += "Вибрация:\t\tвкл.\r";
            }
            if ((sigValue & 0x0080) == 0x0080)
            {
                toolTipText += "Звук:\t\t\tоткл. \r";
            }
            else
            {
                toolTipText += "Звук:\t\t\tвкл.\r";
            }
            // Bit 0x0040 is tested after 0x0080 and has no else branch, so its line appears last
            // and only when the bit is set.
            if ((sigValue & 0x0040) == 0x0040)
            {
                toolTipText += "Выключить при снижении 1 порога (??)";
            }
            tBox.ToolTip = toolTipText;
        }


        /// <summary>
        /// SelectedSensorNumber is cast to int and indexes device.Sensors directly, so a value
        /// outside the list throws. The editor is filled before the loop below, so the stored
        /// original texts are the values just loaded from the registers.
        /// </summary>
        private void UpdateSelectedSensorData()
        {
            SelectedSensor = device.Sensors[(int)SelectedSensorNumber];
            DisplayADCValues();
            DisplaySensorData(ref SelectedSensor.Registers);
            RemoveSelection();

            for (int i = 0; i < SensorDataFields.Count; i++)
            {
                // Each element is read into a local, changed and stored back at the same index.
                // Keep the write-back, since it is what places the updated element in the list.
                SensorDataField tmp = SensorDataFields[i];

                // Records the text just loaded into the field's box as its original text, taken
                // after DisplaySensorData has refreshed every editor field.
                tmp.tBox.originalText = SensorDataFields[i].tBox.tBoxInstance.Text;

                SensorDataFields[i] = tmp;
            }
        }
    }
}
