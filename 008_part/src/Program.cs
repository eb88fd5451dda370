/*
 * Drives one servo through PmxSerialClass: opens the serial port, then stores control and receive
 * modes in flash (writeOpt 1) before turning torque on. It sends a command value of 1000, waits
 * three seconds, sends 0, then frees the motor and closes the port. Each call returns a ushort
 * flag, which is printed in hex.
 */
using System;
using System.Threading.Tasks;
using PMX;

PmxSerialClass pmx = new PmxSerialClass();

string comName = "COM3";
int pmxBaudrate = 115200;
int pmxTimeout = 1000;
byte ServoID = 0;

pmx.logOutput = false;

//シリアルポートオープン
bool openFlag = pmx.open(comName, pmxBaudrate, System.IO.Ports.Parity.None, pmxTimeout);
if (!openFlag) {
    Console.WriteLine("Serial not open. Exit program");
    // Exiting here keeps every later servo call from running on a port that failed to open.
    Environment.Exit(0);
}
else {
    Console.WriteLine("Serial Connect success");
}

//制御モードの変更
//writeOpt … フラッシュ書き込みフラグ(0:RAM のみ書き換え、１:フラッシュに書き込み(電源を切っても設定を保持)、128:指定サーボの内容を読み出し、255:全サーボの内容を読み出し)
byte writeOpt = 1;
byte controlMode = 2;
ushort flag = pmx.setControlMode(ServoID, controlMode, writeOpt);
Console.WriteLine("setControlMode 0x{0}", flag.ToString("x"));

//戻りデータ受け取りのモード設定
byte receiveMode = 255;
flag = pmx.setMotorReceive(ServoID, receiveMode, writeOpt);
Console.WriteLine("setMotorReceive 0x{0}", flag.ToString("x"));


//モータトルクオン
int[] receiveData;
flag = pmx.setMotorTorqueOn(ServoID, receiveMode, out receiveData, controlMode);
Console.WriteLine("setMotorTorqueOn 0x{0}", flag.ToString("x"));

//速度指令 MotorWRITE(Single)
int val = 1000;
flag = pmx.MotorWRITESingle(ServoID, val, receiveMode, out receiveData, controlMode);
Console.WriteLine("MotorWRITE(Single) 0x{0}", flag.ToString("x"));
Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
Console.WriteLine("[" + string.Join(", ", receiveData) + "]");
// The first command value stays in effect for these 3000 ms before 0 is sent.
await Task.Delay(3000);
val = 0;
//速度指令 MotorWRITE(Single)
flag = pmx.MotorWRITESingle(ServoID, val, receiveMode, out receiveData, controlMode);
Console.WriteLine("MotorWRITE(Single) 0x{0}", flag.ToString("x"));
Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
Console.WriteLine("[" + string.Join(", ", receiveData) + "]");

//モータフリー
flag = pmx.setMotorFree(ServoID);
// setMotorFree is called after the command value has been set back to 0.
Console.WriteLine("setMotorFree 0x{0}", flag.ToString("x"));




//シリアルポートクローズ
pmx.close();
