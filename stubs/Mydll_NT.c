/* Stand-in for Mydll_NT.dll, the Windows printer install library, on machines without Windows.
   A printer counts as installed while its driver's record (spool.h) is there. */
#include "spool.h"

#define ERROR_WRITE_FAULT 29
#define ERROR_PRINTER_DRIVER_ALREADY_INSTALLED 1795

static int install_printer(const char *printer_name, const char *driver_name,
  const char *port_name, int silent)
{
  gchar *folder = spool_folder();
  gchar *record = g_build_filename(folder, driver_name, NULL);
  gchar *text = g_strdup_printf("%s\n%s\n", printer_name, port_name);
  int result = 0;
  if (g_file_test(record, G_FILE_TEST_EXISTS))
  {
    result = ERROR_PRINTER_DRIVER_ALREADY_INSTALLED;
  }
  else if (g_mkdir_with_parents(folder, 0755) != 0
    || !g_file_set_contents(record, text, -1, NULL))
  {
    result = ERROR_WRITE_FAULT;
  }
  else if (!silent)
  {
    printf("Printer \"%s\" installed.\n", printer_name);
    fflush(stdout);
  }
  g_free(text);
  g_free(record);
  g_free(folder);
  return result;
}

int PrinterInstallMSI_TIFFTS(void *hInstall)
{
  return install_printer(FIRST_PRINTER_NAME, FIRST_DRIVER_NAME, FIRST_PORT_NAME, 1);
}

int dInstallBlackIcePrinter2(const char *config_ini, const char *driver_file,
  const char *monitor_file, const char *monitor_name, const char *port_name,
  const char *processor_file, const char *processor_name, const char *resource_dll,
  const char *user_interface_name, const char *printer_name, const char *driver_name,
  const char *tiff_dll, const char *jpeg_dll, int printer_type, int silent)
{
  return install_printer(printer_name, driver_name, port_name, silent);
}

int dIsInstalledPrinterDriver(const char *driver_name)
{
  gchar *record = driver_record(driver_name);
  int installed = g_file_test(record, G_FILE_TEST_EXISTS);
  g_free(record);
  return installed;
}
