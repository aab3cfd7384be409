/*
 * Installs one or two printer drivers through native exported functions, and removes them again on
 * uninstall. Install reads the "drivercount" and "uilevel" context parameters and makes sure the
 * print spooler is running. It then calls the first native install entry and, for a count of 2,
 * rewrites settings in two INI files under the x64 spool drivers folder before installing a second
 * printer from the name fields. Uninstall repeats the parameter and spooler steps, calls the
 * native uninstall entry, then removes the second printer only if its driver is still reported
 * installed. Every failure appends a timestamped line to a log in the temp folder and throws
 * InstallException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using System.Runtime.InteropServices;
 
namespace CustomActions
{
  [RunInstaller(true)]
  public partial class Installer1 : Installer
  {
    /// <summary>
    /// Called with a null handle (IntPtr.Zero); any non-zero return is treated as failure.
    /// </summary>
    [DllImport("Mydll_NT.dll",
      EntryPoint = "PrinterInstallMSI_TIFFTS", CharSet = CharSet.Unicode)]
    private static extern int PrinterInstallMSI(IntPtr hInstall);
    [DllImport("BuMRmvTS.dll",
      EntryPoint = "StartUninstallMSI_TIFFTS", CharSet = CharSet.Unicode)]
    private static extern int StartUninstallMSI(IntPtr hInstall);
    /// <summary>
    /// Arguments are positional ANSI strings, so the call in Install must keep this order; a
    /// non-zero return is treated as failure.
    /// </summary>
    [DllImport("Mydll_NT.dll",
      EntryPoint = "dInstallBlackIcePrinter2", CharSet = CharSet.Ansi,
      SetLastError = true)]
    private static extern int dInstallBlackIcePrinter2(string DRIVER_CONFIG_INI,
      string DRIVER_FILE, string MONITOR_FILE, string MONITOR_NAME,
      string PORT_NAME, string PROCESSOR_FILE, string PROCESSOR_NAME,
      string RESOURCE_DLL, string USER_INTERFACE_NAME, string PRINTER_NAME,
      string DRIVER_NAME, string TIFF_DLL, string JPEG_DLL,
      int PrinterType, bool bSilent);
    [DllImport("BuMRmvTS.dll",
      EntryPoint = "StartUninstall2", ExactSpelling = true,
      CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern int StartUninstall(string PRINTER_NAME,
      string DRIVER_NAME, string PROCESSOR_NAME, string MONITOR_NAME,
      bool bSilent);
    /// <summary>
    /// Uninstall uses this to decide whether the second printer still has to be removed.
    /// </summary>
    [DllImport("Mydll_NT.dll",
      EntryPoint = "dIsInstalledPrinterDriver")]
    private static extern bool IsInstalledPrinterDriver(string szDriverName);
 
    /// <summary>
    /// Win32 call that writes key=value under a section of an INI file, creating the file or
    /// section if it is missing.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "WritePrivateProfileStringA")]
    static extern long WritePrivateProfileString(string section,
      string key, string val, string fileName);
 
    // Variable for configure printer function.
    string DRIVER_CONFIG_FILE = "BuMIniTS1.ini";
    /// <summary>
    /// These names reach native code only through the second-printer install and the conditional
    /// uninstall; the two parameterless entries take nothing from here.
    /// </summary>
    string DRIVER_FILE = "BuMDrvTS1.dll";
    string MONITOR_FILE = "BuMMonTS1.dll";
    // Must match BuMintsg.h
    string MONITOR_NAME = "Ice 1 Monitor TS M";
    string PORT_NAME = "IcePortTSMR01:";
    string PROCESSOR_FILE = "BuMProTS1.dll";
    // Must match BuINT.H and BuMInTS.H
    string PROCESSOR_NAME = "TIFF Print Processor TS 1";
    string RESOURCE_FILE = "BuMResTS1.dll";
    string USER_INTERFACE_FILE = "BuMUifTS1.dll";
    string PRINTER_NAME = "Black Ice TIFF TS 1";
    string DRIVER_NAME = "Black Ice TIFF TS Driver 1";
    string TIFF_FILE = "Tiff32.dll";
    string JPEG_FILE = "Jpeg32.dll";
    /// <summary>
    /// Initial value is overwritten from "uilevel" by both Install and Uninstall before any native
    /// call reads it.
    /// </summary>
    bool SILENT = true;
    int DRIVER_TYPE = 4; //RUNAS_NETWORK_4

    /// <summary>
    /// Shared by StartSpooler for both Install and Uninstall.
    /// </summary>
    readonly ServiceController _service = new ServiceController("Spooler");

    public Installer1()
    {
      InitializeComponent();
    }

    protected override void OnBeforeInstall(IDictionary savedState)
    {
      base.OnBeforeInstall(savedState);
    }

    public override void Install(IDictionary stateSaver)
    {
      base.Install(stateSaver);
      // GetTempPath ends with a separator, so plain concatenation yields a valid path; dt is taken
      // once, so every log line from this run carries the same time.
      string LogFile = Path.GetTempPath() + "BiPDMSITraceDataLog.txt";
      DateTime dt = DateTime.Now;

      // Read multi-printer parameter.
      string printercount = Context.Parameters["drivercount"];
      int nPrinterCount;
      // A missing or empty value means one printer; only the exact strings "1" and "2" are
      // accepted, so " 2" or "02" take the error branch.
      if ((printercount == null) || (printercount.Length == 0))
      {
        nPrinterCount = 1;
      }
      else if (printercount == "1")
      {
        nPrinterCount = 1;
      }
      else if (printercount == "2")
      {
        nPrinterCount = 2;
      }
      else
      {
        File.AppendAllText(LogFile, dt.ToString("MM/dd/yy HH:mm:ss") + ": Maximum two multi-printers can be installed. The retry the installation and make sure the PRINTCOUNT parameter is 1 or 2." + Environment.NewLine);
        throw new InstallException("Maximum two multi-printers can be installed. The retry the installation and make sure the PRINTCOUNT parameter is 1 or 2.");
      }

      // Read silent/no UI parameter.
      int uilevel = Convert.ToInt32(Context.Parameters["uilevel"]);
      // Convert.ToInt32 turns a missing parameter into 0, giving non-silent mode; a non-numeric
      // value throws FormatException.
      if (uilevel == 2)
      {
        SILENT = true;
      }
      else
      {
        SILENT = false;
      }

      // The spooler is confirmed running before any native install call.
      StartSpooler();

      // The first printer is installed whatever the count, and its failure stops the second.
      int result = PrinterInstallMSI(IntPtr.Zero);
      if (result != 0)
      {
        File.AppendAllText(LogFile, dt.ToString("MM/dd/yy HH:mm:ss") + ": Printer driver installation ERROR: " + result + Environment.NewLine);
        throw new InstallException("Error during first printer driver installation, error code " + result);
      }

      if (nPrinterCount == 2)
      {
        // With WinDir C:\Windows, RsrcFile becomes
        // C:\Windows\System32\spool\drivers\x64\3\BuMResTS1.dll.
        string WinDir = Environment.ExpandEnvironmentVariables("%WinDir%");
        string FolderPath = Path.Combine(WinDir, @"System32\spool\drivers\x64");
        string DrvInfoFile1 = Path.Combine(FolderPath, DRIVER_CONFIG_FILE);
        string DrvInfoFile2 = Path.Combine(FolderPath, @"3", DRIVER_CONFIG_FILE);
        string RsrcFile = Path.Combine(FolderPath, @"3", RESOURCE_FILE);
        string TiffFile = Path.Combine(FolderPath, @"3", TIFF_FILE);
        string JpegFile = Path.Combine(FolderPath, @"3", JPEG_FILE);

        // Set the configuration file.
        WritePrivateProfileString("Default Settings", "ResourceDLLName", RsrcFile, DrvInfoFile1);
        // Each key goes into both the root and the "3" copy of the INI, and INIFileName in both
        // points at the "3" copy.
        WritePrivateProfileString("Default Settings", "ResourceDLLName", RsrcFile, DrvInfoFile2);
        WritePrivateProfileString("Default Settings", "TIFFDLLName", TiffFile, DrvInfoFile1);
        WritePrivateProfileString("Default Settings", "TIFFDLLName", TiffFile, DrvInfoFile2);
        WritePrivateProfileString("Default Settings", "JPEGDLLName", JpegFile, DrvInfoFile1);
        WritePrivateProfileString("Default Settings", "JPEGDLLName", JpegFile, DrvInfoFile2);
        WritePrivateProfileString("Default Settings", "INIFileName", DrvInfoFile2, DrvInfoFile1);
        WritePrivateProfileString("Default Settings", "INIFileName", DrvInfoFile2, DrvInfoFile2);

        // SILENT comes from uilevel above, and DRIVER_TYPE is 4.
        result = dInstallBlackIcePrinter2(
          DRIVER_CONFIG_FILE, DRIVER_FILE, MONITOR_FILE, MONITOR_NAME, 
          PORT_NAME, PROCESSOR_FILE, PROCESSOR_NAME, RESOURCE_FILE, 
          USER_INTERFACE_FILE, PRINTER_NAME, DRIVER_NAME, TIFF_FILE, 
          JPEG_FILE, DRIVER_TYPE, SILENT);
        if (result != 0)
        {
          File.AppendAllText(LogFile, dt.ToString("MM/dd/yy HH:mm:ss") + ": Printer driver installation ERROR: " + result + Environment.NewLine);
          throw new InstallException("Error during second printer driver installation, error code " + result);
        }
      }
    }
 
    public override void Uninstall(IDictionary savedState)
    {
      base.Uninstall(savedState);

      // Read silent/no UI parameter.
      int uilevel = Convert.ToInt32(Context.Parameters["uilevel"]);
      if (uilevel == 2)
      {
        SILENT = true;
      }
      else
      {
        SILENT = false;
      }

      StartSpooler();

      string LogFile = Path.GetTempPath() + "BiPDMSITraceDataLog.txt";
      DateTime dt = DateTime.Now;
      // The first uninstall always runs; its failure throws before the second printer is checked.
      int result = StartUninstallMSI(IntPtr.Zero);
      if (result != 0)
      {
        File.AppendAllText(LogFile, dt.ToString("MM/dd/yy HH:mm:ss") + ": Printer driver uninstallation ERROR: " + result + Environment.NewLine);
        throw new InstallException("Error during uninstallation, error code " + result);
      }
      // Skips removal when the named driver is not registered, as after a single-printer install.
      if (IsInstalledPrinterDriver(DRIVER_NAME))
      {
        result = StartUninstall(PRINTER_NAME, DRIVER_NAME, PROCESSOR_NAME, MONITOR_NAME, SILENT);
        if (result != 0)
        {
          File.AppendAllText(LogFile, dt.ToString("MM/dd/yy HH:mm:ss") + ": Printer driver uninstallation ERROR: " + result + Environment.NewLine);
          throw new InstallException("Error during uninstallation, error code " + result);
        }
      }

    }
 
    public void StartSpooler()
    {
      // Start is issued only when the service is not Running; WaitForStatus then blocks for up to
      // one minute and throws System.ServiceProcess.TimeoutException if Running is not reached.
      if (_service.Status != ServiceControllerStatus.Running)
      {
        _service.Start();

        _service.WaitForStatus(ServiceControllerStatus.Running,
          new TimeSpan(0, 1, 0));
      }
    }
  }
}
