/*
 * Tests Installer1 end to end through the same path as its host: each test builds an
 * InstallContext with uilevel=2, sets drivercount verbatim, then calls Install or Uninstall and
 * inspects the files under the x64 spool folder of that test's WinDir. The constructor points
 * WinDir at a random temp folder and Dispose deletes it, so each test starts with no drivers
 * installed. Failures are checked both by the InstallException message and by the text appended to
 * the shared trace log.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CustomActions.Tests
{
  // Drives the real Installer1 as its host does, with WinDir at a fresh folder for each test.
  public class Installer1Tests : IDisposable
  {
    // The package's own first printer, as the Mydll_NT.dll stand-in installs it.
    const string FirstDriver = "Package Printer Driver";
    const string IniFile = "BuMIniTS1.ini";
    /// <summary>
    /// The log lives outside WinDir, so Dispose leaves it in place and it grows across tests;
    /// FailsWithLog reads only the part each job adds.
    /// </summary>
    static readonly string LogFile = Path.GetTempPath() + "BiPDMSITraceDataLog.txt";
    readonly string _winDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string _x64;

    public Installer1Tests()
    {
      Environment.SetEnvironmentVariable("WinDir", _winDir);
      _x64 = Path.Combine(_winDir, "System32", "spool", "drivers", "x64");
    }

    public void Dispose()
    {
      if (Directory.Exists(_winDir))
      {
        Directory.Delete(_winDir, true);
      }
    }

    static Installer1 Host(string drivercount)
    {
      Installer1 installer = new Installer1();
      installer.Context = new InstallContext(null, new[] { "uilevel=2" });
      // Set as given: Mono's InstallContext would turn "1" into "true".
      installer.Context.Parameters["drivercount"] = drivercount;
      return installer;
    }

    static void Install(string drivercount)
    {
      Host(drivercount).Install(new Hashtable());
    }

    static void Uninstall()
    {
      Host(null).Uninstall(new Hashtable());
    }

    // The printer drivers that the stand-in spooler holds.
    string[] Drivers()
    {
      string folder = Path.Combine(_x64, "3");
      // Files in the "3" folder count as drivers, except the INI copy that a two-printer install
      // also writes there.
      return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName)
        .Where(name => name != IniFile).ToArray() : new string[0];
    }

    // Runs a job that must fail, and returns what it appended to the trace log.
    static string FailsWithLog(Action job, string message)
    {
      // A missing log counts as length zero, so the whole file read after the job is returned.
      long start = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
      Assert.Contains(message, Assert.Throws<InstallException>(job).Message);
      return File.ReadAllText(LogFile).Substring((int)start);
    }

    [Fact]
    public void InstallOnePrinterInstallsFirstPrinterOnly()
    {
      Install("1");
      Assert.Equal(new[] { FirstDriver }, Drivers());
      Assert.False(File.Exists(Path.Combine(_x64, IniFile)));
    }

    [Fact]
    public void InstallTwoPrintersWritesBothIniCopiesAndInstallsSecondPrinter()
    {
      Install("2");
      Assert.Equal(2, Drivers().Length);
      foreach (string ini in new[] { Path.Combine(_x64, IniFile), Path.Combine(_x64, "3", IniFile) })
      {
        string text = File.ReadAllText(ini);
        foreach (string key in new[] { "ResourceDLLName", "TIFFDLLName", "JPEGDLLName", "INIFileName" })
        {
          // Each key must appear exactly once in each INI copy, at the start of a line, with a
          // value pointing into x64/3/.
          Assert.Single(Regex.Matches(text, "(?m)^" + key + "=.*x64/3/"));
        }
      }
    }

    [Fact]
    public void UninstallAfterTwoPrintersRemovesBoth()
    {
      Install("2");
      Uninstall();
      Assert.Empty(Drivers());
    }

    [Fact]
    public void InstallRejectsOtherDriverCountAndInstallsNothing()
    {
      // The leading space makes " 2" differ from "2", so it is rejected as another driver count
      // before any x64 folder is created.
      string logged = FailsWithLog(() => Install(" 2"), "Maximum two multi-printers");
      Assert.Contains("Maximum two multi-printers", logged);
      Assert.False(Directory.Exists(_x64));
    }

    [Fact]
    public void InstallStopsWhenFirstPrinterFails()
    {
      Install("1");
      // The first printer is already installed, so the second run fails on it and the earlier
      // driver stays the only one.
      string logged = FailsWithLog(() => Install("2"), "first printer");
      Assert.Contains("ERROR: 1795", logged);
      Assert.Equal(new[] { FirstDriver }, Drivers());
    }

    [Fact]
    public void UninstallAfterOnePrinterSkipsSecond()
    {
      Install("1");
      Uninstall();
      Assert.Empty(Drivers());
    }

    [Fact]
    public void UninstallWithNothingInstalledFails()
    {
      // A fresh WinDir holds no drivers, so uninstall throws and logs its error.
      Assert.Contains("ERROR: 1797", FailsWithLog(Uninstall, "uninstallation"));
    }
  }
}
