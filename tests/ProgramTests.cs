/*
 * Tests launch the compiled eventvalvitro and MiveMex executables through mono, pointing
 * MONO_EVENTLOG_TYPE at a fresh temporary folder so each test reads only the entries it caused.
 * Run returns the captured standard output and exit code, and Entries then reads the files Mono
 * wrote under the APPLICATION log. The facts check entry fields, fallbacks for unrecognized
 * options, help output and argument-count rejection.
 */
using System.Diagnostics;
using Xunit;

// Runs the built programs with mono as a user would. eventvalvitro's entries go to Mono's
// local-file event log in a folder of the test's own.
public class ProgramTests
{
    static (string Output, int ExitCode) Run(string exe, string logDir, params string[] args)
    {
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, exe));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["MONO_EVENTLOG_TYPE"] = "local:" + logDir;
        using var process = Process.Start(start)!;
        // Standard output is read to the end before WaitForExit, so a full pipe cannot stall the
        // child before it exits.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, process.ExitCode);
    }

    static string[] Entries(string logDir)
    {
        string dir = Path.Combine(logDir, "APPLICATION");
        // Each file is read as one entry; a missing folder means nothing was logged and yields an
        // empty array instead of an exception.
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).ToArray() : [];
    }

    static string LogDir() => Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void EventvalvitroWritesEntry()
    {
        string logDir = LogDir();
        var (_, code) = Run("eventvalvitro.exe", logDir,
            "--d", "<p>Disk <b>full</b><br/>on C:</p>", "--L", "Warning", "--id", "42", "--t", "device");

        Assert.Equal(0, code);
        string entry = Assert.Single(Entries(logDir));
        Assert.Contains("InstanceID: 42\n", entry);
        // EntryType 2 is the numeric value of EventLogEntryType.Warning, while the fallback test
        // expects 4, Information.
        Assert.Contains("EntryType: 2\n", entry);
        Assert.Contains("Source: Valvitro\n", entry);
        Assert.Contains("Category: 4\n", entry);
        // The expected text has the HTML tags removed, the line break turned into a newline, and a
        // trailing NUL.
        Assert.EndsWith("\nDisk full\non C:\0", entry);
    }

    [Fact]
    public void EventvalvitroFallsBackToInformationAndZeros()
    {
        string logDir = LogDir();
        Run("eventvalvitro.exe", logDir, "--d", "x", "--l", "verbose", "--t", "other");

        string entry = Assert.Single(Entries(logDir));
        Assert.Contains("InstanceID: 0\n", entry);
        Assert.Contains("EntryType: 4\n", entry);
        Assert.Contains("Category: 0\n", entry);
    }

    [Fact]
    public void EventvalvitroHelpPrintsUsageAndWritesNothing()
    {
        string logDir = LogDir();
        var (output, code) = Run("eventvalvitro.exe", logDir, "--d", "x", "--help");

        Assert.Equal(0, code);
        Assert.Contains("Usage: eventvalvitro", output);
        Assert.Contains("--t     The category", output);
        Assert.Empty(Entries(logDir));
    }

    [Fact]
    public void MiveMexRejectsWrongNumberOfArguments()
    {
        var (output, code) = Run("MiveMex.exe", LogDir(), "title", "file.xps");

        Assert.Equal("Wrong parameters.\n", output);
        Assert.Equal(1, code);
    }
}
