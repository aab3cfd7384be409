/* Stand-in for kernel32's WritePrivateProfileStringA on machines without Windows: sets
   key=value in [section] of an INI file through GLib's GKeyFile, creating the file when it is
   missing. A '\' in the file's path is a folder separator, as on Windows. */
#include <glib.h>

long WritePrivateProfileStringA(const char *section, const char *key, const char *value,
  const char *file_name)
{
  gchar *path = g_strdelimit(g_strdup(file_name), "\\", '/');
  GKeyFile *ini = g_key_file_new();
  GError *error = NULL;
  long written = 0;
  if (g_key_file_load_from_file(ini, path, G_KEY_FILE_KEEP_COMMENTS, &error)
    || g_error_matches(error, G_FILE_ERROR, G_FILE_ERROR_NOENT))
  {
    g_key_file_set_value(ini, section, key, value);
    written = g_key_file_save_to_file(ini, path, NULL);
  }
  g_clear_error(&error);
  g_key_file_free(ini);
  g_free(path);
  return written;
}
