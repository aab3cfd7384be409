/* Shared by the stand-ins for Mydll_NT.dll and BuMRmvTS.dll: the stand-in spooler keeps each
   installed printer driver as a file named after the driver, holding its printer's name and
   port, in $WinDir/System32/spool/drivers/x64/3. Also names the package's own first printer. */
#include <glib.h>
#include <stdio.h>

#define FIRST_PRINTER_NAME "Package Printer"
#define FIRST_DRIVER_NAME "Package Printer Driver"
#define FIRST_PORT_NAME "PACKAGEPORT:"

static gchar *spool_folder(void)
{
  const gchar *windir = g_getenv("WinDir");
  return g_build_filename(windir ? windir : ".", "System32", "spool", "drivers", "x64", "3",
    NULL);
}

static gchar *driver_record(const char *driver_name)
{
  gchar *folder = spool_folder();
  gchar *record = g_build_filename(folder, driver_name, NULL);
  g_free(folder);
  return record;
}
