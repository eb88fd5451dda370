/*
 * Opens a serial link to one servo, reads that servo's serial number, and passes the number to a
 * factory-reset request. It prints whether the returned status is zero, then closes the port.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using PMX;
using static PMX.PmxBase;

class Program
{
    static async Task Main(string[] args)
    {
        PmxSerialClass pmx = new PmxSerialClass();
        
        string comName = "COM3";    //Change to match your environment
        int pmxBaudrate = 115200;
        int pmxTimeout = 1000;

        byte ServoID = 0;

        /*It is also possible to output debug information. If you want to output, set logOutput to true.*/
        pmx.logOutput = false;

        // On failure the program ends with exit code 0, so close is never reached on that path.
        bool openFlag = pmx.open(comName, pmxBaudrate, Parity.None, pmxTimeout);
        if (openFlag == false)
        {
            Console.WriteLine("Serial not open. Exit program");
            Environment.Exit(0);
        }
        else
        {
            Console.WriteLine("Serial Connect success");
        }
        Console.WriteLine("ROMの状態を工場出荷状態に戻します");
        byte[] serialByteNum;
        // The reset needs the serial number read here, so a failed read skips the reset entirely.
        // A status of 0 means success, and any other status is printed in hex.
        var flag = pmx.getSerialNumber(ServoID, out serialByteNum);
        if(flag == 0)
        {
            flag = pmx.FactoryReset(ServoID, serialByteNum);
            if (flag == 0)
            {
                Console.WriteLine("FactoryResetコマンドが正常に動作しました( 0x{0} )", flag.ToString("x"));
            }
            else
            {
                Console.WriteLine("FactoryResetコマンドを送信後にエラーが返ってきました( 0x{0} )", flag.ToString("x"));
            }
            // Pauses 500 ms after the reset reply before the port is closed.
            await Task.Delay(500);
        }
        else
        {
            Console.WriteLine("FactoryResetのためにシリアル番号を読みましたがエラーが返ってきたので終了します");
        }

        pmx.close();
    }
}
