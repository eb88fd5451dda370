/*
 * Runs a fixed demonstration against one servo over a serial port: it opens the port, then goes
 * through three control modes, each time setting the mode, turning torque on, writing targets to
 * addresses 700 and 702 and waiting between moves. Before the second and third mode changes it
 * sets the torque switch to 2. Every call returns a 16-bit flag that is only printed in hex and
 * never checked, so the sequence runs on whatever the servo reports. The one pmx instance holds
 * the port for all calls and is closed at the end.
 */
using System;
using System.Threading.Tasks;
using System.IO.Ports;

using PMX;

class Program
{
    static async Task Main(string[] args)
    {
        PmxSerialClass pmx = new PmxSerialClass();
        string comName = "COM3";
        int pmxBaudrate = 115200;
        int pmxTimeout = 1000;
        // Every call below uses servo 0 and forced-write option 1.
        byte ServoID = 0;
        byte ForcedWriteOpt = 1;
        UInt16 flag;

        pmx.logOutput = false;
        // Every later call needs this port open; on failure the process ends here with exit code
        // 0.
        bool openFlag = pmx.open(comName, pmxBaudrate, Parity.None, pmxTimeout);

        if (!openFlag)
        {
            Console.WriteLine("Serial not open. Exit program");
            Environment.Exit(0);
        }
        else
        {
            Console.WriteLine("Serial Connect success");
        }

        Console.WriteLine("位置制御モードを指定");
        // Kept in a variable because getPosition also receives it; it is later reassigned to 5 and
        // then 33.
        Byte controlMode = 1;
        flag = pmx.setControlMode(ServoID, controlMode, ForcedWriteOpt);
        Console.WriteLine("setControlMode 0x{0}", flag.ToString("x"));

        flag = pmx.setTorqueSwitch(ServoID, 1, ForcedWriteOpt);
        Console.WriteLine("MotorTorqueOn 0x{0}", flag.ToString("x"));


        Console.WriteLine("位置制御の指令値として90°を指定");
        // The printed label reads 9000 at address 700 as 90°, so under that label one unit is
        // 0.01°.
        flag = pmx.MemWRITEToInt16(ServoID, 700, 9000, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        int posData;
        // These reads come right after the target write and before any wait, so they can show
        // values from partway through the move.
        pmx.getPosition(ServoID, out posData, controlMode);
        Console.WriteLine("現在位置:{0}", posData);
        short spdData;
        pmx.getSpeed(ServoID, out spdData);
        Console.WriteLine("現在速度:{0}", spdData);
        short crtData;
        pmx.getCurrent(ServoID, out crtData);
        Console.WriteLine("現在電流値:{0}", crtData);

        await Task.Delay(1000);

        Console.WriteLine("位置制御の指令値として0°を指定");
        flag = pmx.MemWRITEToInt16(ServoID, 700, 0, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        await Task.Delay(1000);

        Console.WriteLine("モードを切り替えるためfree状態にしておきます");
        // The printed message says the switch goes to 2, labelled Free, so that the mode can be
        // changed.
        flag = pmx.setTorqueSwitch(ServoID, 2, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        Console.WriteLine("位置制御+電流制御モードを指定");
        controlMode = 5;
        flag = pmx.setControlMode(ServoID, controlMode, ForcedWriteOpt);
        Console.WriteLine("setControlMode 0x{0}", flag.ToString("x"));

        flag = pmx.setTorqueSwitch(ServoID, 1, ForcedWriteOpt);
        Console.WriteLine("MotorTorqueOn 0x{0}", flag.ToString("x"));

        Console.WriteLine("電流制御の指令値として200mAを指定");
        // The meaning of address 702 follows the mode set before it: 200 is labelled mA here, and
        // 1000 is labelled ms in mode 33.
        flag = pmx.MemWRITEToInt16(ServoID, 702, 200, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        Console.WriteLine("位置制御の指令値として90°を指定");
        flag = pmx.MemWRITEToInt16(ServoID, 700, 9000, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        await Task.Delay(1500);

        Console.WriteLine("位置制御の指令値として0°を指定");
        flag = pmx.MemWRITEToInt16(ServoID, 700, 0, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        await Task.Delay(1500);

        Console.WriteLine("モードを切り替えるためfree状態にしておきます");
        flag = pmx.setTorqueSwitch(ServoID, 2, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        Console.WriteLine("位置制御+移動時間モードを指定");
        controlMode = 33;
        flag = pmx.setControlMode(ServoID, controlMode, ForcedWriteOpt);
        Console.WriteLine("setControlMode 0x{0}", flag.ToString("x"));

        Console.WriteLine("補間モードを均等補間に指定");
        // Set before torque is turned on; 1 is labelled uniform interpolation.
        flag = pmx.setTrajectory(ServoID, 1, ForcedWriteOpt);
        Console.WriteLine("setTrajectory 0x{0}", flag.ToString("x"));

        flag = pmx.setTorqueSwitch(ServoID, 1, ForcedWriteOpt);
        Console.WriteLine("MotorTorqueOn 0x{0}", flag.ToString("x"));

        Console.WriteLine("移動時間の指令値として1000msを指定");
        flag = pmx.MemWRITEToInt16(ServoID, 702, 1000, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        Console.WriteLine("位置制御の指令値として90°を指定");
        flag = pmx.MemWRITEToInt16(ServoID, 700, 9000, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        // The 1500 ms wait is longer than the 1000 ms move time written to 702.
        await Task.Delay(1500);

        Console.WriteLine("位置制御の指令値として0°を指定");
        flag = pmx.MemWRITEToInt16(ServoID, 700, 0, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        await Task.Delay(1500);

        Console.WriteLine("トルクスイッチに2(Free)を書き込みます");
        flag = pmx.setTorqueSwitch(ServoID, 2, ForcedWriteOpt);
        Console.WriteLine("0x{0}", flag.ToString("x"));

        // Releases the port, and is reached only when open succeeded.
        pmx.close();
    }
}
