using System.Diagnostics;
using Xunit;

namespace DMsite.Tests;

public sealed class TelrobexTests : IDisposable
{
    const string Xml = "<main><title>Jane Doe</title></main>";
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own folder, which Dispose
    /// deletes.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("telrobex-").FullName;
    static readonly string Tool = Site.Dll("telrobex", "telrobex");

    string Telrobex(params string[] args) => Site.Run(Tool, dir, null, null, args);
    string Read(string name) => File.Exists(Path.Combine(dir, name)) ? File.ReadAllText(Path.Combine(dir, name)) : null;

    [Theory]
    [InlineData("5", "DMmain.txt")]
    [InlineData("4", "bwteach.txt")]
    public void Encrypts_the_file_into_the_call_types_file_in_the_current_folder(string callType, string written)
    {
        File.WriteAllText(Path.Combine(dir, "data.xml"), Xml);
        // Arguments are the file, the fixed 1 2 3, the call type and the passphrase.
        Telrobex("data.xml", "1", "2", "3", callType, "secret");
        string encrypted = Read(written);
        Assert.NotNull(encrypted);
        Assert.DoesNotContain("Jane", encrypted);
        Assert.Equal(Xml, Decrypt(encrypted, "secret"));
    }

    [Fact]
    public void Refuses_without_a_passphrase()
    {
        File.WriteAllText(Path.Combine(dir, "data.xml"), Xml);
        Assert.Equal((1, "telrobex: no passphrase given"), Failed("data.xml", "1", "2", "3", "5"));
        Assert.Null(Read("DMmain.txt"));
    }

    /// <summary>
    /// Four arguments, call type 6, or a seventh argument other than "done" all leave no .txt file.
    /// </summary>
    [Theory]
    [InlineData("data.xml", "1", "2", "3")]
    [InlineData("data.xml", "1", "2", "3", "6")]
    [InlineData("data.xml", "1", "2", "3", "5", "secret", "Done")]
    public void Does_nothing_when_the_arguments_are_too_few_or_not_1_2_3_and_4_or_5(params string[] args)
    {
        File.WriteAllText(Path.Combine(dir, "data.xml"), Xml);
        Telrobex(args);
        Assert.Empty(Directory.GetFiles(dir, "*.txt"));
    }

    [Fact]
    public void A_wrong_passphrase_or_a_missing_file_fails_and_writes_nothing()
    {
        File.WriteAllText(Path.Combine(dir, "data.xml"), Xml);
        Telrobex("data.xml", "1", "2", "3", "5", "secret");
        string encrypted = Read("DMmain.txt");
        // Renamed so that a DMmain.txt left by the failing run would show up.
        File.Move(Path.Combine(dir, "DMmain.txt"), Path.Combine(dir, "enc.data"));
        Assert.Equal(1, Failed("enc.data", "1", "2", "3", "5", "wrong", "done").Item1);
        Assert.Null(Read("DMmain.txt"));
        // A missing input file also fails with a "telrobex: " message.
        Assert.StartsWith("telrobex: ", Failed("missing.xml", "1", "2", "3", "5", "secret").Item2);
        Assert.Equal(Xml, Decrypt(encrypted, "secret"));
    }

    // Decrypts through telrobex itself: FILE 1 2 3 5 PASSPHRASE done.
    string Decrypt(string encrypted, string passphrase)
    {
        File.WriteAllText(Path.Combine(dir, "enc.data"), encrypted);
        // Removes earlier output so Read returns null, not a stale file, when decryption writes
        // nothing. File.Delete ignores a missing file.
        File.Delete(Path.Combine(dir, "DMmain.txt"));
        Telrobex("enc.data", "1", "2", "3", "5", passphrase, "done");
        return Read("DMmain.txt");
    }

    // A run that fails: its exit code and the line it writes to standard error.
    (int, string) Failed(params string[] args)
    {
        ProcessStartInfo psi = new("dotnet") { WorkingDirectory = dir, RedirectStandardError = true };
        psi.ArgumentList.Add(Tool);
        foreach (string a in args) { psi.ArgumentList.Add(a); }
        using Process p = Process.Start(psi);
        // Reads stderr to the end before waiting so a full pipe cannot hang the run. Stdout is not
        // redirected.
        string error = p.StandardError.ReadToEnd().Trim();
        p.WaitForExit();
        return (p.ExitCode, error);
    }

    public void Dispose() => Directory.Delete(dir, true);
}
