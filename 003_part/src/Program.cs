/*
 * Opens a serial connection at 115200 baud, sends a LOAD command to servo 0 to copy its ROM data
 * into RAM, prints the returned status in hex, waits, then closes the port.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using PMX;

class Program
{
    static async Task Main(string[] args)
    {
        PMX.PmxSerialClass pmx = new PMX.PmxSerialClass();
        String comName = "COM3";
        int pmxBaudrate = 115200;
        int pmxTimeout = 1000;
        byte ServoID = 0;

        pmx.logOutput = false; //シリアルのログ出力

        /* シリアル通信のオープン */
        bool openFlag = pmx.open(comName, pmxBaudrate, Parity.None, pmxTimeout);
        if (openFlag == false)
        {
            Console.WriteLine("Serial not open. Exit program");
            // Exiting here ensures LOAD is never sent when the port failed to open.
            Environment.Exit(0);
        }
        else
        { Console.WriteLine("Serial Connect success"); }

        /* ROMに保存されたデータをRAMに展開する */
        Console.WriteLine("ROMに保存されたデータをRAMに展開します");
        ushort flag;
        flag = pmx.LOAD(ServoID);
        // Zero means success; any other status is printed as unpadded lowercase hex, so 255
        // appears as 0xff.
        if (flag == 0)
            Console.WriteLine("LOADコマンドが正常に動作しました( 0x{0} )", flag.ToString("x"));
        else
            Console.WriteLine("LOADコマンドを送信後にエラーが返ってきました( 0x{0} )", flag.ToString("x"));

        await Task.Delay(500);
        pmx.close(); //シリアルのクローズ
    }
}
