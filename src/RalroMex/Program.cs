namespace RalroMex
{
    public class Program
    {
        /// <summary>
        /// Версия конфигуратора
        /// </summary>
        public static string Version = typeof(Program).Assembly.GetName().Version.ToString(3);
    }
}
