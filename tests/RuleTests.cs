using PMX;
using Xunit;

/// <summary>
/// The rules the jobs rest on, through a transport that answers with a given reply, as any
/// transport overriding synchronize / synchronizeVariableRead does.
/// </summary>
public class RuleTests
{
    class Line : PmxBase
    {
        public List<byte> Reply = new List<byte>();
        public List<byte>? Sent;

        public override bool synchronize(List<byte> txBuf, out List<byte> rxBuf, int rxLen)
        {
            Sent = txBuf;
            rxBuf = new List<byte>(Reply);
            return true;
        }

        public override bool synchronizeVariableRead(List<byte> txBuf, ref List<byte> rxBuf)
        {
            Sent = txBuf;
            rxBuf.AddRange(Reply);
            return true;
        }

        /// <summary>
        /// A reply of ID 0 to cmd, as the frame format has it.
        /// </summary>
        public void Answer(SendCmd cmd, byte status, params byte[] data)
        {
            Reply = new List<byte> { 0xFF, 0xFF, 0, (byte)(8 + data.Length), (byte)cmd, status };
            Reply.AddRange(data);
            ushort crc = crc16Update(Reply.Count, Reply);
            Reply.AddRange(new[] { (byte)(crc & 0xff), (byte)(crc >> 8) });
        }
    }

    [Fact]
    public void MalformedRepliesAreReportedByKind()
    {
        var line = new Line();
        line.Answer(SendCmd.LOAD, 0);
        line.Reply[^1] ^= 0x01;
        Assert.Equal((ushort)ComError.CrcError, line.LOAD(0));

        line.Answer(SendCmd.SAVE, (byte)PmxStatusErrorList.RunError);
        Assert.Equal((ushort)ComError.FormatError | 0x80, line.LOAD(0));
    }

    [Fact]
    public void ReceiveDataFollowsTheReceiveModeAndControlMode()
    {
        var line = new Line();
        // Torque switch, then position 0xF830, current 200, voltage 12000.
        line.Answer(SendCmd.MotorREAD, 0, 1, 0x30, 0xF8, 200, 0, 0xE0, 0x2E);
        const byte mode = (byte)(ReceiveDataOption.Position | ReceiveDataOption.Current | ReceiveDataOption.Voltage);

        Assert.Equal(0, line.MotorREAD(0, mode, out var torqueSw, out var data, (byte)ControlMode.PositionCurrent));
        Assert.Equal(1, torqueSw);
        Assert.Equal(new[] { -2000, 0, 200, 0, 0, 0, 0, 12000 }, data);

        // Without the Position bit the motor turns freely and its position is unsigned.
        line.MotorREAD(0, mode, out _, out data, (byte)ControlMode.SpeedCurrent);
        Assert.Equal(0xF830, data[0]);

        Assert.Equal((ushort)ComError.MotorREADConvertError, line.MotorREAD(0, (byte)ReceiveDataOption.Full, out _, out data, 1));
        Assert.Equal(new int[8], data);
    }

    [Fact]
    public void MalformedArgumentsAreNotSent()
    {
        var line = new Line();
        Assert.Equal((ushort)ComError.FormatError, line.setBaudrate(0, 9600));
        Assert.Equal((ushort)ComError.FormatError, line.MotorWRITE(0, new[] { 9000 }, 1, out _, (byte)ControlMode.PositionCurrent));
        Assert.Null(line.Sent);

        line.Answer(SendCmd.SystemWRITE, 0);
        Assert.Equal(0, line.setBaudrate(0, 625000));
        Assert.Equal((byte)EditBaudrate._625000, line.Sent![(int)BuffPter.Data + 1]);
    }
}
