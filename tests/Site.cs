/*
 * Builds a private copy of the sample site in a unique temp folder, encrypts its XML data files
 * with telrobex, and starts the site server on that copy. Tests then run pages through the
 * Silverlight host and read its output lines. Every tool runs as its own `dotnet` process through
 * Start, and Run feeds it input lines and collects its output. The xunit "site" collection shares
 * one instance, so all its tests use one server and one Temp folder.
 */
using System.Diagnostics;
using Xunit;

namespace DMsite.Tests;

// The sample site as the README runs it: telrobex encrypts a copy of site/, the site server
// serves it on the data's address, and each page runs in the host with the user's actions.
public sealed class Site : IDisposable
{
    public const string Url = "http://127.0.0.1:47801/";
    public const string Passphrase = "DATA_FILE_PASSPHRASE_PLACEHOLDER";
    public static readonly string Root = FindRoot();
    /// <summary>
    /// From a base directory such as .../bin/Debug/net10.0/, trimming the trailing separator and
    /// taking the parent's name gives "Debug", so Dll finds the other projects built in the same
    /// configuration.
    /// </summary>
    static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

    /// <summary>
    /// A new GUID for each fixture keeps runs from sharing a folder; Dispose deletes it.
    /// </summary>
    public readonly string Temp = Path.Combine(Path.GetTempPath(), "dmsite-" + Guid.NewGuid().ToString("N"));
    public string Folder => Path.Combine(Temp, "site");
    public string State => Path.Combine(Temp, "state");
    readonly Process server;

    public Site()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(Root, "site"), "*.*", SearchOption.AllDirectories))
        {
            // Each copy keeps its path relative to site/, so site/x/bwteach.xml lands at
            // Temp/site/x/bwteach.xml; only the copies get encrypted.
            string copy = Path.Combine(Folder, Path.GetRelativePath(Path.Combine(Root, "site"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Encrypt("DMmain.xml");
        // Every top-level subfolder of the copy is expected to hold a bwteach.xml.
        foreach (string dir in Directory.GetDirectories(Folder))
        {
            Encrypt(Path.Combine(Path.GetFileName(dir), "bwteach.xml"));
        }
        server = Start(Dll("stubs/SiteServer", "SiteServer"), Temp, new() { ["SITESERVER_STATE"] = State }, Folder, Url, "DMlogkey");
        // Reading the first line blocks until the server prints it, so no test starts before it is
        // serving.
        Assert.StartsWith("serving", server.StandardOutput.ReadLine());
    }

    // telrobex writes DMmain.txt or bwteach.txt beside the site's XML file.
    void Encrypt(string file) => Run(Dll("telrobex", "telrobex"), Path.GetDirectoryName(Path.Combine(Folder, file)), null, null,
        Path.GetFileName(file), "1", "2", "3", file == "DMmain.xml" ? "5" : "4", Passphrase);

    // Runs with one of the site's XML files changed by edit, then puts it back.
    public string[] Edited(string file, Func<string, string> edit, Func<string[]> run)
    {
        string path = Path.Combine(Folder, file), xml = File.ReadAllText(path);
        try
        {
            File.WriteAllText(path, edit(xml));
            Encrypt(file);
            return run();
        }
        finally
        {
            // This runs even when edit, encryption or run throws, restoring and re-encrypting the
            // original text so later tests in the shared fixture see the unchanged site.
            File.WriteAllText(path, xml);
            Encrypt(file);
        }
    }

    public static string Dll(string project, string name) =>
        Path.Combine(Root, project, "bin", Config, "net10.0", name + ".dll");

    // A fresh browser profile: its own isolated storage.
    public string NewBrowser() => Path.Combine(Temp, "browser-" + Guid.NewGuid().ToString("N"));

    public string[] Page(string app, string page, string browser, params string[] actions)
    {
        // The browser path becomes SILVERLIGHT_ISOSTORE, so reusing one path shares storage across
        // page runs.
        return Run(Dll("stubs/SilverlightHost", "SilverlightHost"), Temp, new() { ["SILVERLIGHT_ISOSTORE"] = browser },
            actions, Dll(app, app), Url + page).Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    public string[] Main(string browser, params string[] actions) => Page("DMmainSA", "DMmain.html", browser, actions);

    public void Login(string browser, string user, string password, bool secondCourse = false)
    {
        string[] login = ["click login", "type usr " + user, "type pwd " + password, "click submit"];
        // Login counts as done when the host reports navigating back to DMmain.html; with
        // secondCourse, cls2 is clicked before the login steps.
        Assert.Contains("navigate: " + Url + "DMmain.html", Main(browser, secondCourse ? ["click cls2", .. login] : login));
    }

    public static string Run(string dll, string dir, Dictionary<string, string> env, IEnumerable<string> input, params string[] args)
    {
        using Process p = Start(dll, dir, env ?? new(), args);
        foreach (string line in input ?? []) { p.StandardInput.WriteLine(line); }
        // Closing input tells the process that no more actions follow.
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        // A process still running after 60 seconds fails the test.
        Assert.True(p.WaitForExit(60000));
        return output.Replace("\r", "");
    }

    static Process Start(string dll, string dir, Dictionary<string, string> env, params string[] args)
    {
        ProcessStartInfo psi = new("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        psi.ArgumentList.Add(dll);
        foreach (string a in args) { psi.ArgumentList.Add(a); }
        foreach (var e in env) { psi.Environment[e.Key] = e.Value; }
        Directory.CreateDirectory(dir);
        return Process.Start(psi);
    }

    static string FindRoot()
    {
        DirectoryInfo dir = new(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "DMsite.slnx"))) { dir = dir.Parent; }
        return dir.FullName;
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree before the folder it serves is deleted.
        server.Kill(true);
        server.WaitForExit();
        Directory.Delete(Temp, true);
    }
}

/// <summary>
/// Tests marked with Collection("site") share one Site, created before the first of them and
/// disposed after the last.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site>
{
}
