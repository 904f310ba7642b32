/*
 * Runs the connection lifecycle of the main window. GetInfo reads the device ID, the device info
 * and six sensor channels behind a progress overlay. On success it applies the device's access
 * level, switches the controls to their connected look and starts a background thread running
 * GetDynamicValues. That loop polls the device at a fixed period, keeps the TX, RX and ERR
 * counters, and sends each result to the UI through the Dispatcher. ComponentsEnabled toggles the
 * controls between the disconnected and connected looks. SetAccessLevel sets the access colours
 * and decides which sensor fields are shown and which are marked locked. The polling thread and
 * the dispatched UI code share the device object, the counters and ReadDynamicDataError.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LiveCharts.Wpf;
using RalroMex.classes;

namespace RalroMex
{
	/// <summary>
	/// Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Управление состоянием кнопок, чекбоксов, видимостью элементов и т.д.
		/// </summary>
		/// <param name="Mode">0 - отключен, 1 - подключен</param>
		private void ComponentsEnabled(int Mode)
		{
			// Mode 0 gives the disconnected look and mode 1 the connected look; any other value
			// matches no case and changes nothing.
			switch (Mode)
			{
				// ОТКЛЮЧЕН
				case 0:
					{
						// | Cвязь с устройством |
						// кнопка подключения/отключения
						Btn_connect.Content = FindResource("Disconnect_img");
						Btn_connect.ToolTip = "Подключить";
						// выпадающий список постов
						Cbox_ports.IsEnabled = true;
						// While disconnected, all device-facing grids are locked. Only the port
						// list, the address field and the adapter-name button stay usable, so the
						// user can set up a new connection.
						Grid_DeviceDisplay.IsEnabled = false;
						Grid_DeviceInfo.IsEnabled = false;
						Grid_SensorData.IsEnabled = false;
						Grid_Buttons.IsEnabled = false;
						Grid_ServiceModeOn.IsEnabled = false;
						Btn_UpdateSW.IsEnabled = false;
						Label_ProgStatus.Content = "Нет подключения";
						Label_ProgStatus.Style = (Style)FindResource("LabelStatus");
						// текстовое поле адреса устройства
						TBox_DevAddr.IsEnabled = true;
						Label_DevAddr.IsEnabled = true;

						// | График |
						Grid_ChartButtons.IsEnabled = false;
						Grid_ChartRange.IsEnabled = false;
						// The no-connection label is hidden on a plain disconnect; only the
						// polling loop shows it, after a failed read.
						Label_NoConnection.Visibility = Visibility.Hidden;
						// The chart itself stays enabled; its six series are only recoloured below
						// with the disabled stroke and fill brushes.
						Chart.IsEnabled = true;
						X_Sep.IsEnabled = true;
						Y_Sep.IsEnabled = true;
						((LineSeries)mc.Series[0]).Stroke = (Brush)FindResource("Chart.Stroke.Disabled");
						((LineSeries)mc.Series[1]).Stroke = (Brush)FindResource("Chart.Stroke.Disabled");
						((LineSeries)mc.Series[2]).Stroke = (Brush)FindResource("Chart.Stroke.Disabled");
						((LineSeries)mc.Series[3]).Stroke = (Brush)FindResource("Chart.Stroke.Disabled");
						((LineSeries)mc.Series[4]).Stroke = (Brush)FindResource("Chart.Stroke.Disabled");
						((LineSeries)mc.Series[5]).Stroke = (Brush)FindResource("Chart.Stroke.Disabled");
						((LineSeries)mc.Series[0]).Fill = (Brush)FindResource("Chart.Fill.Disabled");
						((LineSeries)mc.Series[1]).Fill = (Brush)FindResource("Chart.Fill.Disabled");
						((LineSeries)mc.Series[2]).Fill = (Brush)FindResource("Chart.Fill.Disabled");
						((LineSeries)mc.Series[3]).Fill = (Brush)FindResource("Chart.Fill.Disabled");
						((LineSeries)mc.Series[4]).Fill = (Brush)FindResource("Chart.Fill.Disabled");
						((LineSeries)mc.Series[5]).Fill = (Brush)FindResource("Chart.Fill.Disabled");
						((LineSeries)mc.Series[0]).IsEnabled = false;
						((LineSeries)mc.Series[0]).IsEnabled = false;
						((LineSeries)mc.Series[0]).IsEnabled = false;
						((LineSeries)mc.Series[0]).IsEnabled = false;
						((LineSeries)mc.Series[0]).IsEnabled = false;

						// | Отображение прибора |
						Btn_Channel_1.Style = (Style)FindResource("ButtonStyle2");
						Btn_Channel_2.Style = (Style)FindResource("ButtonStyle2");
						Btn_Channel_3.Style = (Style)FindResource("ButtonStyle2");
						Btn_Channel_4.Style = (Style)FindResource("ButtonStyle2");
						Btn_Channel_5.Style = (Style)FindResource("ButtonStyle2");
						Btn_Channel_6.Style = (Style)FindResource("ButtonStyle2");
						Grid_Scheme.Visibility = Visibility.Hidden;
						Img_PG_TOP.Visibility = Visibility.Hidden;
						Img_PG_CAP.Visibility = Visibility.Visible;
						Grid_Scheme.IsEnabled = false;
						Btn_Scheme_SensorTC1.Style = (Style)FindResource("ButtonStyleRound");
						Btn_Scheme_SensorTC2.Style = (Style)FindResource("ButtonStyleRound");
						Btn_Scheme_SensorO2.Style = (Style)FindResource("ButtonStyleRound");
						Btn_Scheme_SensorEC1.Style = (Style)FindResource("ButtonStyleRound");
						Btn_Scheme_SensorEC2.Style = (Style)FindResource("ButtonStyleRound");
						Btn_Scheme_SensorEC3.Style = (Style)FindResource("ButtonStyleRound");
						// Access colours return to the neutral look, but the label text is left as
						// it was; SetAccessLevel is what writes that text.
						Grid_ServiceModeOn.Background = Brushes.Transparent;
						Label_AccessLevel.Foreground = (Brush)FindResource("Theme.FontColor.Disabled");
						Border_SensorInfo.BorderBrush = Brushes.Transparent;
						PrBar_Charge.BorderBrush = (Brush)FindResource("Theme.FontColor.Disabled");
						PrBar_Charge.Foreground = (Brush)FindResource("Theme.FontColor.Disabled");

						// The adapter name can be edited only in this state; the connected branch
						// disables the button again.
						Btn_ChangeAdapterName.IsEnabled = true;
						break;
					}
				// ПОДКЛЮЧЕН
				case 1:
					{
						// | Cвязь с устройством |
						// кнопка подключения/отключения
						Btn_connect.Content = FindResource("Connect_img");
						Btn_connect.ToolTip = "Отключить";
						Grid_DeviceDisplay.IsEnabled = true;
						Grid_DeviceInfo.IsEnabled = true;
						Grid_SensorData.IsEnabled = true;
						Grid_Buttons.IsEnabled = true;
						Grid_ServiceModeOn.IsEnabled = true;
						Btn_UpdateSW.IsEnabled = true;
						Label_ProgStatus.Content = "Устройство подключено";
						Label_ProgStatus.Style = (Style)FindResource("LabelStatus");
						// выпадающий список постов
						Cbox_ports.IsEnabled = false;
						// текстовое поле адреса устройства
						TBox_DevAddr.IsEnabled = false;
						Label_DevAddr.IsEnabled = false;
						// Grid_Status is enabled only in this branch; the disconnected branch
						// leaves it as it is.
						Grid_Status.IsEnabled = true;

						// | График |
						Grid_ChartButtons.IsEnabled = true;
						Grid_ChartRange.IsEnabled = true;
						// A visibility checkbox gets its channel colour only when checked; an
						// unchecked box keeps its current background.
						if (ChBox_LineVisible_1.IsChecked == true)
						{
							ChBox_LineVisible_1.Background = (Brush)FindResource("Chart.Stroke.Channel_1");
						}
						if (ChBox_LineVisible_2.IsChecked == true)
						{
							ChBox_LineVisible_2.Background = (Brush)FindResource("Chart.Stroke.Channel_2");
						}
						if (ChBox_LineVisible_3.IsChecked == true)
						{
							ChBox_LineVisible_3.Background = (Brush)FindResource("Chart.Stroke.Channel_3");
						}
						if (ChBox_LineVisible_4.IsChecked == true)
						{
							ChBox_LineVisible_4.Background = (Brush)FindResource("Chart.Stroke.Channel_4");
						}
						if (ChBox_LineVisible_5.IsChecked == true)
						{
							ChBox_LineVisible_5.Background = (Brush)FindResource("Chart.Stroke.Channel_5");
						}
						if (ChBox_LineVisible_6.IsChecked == true)
						{
							ChBox_LineVisible_6.Background = (Brush)FindResource("Chart.Stroke.Channel_6");
						}
						// Series 0 to 5 receive the brushes of channels 1 to 6, so the index order
						// of mc.Series has to match the channel order.
						Chart.IsEnabled = true;
						X_Sep.IsEnabled = true;
						Y_Sep.IsEnabled = true;
						((LineSeries)mc.Series[0]).Stroke = (Brush)FindResource("Chart.Stroke.Channel_1");
						((LineSeries)mc.Series[1]).Stroke = (Brush)FindResource("Chart.Stroke.Channel_2");
						((LineSeries)mc.Series[2]).Stroke = (Brush)FindResource("Chart.Stroke.Channel_3");
						((LineSeries)mc.Series[3]).Stroke = (Brush)FindResource("Chart.Stroke.Channel_4");
						((LineSeries)mc.Series[4]).Stroke = (Brush)FindResource("Chart.Stroke.Channel_5");
						((LineSeries)mc.Series[5]).Stroke = (Brush)FindResource("Chart.Stroke.Channel_6");
						((LineSeries)mc.Series[0]).Fill = (Brush)FindResource("Chart.Fill.Channel_1");
						((LineSeries)mc.Series[1]).Fill = (Brush)FindResource("Chart.Fill.Channel_2");
						((LineSeries)mc.Series[2]).Fill = (Brush)FindResource("Chart.Fill.Channel_3");
						((LineSeries)mc.Series[3]).Fill = (Brush)FindResource("Chart.Fill.Channel_4");
						((LineSeries)mc.Series[4]).Fill = (Brush)FindResource("Chart.Fill.Channel_5");
						((LineSeries)mc.Series[5]).Fill = (Brush)FindResource("Chart.Fill.Channel_6");

						// | Отображение прибора |
						Grid_Scheme.Visibility = Visibility.Visible;
						Img_PG_TOP.Visibility = Visibility.Visible;
						Img_PG_CAP.Visibility = Visibility.Hidden;
						Grid_Scheme.IsEnabled = true;
						Border_SensorInfo.BorderBrush = (Brush)FindResource("Theme.DetailsColorLightBlue");
						PrBar_Charge.BorderBrush = (Brush)FindResource("Theme.DetailsColorGreen");
						PrBar_Charge.Foreground = (Brush)FindResource("Theme.DetailsColorGreen");
						// Only Admin and Service are recoloured here. For any other level, the
						// colours set earlier by SetAccessLevel stay, which is why GetInfo calls
						// SetAccessLevel before ComponentsEnabled(1).
						if (accessLevel == IXRIVIO_426.AccessLevels._Admin)
						{
							Grid_ServiceModeOn.Background = (Brush)FindResource("Theme.DetailsColorOrange");
							Label_AccessLevel.Foreground = (Brush)FindResource("Theme.DetailsColorOrange");
							Label_AccessLevel.Content = "Уровень доступа: Администратор";
						}
						if (accessLevel == IXRIVIO_426.AccessLevels._Service)
						{
							Grid_ServiceModeOn.Background = (Brush)FindResource("Theme.DetailsColorRedOrange");
							Label_AccessLevel.Foreground = (Brush)FindResource("Theme.DetailsColorRedOrange");
							Label_AccessLevel.Content = "Уровень доступа: Сервис";
						}

						Btn_ChangeAdapterName.IsEnabled = false;
						break;
					}
			}
		}

		/// <summary>
		/// Установка уровня доступа: подпись, цвет сервисного меню, видимость и блокировка полей сенсора
		/// </summary>
		private void SetAccessLevel(IXRIVIO_426.AccessLevels level)
		{
			// Factory mode survives only when the passed level is at or above _Service; a lower
			// level clears the flag, and this method never sets it again.
			if (level < IXRIVIO_426.AccessLevels._Service) FactoryModeOn = false;
			// With FactoryModeOn set, the stored level becomes _Factory whatever was passed, e.g.
			// _Service in factory mode is stored as _Factory.
			accessLevel = FactoryModeOn ? IXRIVIO_426.AccessLevels._Factory : level;
			switch (accessLevel)
			{
				case IXRIVIO_426.AccessLevels._Admin:
					Grid_ServiceModeOn.Background = (Brush)FindResource("Theme.DetailsColorOrange");
					Label_AccessLevel.Foreground = (Brush)FindResource("Theme.DetailsColorOrange");
					Label_AccessLevel.Content = "Уровень доступа: Администратор";
					break;
				// Service and factory share one colour scheme; only the label text, chosen by
				// FactoryModeOn, tells them apart.
				case IXRIVIO_426.AccessLevels._Service:
				case IXRIVIO_426.AccessLevels._Factory:
					Grid_ServiceModeOn.Background = (Brush)FindResource("Theme.DetailsColorRedOrange");
					Label_AccessLevel.Foreground = (Brush)FindResource("Theme.DetailsColorRedOrange");
					Label_AccessLevel.Content = FactoryModeOn ? "Уровень доступа: Завод" : "Уровень доступа: Сервис";
					break;
				// Every other level is shown with the neutral colours and the user label.
				default:
					Grid_ServiceModeOn.Background = Brushes.Transparent;
					Label_AccessLevel.Foreground = (Brush)FindResource("Theme.FontColor.Disabled");
					Label_AccessLevel.Content = "Уровень доступа: Пользователь";
					break;
			}
			// Collapsed rather than Hidden, so the factory buttons take no layout space outside
			// factory mode.
			Btn_SaveFactorySettings.Visibility = FactoryModeOn ? Visibility.Visible : Visibility.Collapsed;
			Btn_ResetToFactorySettings.Visibility = FactoryModeOn ? Visibility.Visible : Visibility.Collapsed;

			// row and column start at 1 and 0 and are passed by reference, so whatever
			// SensorDataField_Show does to them carries over to the next shown field; collapsed
			// fields leave them untouched.
			int row = 1, column = 0;
			foreach (SensorDataField field in SensorDataFields)
			{
				// A field is shown when the stored level is at or above its read level, so these
				// comparisons treat the enum's numeric order as the order of privilege.
				if (accessLevel >= field.accessLevel)
					SensorDataField_Show(field, ref row, ref column);
				else
					field.gridInstance.Visibility = Visibility.Collapsed;
				// Separately from visibility, the lock marker is hidden once the level also
				// reaches the field's write level and shown otherwise, so a shown field can still
				// carry a lock.
				field.gridInstanceLock.Visibility = accessLevel >= field.accessLevel_write ? Visibility.Hidden : Visibility.Visible;
			}
		}

		/// <summary>
		/// Runs on the thread started at the end of GetInfo; nothing inside the loop ever ends it.
		/// </summary>
		public void GetDynamicValues()
		{
			/* Прием даннных осуществляется в отдельном потоке
			       для устранения рассинхронизации периодов опроса устройства и работы графика. */
			while (true)
			{
				// In demo mode no read is made, DelayTime stays 0, the full period is slept and
				// ReadDynamicDataError keeps its last value.
				int DelayTime = 0;
				if (!DemoMode) // стандартный режим
				{
					// The read time is subtracted from the sleep so one pass lasts about
					// Poll_Period_ms: with a 500 ms period and a 120 ms read, the thread sleeps
					// 380 ms.
					stopWatch.Reset();
					stopWatch.Start();
					ReadDynamicDataError = device.Read_DynamicValues();
					stopWatch.Stop();
					DelayTime = (int)stopWatch.ElapsedMilliseconds;
					// Clamping keeps the sleep argument at zero or above. A 700 ms read with a 500
					// ms period gives Thread.Sleep(0), where a negative value other than -1 would
					// make Thread.Sleep throw.
					if (DelayTime > Poll_Period_ms)
					{
						DelayTime = Poll_Period_ms;
					}
				}
				Thread.Sleep(Poll_Period_ms - DelayTime);

				// A successful read, or any pass in demo mode, counts as one frame sent and one
				// received.
				if ((ReadDynamicDataError == 0) || DemoMode)
				{
					TX_counter++;
					RX_counter++;
					// Dispatcher.Invoke blocks the polling thread until the UI work is done. The
					// dot fades in over 0.4 s and, with AutoReverse, back out, so each blink lasts
					// 0.8 s.
					Dispatcher.Invoke(() =>
					{
						Connected_Dot_0.Height = 10;
						Connected_Dot_0.Width = 10;
						Connected_Dot_0.Fill = (Brush)FindResource("Theme.DetailsColorGreen");
						DoubleAnimation opacityAnimation = new DoubleAnimation(0d, 1d, TimeSpan.FromSeconds(0.4))
						{ AutoReverse = true };
						Connected_Dot_0.BeginAnimation(OpacityProperty, opacityAnimation);

						Label_ProgStatus.Content = "Устройство подключено";
						Label_ProgStatus.Style = (Style)FindResource("LabelStatus");

						Label_NoConnection.Visibility = Visibility.Hidden;
					});
				}
				else
				{
					ER_counter++;
					// Every failure adds to ERR; TX rises too unless the error code is ERR_TX, so
					// such a failure is not counted as a transmission.
					if (ReadDynamicDataError != IXRIVIO_426.ERR_TX)
					{
						TX_counter++;
					}
				}
				// Runs on every pass, success or not: it refreshes the counter labels and calls
				// UpdateDynamicData. A nonzero error code switches the status to lost connection
				// and shows the no-connection label.
				Dispatcher.Invoke(() =>
				{
					Label_TX.Content = $"TX: {TX_counter}";
					Label_RX.Content = $"RX: {RX_counter}";
					Label_ERR.Content = $"ERR: {ER_counter}";

					if (ReadDynamicDataError != 0)
					{
						Label_ProgStatus.Content = "Потеряна связь с устройством";
						Label_ProgStatus.Style = (Style)FindResource("LabelError");
						Label_NoConnection.Visibility = Visibility.Visible;
					}

					UpdateDynamicData();
				});
				// Masks bit 11 (value 2048) of BitState. When it is set,
				// UpdateSensorSettingsMenuTask is called directly from the polling thread, not
				// through the Dispatcher, after the UI update above has finished.
				if ((device.DynamicValues.BitState & 0b1000_0000_0000) > 0)
				{
					UpdateSensorSettingsMenuTask();
				}
			}
		}

		/// <summary>
		/// UI steps go through Dispatcher.Invoke, which waits for them to finish, so each progress
		/// text is on screen before the matching device read starts.
		/// </summary>
		private void GetInfo()
		{
			Dispatcher.Invoke(() =>
			{
				TextBlock_Reading.Text = "Чтение ID";
				ProgressBar_Connecting.Value = 0;
				ProgressBar_Connecting.Visibility = Visibility.Visible;
				Grid_BlackOut.Visibility = Visibility.Visible;
			});

			int
				ErrorsCount = 0, // счетчик ошибок чтения ID устройства
				ErrCode;

			// The ID is read at most three times. After a failed first call, ErrorsCount goes to 1
			// and 2 with a retry each time, and the loop breaks at 3, leaving ErrCode nonzero
			// after three failures.
			ErrCode = device.Read_ID();
			while (ErrCode != 0) // ошибка считывания ID устройства
			{
				if (++ErrorsCount >= 3) { break; }
				ErrCode = device.Read_ID();
			}
			if (ErrCode == 0) // без ошибок
			{
				Dispatcher.Invoke(() => { TextBlock_Reading.Text = "Чтение информации о приборе"; });
				// CheckUpdates runs even when Read_DeviceInfo failed, and its result is not
				// checked.
				ErrCode = device.Read_DeviceInfo();
				device.CheckUpdates();
				Dispatcher.Invoke(() =>
				{
					TextBlock_Reading.Text = "Чтение информации о приборе";
					ProgressBar_Connecting.Value = 5;
				});
				// Each channel read runs only if every earlier step returned 0. The first failure
				// skips the rest, and its code reaches the final check. Progress moves 5, 10, 25,
				// 40, 55, 70, 99.
				if (ErrCode == 0) // без ошибок
				{
					Dispatcher.Invoke(() =>
					{
						TextBlock_Reading.Text = "Чтение данных с канала 1";
						ProgressBar_Connecting.Value = 10;
					});
					ErrCode = device.Read_Sensor(IXRIVIO_426.SensorNumber._1);
				}
				if (ErrCode == 0) // без ошибок
				{
					Dispatcher.Invoke(() =>
					{
						TextBlock_Reading.Text = "Чтение данных с канала 2";
						ProgressBar_Connecting.Value = 25;
					});
					ErrCode = device.Read_Sensor(IXRIVIO_426.SensorNumber._2);
				}
				if (ErrCode == 0) // без ошибок
				{
					Dispatcher.Invoke(() =>
					{
						TextBlock_Reading.Text = "Чтение данных с канала 3";
						ProgressBar_Connecting.Value = 40;
					});
					ErrCode = device.Read_Sensor(IXRIVIO_426.SensorNumber._3);
				}
				if (ErrCode == 0) // без ошибок
				{
					Dispatcher.Invoke(() =>
					{
						TextBlock_Reading.Text = "Чтение данных с канала 4";
						ProgressBar_Connecting.Value = 55;
					});
					ErrCode = device.Read_Sensor(IXRIVIO_426.SensorNumber._4);
				}
				if (ErrCode == 0) // без ошибок
				{
					Dispatcher.Invoke(() =>
					{
						TextBlock_Reading.Text = "Чтение данных с канала 5";
						ProgressBar_Connecting.Value = 70;
					});
					ErrCode = device.Read_Sensor(IXRIVIO_426.SensorNumber._5);
				}
				if (ErrCode == 0) // без ошибок
				{
					Dispatcher.Invoke(() =>
					{
						TextBlock_Reading.Text = "Чтение данных с канала 6";
						ProgressBar_Connecting.Value = 99;
					});
					ErrCode = device.Read_Sensor(IXRIVIO_426.SensorNumber._6);
				}
				Dispatcher.Invoke(() =>
				{
					// On success, chart values are cleared, the device's access level is applied,
					// channel 1 is selected and the UI is switched to the connected look.
					if (ErrCode == 0) // без ошибок
					{
						DeviceIsConnected = true;
						Label_ProgStatus.Content = "Устройство подключено";
						Label_ProgStatus.Style = (Style)FindResource("LabelStatus");
						mc.NullifyAllValues();
						SetAccessLevel((IXRIVIO_426.AccessLevels)device.DeviceInfo.AccessLevel);
						SelectSensor(ref Btn_Channel_1);
						UpdateSelectedSensorData();
						ComponentsEnabled(1);
						DisplayAllData();
					}
					else
					{
						// After a failed info or sensor read, the port is closed and the UI
						// returns to the disconnected look. The error style is set after
						// ComponentsEnabled(0) because that call writes the plain status style.
						Communication.ClosePort();
						Label_ProgStatus.Content = "Ошибка чтения данных";
						ComponentsEnabled(0);
						Label_ProgStatus.Style = (Style)FindResource("LabelError");
					}
					Grid_BlackOut.Visibility = Visibility.Hidden;
				});
			}
			else // ошибка считывания ID устройства
			{
				// On ID failure, only the status label changes; ComponentsEnabled is not called,
				// and the port is closed from the calling thread after the message is shown.
				Dispatcher.Invoke(() =>
				{
					Label_ProgStatus.Content = "Не удалось подключить устройство";
					Label_ProgStatus.Style = (Style)FindResource("LabelError");
				});
				Communication.ClosePort();
			}
			// Polling starts only if the ID, the info and all six channels returned 0, so this
			// method starts no poll thread after a failed connect.
			if (ErrCode == 0) // без ошибок
			{
				Thread_GetDynamicValues = new Thread(GetDynamicValues);
				Thread_GetDynamicValues.Start();
			}
			// Hides the overlay on every path, including the ID-failure path, which does not hide
			// it earlier.
			Dispatcher.Invoke(() =>
			{
				ProgressBar_Connecting.Visibility = Visibility.Hidden;
				Grid_BlackOut.Visibility = Visibility.Hidden;
			});
		}
	}
}
