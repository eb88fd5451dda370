/*
 * Runs each console sample through a Bench, checks its printed output, and for several samples
 * reopens the port with the library to read back what the sample changed on the unit. ConsoleJobs
 * holds the shared header string and the AllOk check, which LongConsoleJobs reuses. WindowJob
 * makes the library calls directly, including failed exchanges. GroupSyncJob reads raw bytes from
 * the other end of a port pair. Every test makes its own Bench in a using, so the Bench is
 * disposed when the test ends.
 */
using PMX;
using Xunit;

/// <summary>
/// One test a job: each console sample run from its entry point against the stand-in servo, its
/// printout checked against what it sent.
/// </summary>
public class ConsoleJobs
{
    /// <summary>
    /// The samples print this header line right before each eight-value row, so the assertions join
    /// the two with "\n" and need them on adjacent lines.
    /// </summary>
    internal const string Header = "[位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]";

    /// <summary>
    /// Every successful status prints as "0x0". The count must match exactly, so a missing or extra
    /// status line fails. The regex then rejects any hex status whose first digit is not zero, for
    /// example "0x1".
    /// </summary>
    internal static void AllOk(string output, int count)
    {
        Assert.Equal(count, output.Split('\n').Count(l => l.Contains("0x0")));
        Assert.DoesNotMatch(@"0x[1-9a-f]", output);
    }

    [Fact]
    public void Sample001_WritesPositionAndCurrentAndReadsThemBack()
    {
        using var bench = new Bench();
        var output = bench.Run("001_part");
        // Seven status lines in all. The READ row must match the Double write, so the written
        // values are what the unit returns.
        AllOk(output, 7);
        Assert.Contains($"MotorWRITE 0x0\n{Header}\n[-32000, 0, 250, 0, 0, 0, 0, 0]", output);
        Assert.Contains($"MotorWRITE(Double) 0x0\n{Header}\n[-18000, 0, 500, 0, 0, 0, 0, 0]", output);
        Assert.Contains($"MotorREAD 0x0\n{Header}\n[-18000, 0, 500, 0, 0, 0, 0, 0]", output);
    }

    [Fact]
    public void Sample002_FactoryResetWithTheReadSerialNumber()
    {
        using var bench = new Bench();
        var pmx = bench.Open();
        // Puts a known value into the system data first, so the reset has something to undo. The
        // port is then closed so that the sample can open it.
        Assert.Equal(0, pmx.SystemWRITE(0, 0x08, 0, 0, 0, 0x32));
        pmx.close();

        Assert.Contains("FactoryResetコマンドが正常に動作しました( 0x0 )", bench.Run("002_part"));

        pmx.open(bench.Path("COM3"));
        Assert.Equal(0, pmx.SystemREAD(0, out var system));
        Assert.Equal(0, system[12]);
    }

    [Fact]
    public void Sample003_LoadBringsTheRomReceiveModeBack()
    {
        using var bench = new Bench();
        var pmx = bench.Open();
        pmx.setMotorReceive(0, (byte)ReceiveDataOption.Position, 1);
        pmx.setMotorReceive(0, (byte)ReceiveDataOption.Full, 0);
        pmx.close();

        Assert.Contains("LOADコマンドが正常に動作しました( 0x0 )", bench.Run("003_part"));

        pmx.open(bench.Path("COM3"));
        Assert.Equal(0, pmx.MotorREAD(0, (byte)ReceiveDataOption.Position, out _, out _, 1));
    }

    [Fact]
    public void Sample005_SameSequenceOnCom4()
    {
        using var bench = new Bench("COM4");
        var output = bench.Run("005_part");
        // This sample prints its statuses as plain decimal "0", so AllOk, which looks for "0x0",
        // is not used here.
        Assert.Contains($"MotorWRITE 0\n{Header}\n[-32000, 0, 250, 0, 0, 0, 0, 0]", output);
        Assert.Contains($"MotorREAD 0\n{Header}\n[-18000, 0, 500, 0, 0, 0, 0, 0]", output);
        Assert.Contains("setMotorFree 0", output);
    }

    [Fact]
    public void Sample007_SingleGoalsAndSetPositionWithReceiveData()
    {
        using var bench = new Bench();
        var output = bench.Run("007_part");
        AllOk(output, 8);
        Assert.Contains($"MotorWRITE(Single) 0x0\n{Header}\n[-18000, 0, 0, 0, 0, 25, 30, 12000]", output);
        // setPosition prints its receive data and then the position it read back, on the next
        // line.
        Assert.Contains($"setPosition 0x0\n{Header}\n[0, 0, 0, 0, 0, 25, 30, 12000]\nPosition>> 0", output);
    }

    [Fact]
    public void Sample008_SpeedModeRunsAndStops()
    {
        using var bench = new Bench();
        var output = bench.Run("008_part");
        AllOk(output, 6);
        Assert.Contains($"{Header}\n[0, 1000, 0, 0, 0, 25, 30, 12000]", output);
        Assert.Contains($"{Header}\n[0, 0, 0, 0, 0, 25, 30, 12000]", output);
    }

    [Fact]
    public void Sample011_ReBootFreesTheMotor()
    {
        using var bench = new Bench();
        var pmx = bench.Open();
        Assert.Equal(0, pmx.setMotorTorqueOn(0));
        pmx.close();

        Assert.Contains("ReBootコマンドが正常に動作しました( 0x0 )", bench.Run("ReBoot_Sample"));

        pmx.open(bench.Path("COM3"));
        // With option 0, the first out value is the torque switch. Torque was turned on before the
        // sample, so Free shows that ReBoot reset it.
        Assert.Equal(0, pmx.MotorREAD(0, 0, out var torqueSw, out _, 1));
        Assert.Equal((byte)TorqueSwitchType.Free, torqueSw);
    }

    [Fact]
    public void Sample012_SystemWriteAndBack()
    {
        using var bench = new Bench();
        var output = bench.Run("012_part");
        // Takes the only line that starts with the seven-character label, and Substring(7) leaves
        // just the number. Single throws if that line is missing or printed twice.
        var serial = output.Split('\n').Single(l => l.StartsWith("シリアル番号:")).Substring(7);
        Assert.Contains("GetSerialNumberでもシリアル番号を取得できます:" + serial, output);
        Assert.Contains("SerialWRITE flag >> 0x0\n", output);
        Assert.Contains("setId flag >> 0x0\n", output);
        Assert.Contains("setBaudrate flag >> 0x0\n", output);

        var pmx = bench.Open();
        Assert.Equal(0, pmx.SystemREAD(0, out var system));
        // The first four bytes of the system data, read as a UInt32, must equal the printed
        // serial. Bytes 12 to 14 must hold the values the sample wrote.
        Assert.Equal(serial, BitConverter.ToUInt32(system, 0).ToString());
        Assert.Equal(new byte[] { 0x32, 0, (byte)EditBaudrate._115200 }, system[12..15]);
    }
}

/// <summary>
/// The two longest samples, beside the others.
/// </summary>
public class LongConsoleJobs
{
    [Fact]
    public void Sample004_MemWriteGoalsInThreeModes()
    {
        using var bench = new Bench();
        var output = bench.Run("004_part");
        ConsoleJobs.AllOk(output, 18);
        Assert.Contains("現在位置:9000\n現在速度:0\n現在電流値:0", output);
    }

    [Fact]
    public void Sample006_PositionAndTimeMovesThenZero()
    {
        using var bench = new Bench();
        var output = bench.Run("006_part");
        ConsoleJobs.AllOk(output, 16);
        // Three moves each print this position line and this row.
        Assert.Equal(3, output.Split('\n').Count(l => l == "Position>>-9000"));
        Assert.Equal(3, output.Split('\n').Count(l => l == "[9000, 0, 0, 0, 0, 0, 0, 0]"));

        var pmx = bench.Open();
        Assert.Equal(0, pmx.getPosition(0, out short position));
        Assert.Equal(0, position);
    }
}

/// <summary>
/// The window's job (010) through the library calls its handlers make, on COM4.
/// </summary>
public class WindowJob
{
    [Fact]
    public void TorqueOnSetPosGetPosFreeAndErrorReset()
    {
        using var bench = new Bench("COM4");
        // Opens at 1000000 rather than Open's default argument.
        var pmx = bench.Open(1000000);
        Assert.Equal(0, pmx.setMotorTorqueOn(0));
        pmx.setControlMode(0, 1, 1);
        Assert.Equal(0, pmx.setPosition(0, -4500));
        Assert.Equal(0, pmx.getPosition(0, out short position));
        Assert.Equal(-4500, position);

        // No unit answers ID 1: checkStatus shows that no data came back.
        Assert.Equal(0xff00, pmx.getPosition(1, out position));

        // A mode change while the torque is on is refused, and the unit keeps showing it.
        Assert.Equal((int)PmxStatusErrorList.ModeError, pmx.setControlMode(0, 2, 1));
        // The refused mode change still shows on the next command, until resetFullStatus clears
        // it. After that, setMotorFree returns 0 again.
        Assert.Equal((int)PmxStatusErrorList.ModeError, pmx.setPosition(0, 0));
        Assert.Equal(0, pmx.resetFullStatus(0));
        Assert.Equal(0, pmx.setMotorFree(0));
    }

    /// <summary>
    /// A port that is gone (closed here) or a reply cut short fails that one exchange, each of
    /// the three kinds, and the next one still goes out.
    /// </summary>
    [Fact]
    public async Task AFailedExchangeRefusesNoLaterOne()
    {
        // With servo false nothing answers, so the test plays the unit on "COM4.servo". The 1000
        // ms ReadTimeout turns a missing byte into a TimeoutException rather than a hang.
        using var bench = new Bench("COM4", servo: false);
        var pmx = bench.Open();
        using var other = new System.IO.Ports.SerialPort(bench.Path("COM4.servo")) { ReadTimeout = 1000 };
        other.Open();
        var group = new PmxGroupSync(new[] { new PmxMotor { Id = 1, Comm = pmx } });

        // With the port closed, single commands return 0xff00 but the group send throws. Reopening
        // must return true before the later exchanges.
        pmx.close();
        Assert.Equal(0xff00, pmx.LOAD(0));
        Assert.Equal(0xff00, pmx.setMotorFree(0));
        Assert.Throws<InvalidOperationException>(() => group.sendMotorGoalPosition());
        Assert.True(pmx.open(bench.Path("COM4")));

        // A reply whose Length byte says 3.
        var reply = Task.Run(() =>
        {
            // Consumes the eight bytes of the setMotorFree request, then answers while the library
            // is still waiting for the reply.
            for (int i = 0; i < 8; i++) other.ReadByte();
            other.Write(new byte[] { 0xFF, 0xFF, 0, 3, (byte)SendCmd.MotorWRITE, 0 }, 0, 6);
        });
        Assert.Equal(0xff00, pmx.setMotorFree(0));
        await reply;

        // After the cut-short reply, the group send still goes out: the first byte the other end
        // sees is 0xFF.
        group.sendMotorGoalPosition();
        Assert.Equal(0xFF, other.ReadByte());
    }
}

public class GroupSyncJob
{
    /// <summary>
    /// Sends the goals of two motors (9000 and -4500) as a group into one end of a socat pair and
    /// returns the count bytes the other end got; nothing follows them, nor a send once disposed.
    /// </summary>
    static byte[] Send(int count, Action<PmxMotor>? setMode = null)
    {
        using var bench = new Bench("COM3", servo: false);
        var pmx = bench.Open();
        using var other = new System.IO.Ports.SerialPort(bench.Path("COM3.servo")) { ReadTimeout = 1000 };
        other.Open();
        var motors = new[] { new PmxMotor { Id = 1, Comm = pmx, CmdGoalPosition = 9000 }, new PmxMotor { Id = 2, Comm = pmx, CmdGoalPosition = -4500 } };
        // Modes are set on each motor before PmxGroupSync is constructed from the array.
        foreach (var motor in motors) setMode?.Invoke(motor);
        var group = new PmxGroupSync(motors);
        group.sendMotorGoalPosition();

        var got = new byte[count];
        // Reads exactly count bytes. After Dispose, a second send must write nothing, so the next
        // ReadByte times out.
        for (int i = 0; i < count; i++) got[i] = (byte)other.ReadByte();
        group.Dispose();
        group.sendMotorGoalPosition();
        Assert.Throws<TimeoutException>(() => other.ReadByte());
        pmx.close();
        return got;
    }

    [Fact]
    public void GoalsOfTwoMotorsInOneBroadcastFrameUntilDisposed()
    {
        var got = Send(11);

        // Both goals travel in this one exact 11-byte frame, so any change to the framing or goal
        // encoding fails here.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFE, 0x0B, 0xA1, 0xBC, 0x02, 0x28, 0x23, 0x6C, 0xEE }, got);
    }

    [Fact]
    public void SpeedAndHoldGoOutInTheirOwnFrames()
    {
        // With Speed mode and Hold torque, two 9-byte frames follow the 11-byte goal frame: 11 + 9
        // + 9 = 29 bytes read.
        var got = Send(11 + 9 + 9, m => (m.ControlMode, m.NextControlMode, m.TorqueMode) = (ControlMode.Speed, ControlMode.Speed, TorqueSwitchType.Hold));

        // got[11..20] is the first 9-byte frame and got[20..29] is the second, so their order is
        // checked as well as their contents.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFE, 0x09, 0xA1, 0xF5, 0x01, 0x02, 0x02 }, got[11..20]);
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFE, 0x09, 0xA1, 0xF4, 0x01, 0x08, 0x00 }, got[20..29]);
    }
}
