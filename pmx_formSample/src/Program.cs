namespace pmx_formSample
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // This blocks until Form1 closes, and its FormClosing handler closes the port.
            Application.Run(new Form1());
        }
    }
}
