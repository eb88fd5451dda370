using System.Diagnostics;
using System.IO.Ports;
using PMX;
using Xunit;

/// <summary>
/// A directory of its own with a pseudo-terminal linked in it as the port: behind it the stand-in
/// servo (stubs/PmxServo), or with servo false a bare socat pair whose other end is port.servo.
/// The programs are started there from their own dll, as their users start them.
/// </summary>
sealed class Bench : IDisposable
{
    static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    static readonly string Root = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public readonly string Dir = Directory.CreateTempSubdirectory("pmx").FullName;
    readonly string port;
    readonly Process line;

    public Bench(string port = "COM3", bool servo = true)
    {
        this.port = port;
        if (servo)
        {
            // The stand-in says which port it serves once its end is open.
            line = Start("dotnet", $"\"{Dll("stubs/PmxServo", "PmxServo")}\" {port}", true);
            Assert.Contains(port, line.StandardOutput.ReadLine());
            return;
        }
        line = Start("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={port}.servo", false);
        for (int i = 0; i < 100 && !(File.Exists(Path(port + ".servo")) && File.Exists(Path(port))); i++) Thread.Sleep(50);
    }

    public string Path(string name) => System.IO.Path.Combine(Dir, name);

    static string Dll(string folder, string name) => System.IO.Path.Combine(Root, folder, "bin", Config, "net10.0", name + ".dll");

    Process Start(string file, string args, bool output) => Process.Start(new ProcessStartInfo(file, args)
    {
        WorkingDirectory = Dir,
        RedirectStandardOutput = output,
    })!;

    /// <summary>
    /// Runs a sample from its entry point in this directory and returns what it printed.
    /// </summary>
    public string Run(string program)
    {
        using var p = Start("dotnet", $"\"{Dll(program, program)}\"", true);
        var output = p.StandardOutput.ReadToEndAsync();
        Assert.True(p.WaitForExit(90000), program + " did not end");
        return output.Result;
    }

    /// <summary>
    /// The library on this port, opened as the samples open it.
    /// </summary>
    public PmxSerialClass Open(int baudrate = 115200)
    {
        var pmx = new PmxSerialClass();
        Assert.True(pmx.open(Path(port), baudrate, Parity.None, 1000));
        return pmx;
    }

    public void Dispose()
    {
        line.Kill(true);
        line.WaitForExit();
        Directory.Delete(Dir, true);
    }
}
