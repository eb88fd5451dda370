using System;
using System.IO.Ports;
using System.Threading.Tasks;
using PMX;

/// <summary>
/// Console sample: opens the port, sets the control mode, makes two moves, reads status back, then
/// frees the motor and closes the port.
/// </summary>
class Program
{
    static async Task Main(string[] args)
    {
        var mode1 = new PmxSerialClass();

        var f_name = "COM4";
        var baudrate = 115200;
        var timeout = 1000;
        byte id = 0x00;
        mode1.logOutput = false;

        var result1 = mode1.open(f_name, baudrate, Parity.None, timeout);

        if (result1 == false)
        {
            Console.WriteLine("Serial not open. Exit program");
            // Exit code 0 even on failure, so callers cannot tell a failed open from success.
            Environment.Exit(0);
        }
        else
        {
            Console.WriteLine("Serial Connect success");
        }

        byte MODE = 5;
        byte control_bit = 1;
        ushort state_u = mode1.setControlMode(id, MODE, control_bit);

        Console.WriteLine("{0} {1}", "setControlMode", state_u.ToString("x"));


        byte target_id = 5;
        int[] state_ul;


        state_u = mode1.setMotorReceive(id, target_id, control_bit);
        Console.WriteLine("{0} {1}", "setMotorReceive", state_u.ToString("x"));

        // Torque is enabled only after receive is set; state_ul is assigned here as an out
        // argument, so later prints always have an array to join.
        state_u = mode1.setMotorTorqueOn(id, target_id, out state_ul, MODE);
        Console.WriteLine("{0} {1}", "setMotorTorqueOn", state_u.ToString("x"));


        int position_int = -32000;
        int velocity_int = 250;
        int[] position_and_velocity = new int[2] { position_int, velocity_int };
        state_u = mode1.MotorWRITE(id, position_and_velocity, target_id, out state_ul, MODE);
        Console.WriteLine("{0} {1}", "MotorWRITE", state_u.ToString("x"));

        // Header labels for state_ul: position, speed, current, estimated torque, PWM output,
        // motor temperature, CPU temperature, input voltage.
        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", state_ul) + "]");

        // Waits 2000 ms after the first move before sending the second one.
        await Task.Delay(2000);

        int position_dou = -18000;
        int velocity_dou = 500;
        state_u = mode1.MotorWRITEDouble(id, position_dou, velocity_dou, target_id, out state_ul, MODE);
        Console.WriteLine("{0} {1}", "MotorWRITE(Double)", state_u.ToString("x"));

        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", state_ul) + "]");


        await Task.Delay(1000);

        // read_flag receives the torque switch, and state_ul is replaced by the fresh reply.
        byte read_flag = 0;
        state_u = mode1.MotorREAD(id, target_id, out read_flag, out state_ul, MODE);
        Console.WriteLine("{0} {1}", "MotorREAD", state_u.ToString("x"));

        Console.WriteLine("[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]");
        Console.WriteLine("[" + string.Join(", ", state_ul) + "]");

        state_u = mode1.setMotorFree(id);
        Console.WriteLine("{0} {1}", "setMotorFree", state_u.ToString("x"));

        mode1.close();

    }
}
