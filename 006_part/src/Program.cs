using System;
using System.Threading.Tasks;
using PMX;

class Program
{
    static async Task Main(string[] args)
    {
        PmxSerialClass pmx = new PmxSerialClass();
        string comName = "COM3";			// Port name for PMX USB communication
        int pmxBaudrate = 115200;
        int pmxTimeout = 1000;			// Serial communication timeout([ms])
        byte ServoID = 0;		// Specify the ID of the motor to control as an argument 
                                //              When specifying a broadcast command, set it to 254.
        pmx.logOutput = false;		// Serial communication log output(Output to Output Window)

        bool openFlag = pmx.open(comName, pmxBaudrate, System.IO.Ports.Parity.None, pmxTimeout);
        if (openFlag == false)
        {
            Console.WriteLine("Serial not open. Exit program");
            // The process ends here, so nothing below ever runs without an open port.
            Environment.Exit(0);
        }
        else
        {
            Console.WriteLine("Serial Connect success");
        }
 
        byte controlMode = 0x21;			// Control mode setting to be sent
        byte writeOpt = 0x01;
        ushort flag;
        flag = pmx.setControlMode(ServoID, controlMode, writeOpt);
        Console.WriteLine("setControlMode 0x{0}", flag.ToString("x"));

        byte receiveMode = 0x03;			// Since the receive return value is specified by bit, it should be described in the form 0bxxx.
        flag = pmx.setMotorReceive(ServoID, receiveMode, writeOpt);
        Console.WriteLine("setMotorReceive 0x{0}", flag.ToString("x"));
        
        int[] receiveData;
        // Torque is turned on only after the control and reply modes have been written, using the
        // same mode values.
        flag = pmx.setMotorTorqueOn(ServoID, receiveMode, out receiveData, controlMode);
        Console.WriteLine("setMotorTorqueOn 0x{0}", flag.ToString("x"));
        
        for (int i = 0; i < 3; i++){		// Move between -90deg ~ 90deg three times each
            flag = pmx.setTrajectory(ServoID, 1, writeOpt);   			// Set trajectory=1
            Console.WriteLine("setTrajectory 0x{0}", flag.ToString("x"));
            
            // -9000 in 0.01deg units is -90 degrees; the later 9000 is +90 degrees.
            int pos = -9000;				    // Set Position(0.01deg)
            int time = 1000;					// Set Time(1000=1s)
            flag = pmx.MotorWRITEDouble(ServoID, pos, time, receiveMode, out receiveData, controlMode);
            Console.WriteLine("MotorWRITE(Double) 0x{0}", flag.ToString("x"));
            Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
            Console.WriteLine("[" + String.Join(", ", receiveData) + "]");
            // receiveData is only indexed when the reply flag is zero, so a failed reply never has
            // its values read.
            if(flag == 0x00){
                Console.WriteLine("Position>>{0}", receiveData[0]);
            }
            
            // Waits 2 s, longer than the 1 s move time, so the move can finish before the
            // trajectory is changed.
            await Task.Delay(2000);

            // Trajectory is set again on each half of the loop because the two moves use different
            // trajectory values.
            flag = pmx.setTrajectory(ServoID, 5, writeOpt);   // Set trajectory=5
            Console.WriteLine("setTrajectory 0x{0}", flag.ToString("x"));

            int targetVal1 = 9000;			// Set Position(0.01deg)
            int targetVal2 = 3000;			// Set Speed(Velocity=3000[0.01deg/s]/s）
            flag = pmx.MotorWRITEDouble(ServoID, targetVal1, targetVal2, receiveMode, out receiveData, controlMode);
            Console.WriteLine("MotorWRITE(Double) 0x{0}", flag.ToString("x"));
            Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
            Console.WriteLine("[" + String.Join(", ", receiveData) + "]");
            if(flag == 0x00){
                Console.WriteLine("Speed>>{0}", receiveData[1]);
            }
            await Task.Delay(4000);
        }
        pmx.setPosition(ServoID, 0);   			// Zero position

        // Gives the return to zero time to proceed before the motor is released.
        await Task.Delay(1000);
        flag = pmx.setMotorFree(ServoID);   
        Console.WriteLine("setMotorFree 0x{0}", flag.ToString("x"));

        // Closes the port only after the motor has been released.
        pmx.close();
    }
}
