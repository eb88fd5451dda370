/*
 * Opens a serial link to one servo and drives it through a fixed sequence: set the control mode,
 * set the receive mode, turn torque on, write one target, write a two-value target, read its state
 * back, then free the motor and close the port. The same ID, receive mode and control mode are
 * passed to every call that takes them. Each call's returned flag is printed in hex, and each call
 * that fills receiveData has its values printed as a list.
 */
using PMX;
using System;
using System.Threading.Tasks;
class Program
{
    static async Task Main(string[] args)
    {
        PmxSerialClass pmx = new PmxSerialClass();
        string comName = "COM3";
        int pmxBaudrate = 115200;
        int pmxTimeout = 1000;
        byte ServoID = 0;
        pmx.logOutput = false;

        // If the port fails to open, the process ends before any servo command is sent.
        bool openFlag = pmx.open(comName, pmxBaudrate, System.IO.Ports.Parity.None, pmxTimeout);
        if (openFlag == false)
        {
            Console.WriteLine("Serial not open. Exit program");
            System.Environment.Exit(0);
        }
        else
        {
            Console.WriteLine("Serial Connect success");
        }
        // This control mode is passed to setControlMode and again to each later call that takes a
        // control mode.
        byte controlMode = 5;

        // 制御モードの設定
        byte writeOpt = 0x01;
        ushort flag;
        flag = pmx.setControlMode(
            drvID:   ServoID,
            control: controlMode,
            writeOpt:     writeOpt
            );
        Console.WriteLine($"setControlMode 0x{flag.ToString("x")}");

        // 受信モードを指定　
        byte receiveMode = 5;
        flag = pmx.setMotorReceive(ServoID, receiveMode, writeOpt);
        Console.WriteLine($"setMotorReceive 0x{flag.ToString("x")}");

        int[] receiveData;
        // Each later call replaces receiveData through its out parameter, so each printout shows
        // only that call's values.
        flag = pmx.setMotorTorqueOn(ServoID, receiveMode, out receiveData, controlMode);
        Console.WriteLine($"setMotorTorqueOn 0x{flag.ToString("x")}");

        int pos = -32000;
        int vel = 250;
        // The order matters: the position is the first element and the velocity is the second.
        int[] writeData = new int[2] { pos, vel };

        flag = pmx.MotorWRITE(ServoID, writeData, receiveMode, out receiveData,controlMode);
        Console.WriteLine($"MotorWRITE 0x{flag.ToString("x")}");
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("["+string.Join(", ", receiveData)+"]");

        // This waits 2000 ms without blocking a thread before the next command.
        await Task.Delay(2000);

        // ダブル制御用
        int targetVal1 = -18000; // モードに応じて位置(deg)・速度(deg/s)・トルク(mN)指定
        int targetVal2 = 500; // モードに応じて速度(deg/s)・電流(mA)・電流(mA)指定
        flag = pmx.MotorWRITEDouble(ServoID, targetVal1, targetVal2, receiveMode, out receiveData, controlMode);
        Console.WriteLine($"MotorWRITE(Double) 0x{flag.ToString("x")}");
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", receiveData) + "]");

        await Task.Delay(1000);

        // 以下FREADの使用例
        // setMotorReceiveで受信設定送信後
        byte torquesw; // 使用しませんが受信用です
        flag = pmx.MotorREAD(ServoID, receiveMode, out torquesw, out receiveData, controlMode);
        Console.WriteLine($"MotorREAD 0x{flag.ToString("x")}");
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", receiveData) + "]");

        // This is the only servo command here that takes just the ID.
        flag = pmx.setMotorFree(ServoID);
        Console.WriteLine($"setMotorFree 0x{flag.ToString("x")}");

        pmx.close();
    }
}
