// Stand-in for one servo unit: the device is not on this machine. It is an ideal servo that
// answers the frames the PMX library writes, on a pseudo-terminal pair made with socat: the one end
// is left as a link named after the port (COM3 by default) in the working directory, where the
// programs open it, and this program answers on the other. A pseudo-terminal has no baud rate, so
// a baud change on either side (SystemWRITE, setBaudrate, setSerialParameters) changes nothing on
// the line.
// Start: dotnet run --project stubs/PmxServo -- COM3     (runs until stopped)
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using PMX;

string portName = args.Length > 0 ? args[0] : "COM3";
void Unlink()
{
    File.Delete(portName);
    File.Delete(portName + ".servo");
}
Unlink();
var socat = Process.Start("socat", $"pty,raw,echo=0,link={portName} pty,raw,echo=0,link={portName}.servo");
// socat and its links go with this program, however it is stopped.
var stops = new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM, PosixSignal.SIGHUP }
    .Select(signal => PosixSignalRegistration.Create(signal, c => { if (!socat.HasExited) socat.Kill(); Unlink(); })).ToArray();
while (!File.Exists(portName + ".servo") || !File.Exists(portName))
{
    if (socat.HasExited) { Console.WriteLine("socat did not start"); return 1; }
    Thread.Sleep(50);
}

var line = new SerialPort(portName + ".servo");
line.Open();
var unit = new Servo();
Console.WriteLine($"servo ID {unit.Id} on {portName}");

var frame = new List<byte>();
while (!socat.HasExited)
{
    frame.Add((byte)line.ReadByte());
    // Resynchronize on the two start bytes and a plausible Length.
    while (frame.Count > 0 && frame[0] != 0xFF || frame.Count > 1 && frame[1] != 0xFF
        || frame.Count > 3 && frame[3] < (int)MinimumLength.Send)
    {
        frame.RemoveAt(0);
    }
    if (frame.Count < 4 || frame.Count < frame[3]) continue;

    var reply = unit.Answer(frame, out int resetTime);
    frame.Clear();
    if (reply != null) line.Write(reply, 0, reply.Length);
    if (resetTime > 0)
    {
        // ReBoot: the unit is away for resetTime, then starts from ROM.
        Thread.Sleep(resetTime);
        line.DiscardInBuffer();
        unit.Start();
    }
}
GC.KeepAlive(stops);
return 0;

/// <summary>
/// The unit: RAM at the RamAddrList addresses, its ROM copy, and the system settings.
/// </summary>
class Servo
{
    const int RamSize = (int)RamAddrList.GoalCommandValue3 + 2;
    const uint SerialNumber = 20230801;
    const ushort Model = 0x0001, Series = 0x0100;
    static readonly byte[] Firmware = { 0, 3, 0, 1 };

    readonly PmxBase crc = new PmxBase();
    byte[] ram = new byte[RamSize], rom = new byte[RamSize];
    public byte Id;
    byte baudrate, parity, responseTime;

    public Servo()
    {
        FactoryReset();
    }

    void FactoryReset()
    {
        rom = new byte[RamSize];
        rom[(int)RamAddrList.ControlMode] = (byte)ControlMode.Position;
        rom[(int)RamAddrList.TorqueSwitch] = (byte)TorqueSwitchType.Free;
        rom[(int)RamAddrList.Trajectory] = (byte)TrajectoryType.Even;
        Id = 0;
        baudrate = (byte)EditBaudrate._115200;
        parity = (byte)EditParity.ParityNone;
        responseTime = 0;
        Start();
    }

    /// <summary>
    /// Power-on: RAM from ROM, motor free, and what the sensors read at rest.
    /// </summary>
    public void Start()
    {
        ram = (byte[])rom.Clone();
        ram[(int)RamAddrList.TorqueSwitch] = (byte)TorqueSwitchType.Free;
        Set16((int)RamAddrList.MotorTemp, 25);
        Set16((int)RamAddrList.CPUTemp, 30);
        Set16((int)RamAddrList.InputVoltage, 12000);
    }

    static bool IsSetting(int addr) => addr < (int)RamAddrList.NowPosition
        || addr >= (int)RamAddrList.TorqueSwitch && addr < (int)RamAddrList.GoalCommandValue1;

    static bool IsLive(int addr) => addr >= (int)RamAddrList.NowPosition && addr < (int)RamAddrList.EncoderValue + 2;

    void Set16(int addr, int value)
    {
        ram[addr] = (byte)(value & 0xff);
        ram[addr + 1] = (byte)((value >> 8) & 0xff);
    }

    void Error(PmxStatusErrorList error) => ram[(int)RamAddrList.ErrorStatus] |= (byte)error;

    /// <summary>
    /// Ideal servo: with the torque on, each present value takes its goal of the control mode at
    /// once; when free, the motor stops where it is.
    /// </summary>
    void Follow()
    {
        if (ram[(int)RamAddrList.TorqueSwitch] == (byte)TorqueSwitchType.Free)
        {
            for (int addr = (int)RamAddrList.NowSpeed; addr <= (int)RamAddrList.NowPwm; addr += 2) Set16(addr, 0);
            return;
        }
        if (ram[(int)RamAddrList.TorqueSwitch] != (byte)TorqueSwitchType.TorqueOn) return;
        int goal = (int)RamAddrList.GoalCommandValue1;
        for (int bit = 0; bit < 6; bit++)
        {
            if ((ram[(int)RamAddrList.ControlMode] & (1 << bit)) == 0) continue;
            if (goal + 1 >= RamSize) break;
            // Position, Speed, Current, Torque, PWM follow their goal; Time has no present value.
            if (bit < 5) Array.Copy(ram, goal, ram, (int)RamAddrList.NowPosition + 2 * bit, 2);
            goal += 2;
        }
    }

    /// <summary>
    /// The items of the receive mode, two bytes each from NowPosition on.
    /// </summary>
    List<byte> MotorData()
    {
        var data = new List<byte>();
        for (int i = 0; i < 8; i++)
        {
            if ((ram[(int)RamAddrList.MotorReceiveData] & (1 << i)) == 0) continue;
            data.Add(ram[(int)RamAddrList.NowPosition + 2 * i]);
            data.Add(ram[(int)RamAddrList.NowPosition + 2 * i + 1]);
        }
        return data;
    }

    /// <summary>
    /// Obeys one frame. Returns the reply, or null for a frame that is not answered.
    /// </summary>
    public byte[] Answer(List<byte> frame, out int resetTime)
    {
        resetTime = 0;
        byte id = frame[(int)BuffPter.ID];
        if (id != Id && id != 0xFE) return null;
        int n = frame.Count;
        var cmd = (SendCmd)frame[(int)BuffPter.CMD];
        byte option = frame[(int)BuffPter.Option];
        var data = frame.GetRange((int)BuffPter.Data, n - (int)MinimumLength.Send);
        var replyData = new List<byte>();
        byte replyId = Id;

        if (crc.crc16Update(n - 2, frame.GetRange(0, n - 2)) != frame[n - 2] + frame[n - 1] * 256)
            Error(PmxStatusErrorList.CommunicationError);
        else
        {
            try
            {
                switch (cmd)
                {
                    case SendCmd.MemREAD:
                        int addr = data[0] + data[1] * 256, size = data[2];
                        if (addr + size > RamSize) { Error(PmxStatusErrorList.RamAccessError); replyData.AddRange(new byte[size]); }
                        else replyData.AddRange(ram.Skip(addr).Take(size));
                        break;
                    case SendCmd.MemWRITE:
                        MemWrite(data[0] + data[1] * 256, data.Skip(2).ToArray(), option == 1);
                        break;
                    case SendCmd.LOAD:
                        for (int a = 0; a < RamSize; a++) if (IsSetting(a)) ram[a] = rom[a];
                        Follow();
                        break;
                    case SendCmd.MotorREAD:
                        replyData.Add(ram[(int)RamAddrList.TorqueSwitch]);
                        replyData.AddRange(MotorData());
                        break;
                    case SendCmd.MotorWRITE:
                        MotorWrite(option, data);
                        replyData.AddRange(MotorData());
                        break;
                    case SendCmd.SystemREAD:
                        replyData.AddRange(BitConverter.GetBytes(SerialNumber));
                        replyData.AddRange(BitConverter.GetBytes(Model));
                        replyData.AddRange(BitConverter.GetBytes(Series));
                        replyData.AddRange(Firmware);
                        replyData.AddRange(new[] { responseTime, Id, baudrate, parity });
                        break;
                    case SendCmd.SystemWRITE:
                        SystemWrite(option, data);
                        break;
                    case SendCmd.ReBoot:
                        resetTime = data[0] + data[1] * 256;
                        break;
                    case SendCmd.FactoryReset:
                        if (BitConverter.ToUInt32(data.ToArray(), 0) == SerialNumber) FactoryReset();
                        else Error(PmxStatusErrorList.DataError);
                        break;
                    default:
                        Error(PmxStatusErrorList.CommandError);
                        break;
                }
            }
            catch (ArgumentException)
            {
                // Too few data bytes for the command.
                Error(PmxStatusErrorList.DataError);
                replyData.Clear();
            }
        }
        if (id == 0xFE) return null;

        var reply = new List<byte> { 0xFF, 0xFF, replyId, (byte)((int)MinimumLength.Receive + replyData.Count), (byte)cmd, ram[(int)RamAddrList.ErrorStatus] };
        reply.AddRange(replyData);
        ushort sum = crc.crc16Update(reply.Count, reply);
        reply.Add((byte)(sum & 0xff));
        reply.Add((byte)(sum >> 8));
        return reply.ToArray();
    }

    void MemWrite(int addr, byte[] values, bool toRom)
    {
        int end = addr + values.Length;
        if (end > RamSize || Enumerable.Range(addr, values.Length).Any(IsLive))
        {
            Error(PmxStatusErrorList.RamAccessError);
            Set16((int)RamAddrList.ErrorRamAccess, addr);
            return;
        }
        int mode = (int)RamAddrList.ControlMode;
        if (addr <= mode && mode < end && values[mode - addr] != ram[mode]
            && ram[(int)RamAddrList.TorqueSwitch] != (byte)TorqueSwitchType.Free)
        {
            // The control mode changes only while the motor is free.
            Error(PmxStatusErrorList.ModeError);
            return;
        }
        Array.Copy(values, 0, ram, addr, values.Length);
        if (toRom)
        {
            for (int a = addr; a < end; a++) if (IsSetting(a)) rom[a] = ram[a];
        }
        Follow();
    }

    void MotorWrite(byte torque, List<byte> goals)
    {
        var switches = new[] { TorqueSwitchType.Control, TorqueSwitchType.TorqueOn, TorqueSwitchType.Free, TorqueSwitchType.Brake, TorqueSwitchType.Hold };
        if (!switches.Contains((TorqueSwitchType)torque) || (int)RamAddrList.GoalCommandValue1 + goals.Count > RamSize)
        {
            Error(PmxStatusErrorList.DataError);
            return;
        }
        if (torque != (byte)TorqueSwitchType.Control) ram[(int)RamAddrList.TorqueSwitch] = torque;
        goals.CopyTo(ram, (int)RamAddrList.GoalCommandValue1);
        Follow();
    }

    void SystemWrite(byte option, List<byte> data)
    {
        byte newId = data[0], newBaudrate = data[1], newParity = data[2], newResponseTime = data[3];
        if ((option & 0x01) != 0 && newId >= 0xFE || (option & 0x02) != 0 && newBaudrate > (byte)EditBaudrate._3000000
            || (option & 0x04) != 0 && newParity > (byte)EditParity.Even)
        {
            Error(PmxStatusErrorList.DataError);
            return;
        }
        if ((option & 0x01) != 0) Id = newId;
        if ((option & 0x02) != 0) baudrate = newBaudrate;
        if ((option & 0x04) != 0) parity = newParity;
        if ((option & 0x08) != 0) responseTime = newResponseTime;
    }
}
