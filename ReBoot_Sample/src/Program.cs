/*
 * Opens the serial port, sends one reboot command to servo 0 and prints whether the returned
 * status is zero, then waits 500 ms and closes the port. Every call goes through the one
 * PmxSerialClass connection, so open must succeed first.
 */
using PMX;

namespace ReBoot_Sample
{
    class Program
    {
        static async Task Main(string[] args)
        {
            PmxSerialClass pmx = new PmxSerialClass();
            string comName = "COM3";
            int pmxBaudrate = 115200;
            int pmxTimeout = 1000;
            byte ServoID = 0x00;

            //ログ出力OFF
            pmx.logOutput = false;

            //シリアル接続OPEN
            bool openFlag = pmx.open(comName, pmxBaudrate, System.IO.Ports.Parity.None, pmxTimeout);
            // If open fails, the program exits at once with code 0, so ReBoot is never sent.
            if (openFlag == false)
            {
                System.Console.WriteLine("Serial not open. Exit program");
                System.Environment.Exit(0);
            }
            else
            {
                System.Console.WriteLine("Serial Connect success");
            }

            //--------------------
            //サーボ再起動
            //--------------------
            System.Console.WriteLine("サーボを再起動します");
            int resetTime = 500;
            ushort flag = pmx.ReBoot(ServoID, resetTime);
            // Zero counts as success; any other status is printed in hex, so 8 prints as 0x8.
            if (flag == 0)
            {
                System.Console.WriteLine("ReBootコマンドが正常に動作しました( 0x{0} )", flag.ToString("x"));
            }
            else
            {
                System.Console.WriteLine("ReBootコマンドを送信後にエラーが返ってきました( 0x{0} )", flag.ToString("x"));
            }

            //サーボ復帰待ち
            await Task.Delay(500);

            // Close comes after the delay, so the port stays open while the servo recovers.
            pmx.close();
            return;
        }
    }
}
