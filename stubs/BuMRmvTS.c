/* Stand-in for BuMRmvTS.dll, the Windows printer removal library, on machines without Windows:
   removes a printer driver's record (spool.h). */
#include "spool.h"
#include <glib/gstdio.h>

#define ERROR_UNKNOWN_PRINTER_DRIVER 1797

static int remove_printer(const char *printer_name, const char *driver_name, int silent)
{
  gchar *record = driver_record(driver_name);
  int result = g_remove(record) == 0 ? 0 : ERROR_UNKNOWN_PRINTER_DRIVER;
  if (result == 0 && !silent)
  {
    printf("Printer \"%s\" removed.\n", printer_name);
    fflush(stdout);
  }
  g_free(record);
  return result;
}

int StartUninstallMSI_TIFFTS(void *hInstall)
{
  return remove_printer(FIRST_PRINTER_NAME, FIRST_DRIVER_NAME, 1);
}

int StartUninstall2(const char *printer_name, const char *driver_name,
  const char *processor_name, const char *monitor_name, int silent)
{
  return remove_printer(printer_name, driver_name, silent);
}
