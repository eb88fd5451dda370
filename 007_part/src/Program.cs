/*
 * Drives one servo (ID 0) over a serial port to three successive position targets, then reads its
 * state back and releases it. Each step prints the call's returned flag in hex and, where it fills
 * receiveData, that array in the column order shown by the header lines. The order matters: the
 * port must open, then control mode and the receive setting are written, then torque is turned on
 * before any target is sent. The motor is freed before the port is closed.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using PMX;
/****************************************************
 *  MotorWRITE_Single_Sample Ver0.1.0       2023/8  *
 *  目標値を1つだけ変更して駆動させる               *
 *                                                  *
 ***************************************************/
class Program
{
    static async Task Main(string[] args)
    {
        PmxSerialClass pmx = new PmxSerialClass();
        //シリアルポート名
        string comName = "COM3";

        int pmxBaudrate = 115200;       //PMXのボーレート
        int pmxTimeout = 1000;          //Time out時間(ms)
        byte ServoID = 0;               //サーボID

        //ログ出力
        pmx.logOutput = false;

        //シリアルポートオープン
        bool openFlag = pmx.open(comName, pmxBaudrate, Parity.None, pmxTimeout);
        if(!openFlag)
        {
            Console.WriteLine("Serial not open. Exit program");
            // Exits before any motor command is sent if the port could not be opened.
            System.Environment.Exit(0);
        }
        else{
            Console.WriteLine("Serial Connect success");
        }

        byte writeOpt = 1;
        byte controlMode = 1;           //位置制御

        //コントロールモードセット
        ushort flag = pmx.setControlMode(ServoID, controlMode, writeOpt);
        Console.WriteLine("setControlMode 0x{0}", flag.ToString("x"));

        //受信データセット
        //全データを受信
        byte receiveMode = 0xFF;

        //モータデータ受信設定
        flag = pmx.setMotorReceive(ServoID, receiveMode, writeOpt);
        Console.WriteLine("setMotorReceive 0x{0}", flag.ToString("x"));

        //トルクON
        int[] receiveData;
        flag = pmx.setMotorTorqueOn(ServoID, receiveMode, out receiveData, controlMode);
        Console.WriteLine("setMotorTorqueOn 0x{0}", flag.ToString("x"));

        /* 目標値を複数指定するとき */
        //位置をセット
        int pos = -32000;
        // MotorWRITE takes an array of target values; here it holds only the position. By the ×100
        // scale noted below, -32000 means -320.00°.
        int[] writeData = { pos };

        //位置制御モードで動作
        flag = pmx.MotorWRITE(ServoID, writeData, receiveMode, out receiveData, controlMode);
        Console.WriteLine("MotorWRITE 0x{0}", flag.ToString("x"));
        //受信データ出力
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + String.Join(", ", receiveData) + "]");
        // Waits 2 s so the motor has time to move before the next target replaces this one.
        await Task.Delay(2000);


        //簡易動作関数で動作
        int targetVal1 = -18000; //角度:-180°(×100)
        // Sends the same kind of target as one int instead of an array.
        flag = pmx.MotorWRITESingle(ServoID, targetVal1, receiveMode, out receiveData, controlMode);
        Console.WriteLine("MotorWRITE(Single) 0x{0}", flag.ToString("x"));
        //受信データ出力
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + String.Join(", ", receiveData) + "]");
        await Task.Delay(2000);

        /* 目標値を1つ指定するとき */
        //目標値書き換え
        pos = 0; //角度:0°
        flag = pmx.setPosition(ServoID, (short)pos, receiveMode, receiveData);
        Console.WriteLine("setPosition 0x{0}", flag.ToString("x"));
         //受信データ出力
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + String.Join(", ", receiveData) + "]");
        // A flag of 0 is the only case where element 0, the position column, is printed.
        if(flag==0)
        {
            //受信データ出力
            Console.WriteLine("Position>> {0}", receiveData[0]);
        }

        //遅延時間
        await Task.Delay(1000);

        /* モータ読み出し */
        byte torquesw;
        // Also outputs torquesw, which is not printed.
        flag = pmx.MotorREAD(ServoID, receiveMode, out torquesw, out receiveData, controlMode);

        Console.WriteLine("MotorREAD 0x{0}", flag.ToString("x"));
        //受信データ出力
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", receiveData) + "]");

        //モータフリー
        flag = pmx.setMotorFree(ServoID);
        // Frees the motor while the port is still open, before close.
        Console.WriteLine("setMotorFree 0x{0}", flag.ToString("x"));

        //ポートクローズ
        pmx.close();
    }
}
