/*
 * Picks the folder from which the connect helper executable is started. When the application
 * folder path contains a parenthesis, the exe and its interop DLL are copied into a per-version
 * folder under the temp path. That folder is returned only if both files ended up there;
 * otherwise, and for paths without parentheses, the application folder is returned. Each file step
 * logs its errors and continues.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using ZaldeVan;

namespace DAL
{
    public static class OracleConnectionHelper
    {
        public static string PrepareConnectExe()
        {
            string sName = GetAssemblyPath();
            if (sName.Contains("(") || sName.Contains(")"))
            {
                string tempDir = System.IO.Path.GetTempPath();
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(sName + @"\" + DALFixwerte.CONNECT_EXE);
                // The folder name includes the helper's file version, so each version gets its own
                // folder.
                string subDir = "TORVANORConnect" + fvi.FileVersion;

                string sPath = System.IO.Path.Combine(tempDir, subDir);

                if (!System.IO.Directory.Exists(sPath))
                    System.IO.Directory.CreateDirectory(sPath);

                try
                {
                    // Deletes every other temp folder whose name starts with the prefix, comparing
                    // paths case-insensitively. A folder that cannot be deleted is logged and
                    // skipped.
                    foreach (string itPath in System.IO.Directory.GetDirectories(tempDir, "TORVANORConnect*").Where(n => n.ToLower() != sPath.ToLower()).ToArray())
                    {
                        try
                        {
                            System.IO.Directory.Delete(itPath, true);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteError("Fehler beim Bereinigen der Connect-Folder ... " + ex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteError("Fehler beim Aufzählen der Connect-Folder ... " + ex.ToString());
                }

                try
                {
                    // Files already present are kept, not overwritten.
                    if (!System.IO.File.Exists(sPath + @"\" + DALFixwerte.CONNECT_EXE))
                        System.IO.File.Copy(sName + @"\" + DALFixwerte.CONNECT_EXE, sPath + @"\" + DALFixwerte.CONNECT_EXE);
                }
                catch (Exception ex)
                {
                    Logging.WriteError("Fehler beim Kopieren der Connect-Exe ... " + ex.ToString());
                }

                try
                {
                    if (!System.IO.File.Exists(sPath + @"\" + DALFixwerte.CONNECT_INTEROP_DLL))
                        System.IO.File.Copy(sName + @"\" + DALFixwerte.CONNECT_INTEROP_DLL, sPath + @"\" + DALFixwerte.CONNECT_INTEROP_DLL);
                }
                catch (Exception ex)
                {
                    Logging.WriteError("Fehler beim Kopieren der Connect-Dll ... " + ex.ToString());
                }

                // If either file is missing, the helper runs from the application folder instead.
                if (!System.IO.File.Exists(sPath + @"\" + DALFixwerte.CONNECT_EXE) || !System.IO.File.Exists(sPath + @"\" + DALFixwerte.CONNECT_INTEROP_DLL))
                {
                    return sName;
                }
                else
                {
                    return sPath;
                }
            }
            return sName;
        }

        public static string GetAssemblyPath()
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
    }
}
