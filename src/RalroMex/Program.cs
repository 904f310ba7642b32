/*
 * Starts WPF: merges the shared resource dictionary into the application resources, then creates
 * and runs the main window.
 */
using System;
using System.Windows;

namespace RalroMex
{
    public class Program
    {
        /// <summary>
        /// Версия конфигуратора
        /// </summary>
        public static string Version = typeof(Program).Assembly.GetName().Version.ToString(3);

        public static Program Instance = new Program();

        /// <summary>
        /// Название программы в заголовке главного окна
        /// </summary>
        public string Title => "Конфигуратор IXRIVIO-426 v." + Version;

        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/RalroMex;component/RalroMex/Resources.xaml", UriKind.Relative) });
            app.Run(new MainWindow());
        }
    }
}
