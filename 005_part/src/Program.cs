/*
 * Runs a fixed command sequence against one servo through PmxSerialClass. It opens the serial
 * port, sets the control and receive modes, enables torque, sends two position-and-velocity
 * commands with pauses between them, reads status back, then frees the motor and closes the port.
 * Each call returns a ushort status that is printed in hex.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using PMX;

class Program
{
    static async Task Main(string[] args)
    {
        var pmx = new PmxSerialClass();

        // Port name, baud rate and timeout go straight to open, and id 0x00 addresses the servo in
        // every later call.
        var com_name = "COM4";
        var baudrate = 115200;
        var timeout = 1000;
        byte id = 0x00;
        pmx.logOutput = false;

        var open_flag = pmx.open(com_name, baudrate, Parity.None, timeout);

        if (open_flag == false)
        {
            Console.WriteLine("Serial not open. Exit program");
            Environment.Exit(0);
        }
        else
        {
            Console.WriteLine("Serial Connect success");
        }

        byte control_mode = 5;
        byte write_opt = 1;
        // The same control_mode value is passed again to the torque, write and read calls, and
        // write_opt 1 goes to both mode setters.
        ushort flag = pmx.setControlMode(id, control_mode, write_opt);

        // ToString("x") prints the status in lowercase hex, so a status of 255 shows as "ff".
        Console.WriteLine("{0} {1}", "setControlMode", flag.ToString("x"));


        byte receive_mode = 5;
        int[] receive_data;


        flag = pmx.setMotorReceive(id, receive_mode, write_opt);
        Console.WriteLine("{0} {1}", "setMotorReceive", flag.ToString("x"));

        // Torque is enabled only after receive is set; receive_data is assigned here as an out
        // argument, so later prints always have an array to join.
        flag = pmx.setMotorTorqueOn(id, receive_mode, out receive_data, control_mode);
        Console.WriteLine("{0} {1}", "setMotorTorqueOn", flag.ToString("x"));


        int position_int = -32000;
        int velocity_int = 250;
        // Position comes first and velocity second; MotorWRITEDouble below takes the same pair as
        // separate arguments.
        int[] position_and_velocity = new int[2] { position_int, velocity_int };
        flag = pmx.MotorWRITE(id, position_and_velocity, receive_mode, out receive_data, control_mode);
        Console.WriteLine("{0} {1}", "MotorWRITE", flag.ToString("x"));

        // Header labels for receive_data: position, speed, current, estimated torque, PWM output,
        // motor temperature, CPU temperature, input voltage.
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", receive_data) + "]");

        // The await pauses 2000 ms before the second command is sent.
        await Task.Delay(2000);

        int position_dou = -18000;
        int velocity_dou = 500;
        flag = pmx.MotorWRITEDouble(id, position_dou, velocity_dou, receive_mode, out receive_data, control_mode);
        Console.WriteLine("{0} {1}", "MotorWRITE(Double)", flag.ToString("x"));

        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", receive_data) + "]");


        await Task.Delay(1000);

        // torque_sw receives the torque switch, and receive_data is replaced by the fresh reply.
        byte torque_sw = 0;
        flag = pmx.MotorREAD(id, receive_mode, out torque_sw, out receive_data, control_mode);
        Console.WriteLine("{0} {1}", "MotorREAD", flag.ToString("x"));

        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", receive_data) + "]");

        // The motor is set free while the port is still open, because every command goes through
        // it.
        flag = pmx.setMotorFree(id);
        Console.WriteLine("{0} {1}", "setMotorFree", flag.ToString("x"));

        pmx.close();

    }
}
