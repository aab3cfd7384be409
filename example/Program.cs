using System;
using System.Collections;
using System.Configuration.Install;

namespace CustomActions
{
  // Does the host's part: runs Installer1 as Windows Installer runs an installer-class custom
  // action. Arguments such as "drivercount=2 uilevel=2" become Context.Parameters; a first
  // argument "/u" uninstalls.
  static class Program
  {
    static int Main(string[] args)
    {
      Installer1 installer = new Installer1();
      installer.Context = new InstallContext(null, args);
      // Mono's InstallContext turns the values "1" and "yes" into "true"; the host hands each
      // value on as given.
      foreach (string arg in args)
      {
        string[] pair = arg.Split(new[] { '=' }, 2);
        if (pair.Length == 2)
        {
          installer.Context.Parameters[pair[0]] = pair[1];
        }
      }
      try
      {
        if (args.Length > 0 && args[0] == "/u")
        {
          installer.Uninstall(new Hashtable());
        }
        else
        {
          installer.Install(new Hashtable());
        }
      }
      catch (InstallException e)
      {
        Console.WriteLine(e.Message);
        return 1;
      }
      return 0;
    }
  }
}
