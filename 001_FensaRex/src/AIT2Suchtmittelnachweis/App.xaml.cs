/*
 * Decides from the command-line arguments which startup mode the process runs. The modes are a
 * single-instance check dialog, a standalone document viewer, unattended data-file imports,
 * one-shot setting commands that report through a message box and exit, precompiling assemblies,
 * and the main window with or without handed-over credentials. Almost every branch ends the
 * process itself through Environment.Exit or Kill, with exit codes that report the outcome,
 * instead of returning to the normal application lifetime. The interactive paths usually take the
 * same steps in order: start logging, register the global exception handlers, initialise the
 * connection strings, check the database version, check for a running upgrade, add the theme, and
 * show a window modally. Shared state is small: a lock-guarded splash screen, which
 * DismissSplashScreen closes later, and a flag that tells the document-viewer wait loop its window
 * has closed.
 */
using BelveDex;
using DraleRia;
using FensaRex;
using BLL;
using DAL;
using Ribbon;
using ScanDAL;
using ScanDAL.Ipc;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using static Ribbon.Win32;
using Application = System.Windows.Application;

namespace AIT2Suchtmittelnachweis
{
  public partial class App : Application
  {
    /// <summary>
    /// Guards _screen, because the splash screen is created during startup and closed through
    /// DismissSplashScreen, which may be called from elsewhere.
    /// </summary>
    object lckScreen = new object();
    private SplashScreen _screen = null;
    /// <summary>
    /// Set only by docViewerWindow_Closed; the /doc wait loops keep pumping messages until it turns
    /// true and then exit the process.
    /// </summary>
    private bool _bDocViewerClosed = false;
    #region startup



    /// <summary>
    /// Loads PresentationFramework under the exact name the entry assembly references before any
    /// mode is chosen. For the check-dialog switches it also redirects the configuration to the
    /// main executable's config file, so that OnStartup2 reads the right settings.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
      // FirstOrDefault yields null when no such reference exists, and Assembly.Load then throws on
      // the null name.
      var PresentationFramework = Assembly.GetEntryAssembly().GetReferencedAssemblies().FirstOrDefault(n => n.Name == "PresentationFramework");
      Assembly.Load(PresentationFramework);


      if (e.Args.Contains("/vigcheck") || e.Args.Contains("/sgvigcheck") || e.Args.Contains("/checkvig") || e.Args.Contains("/vigcheckelev"))
        SetConfigFileToExe();

      OnStartup2(e);
    }

    /// <summary>
    /// Runs one if/else chain over the arguments, and the first matching switch wins. Most branches
    /// never return normally, because they call Environment.Exit or Kill. Any code added after a
    /// branch's exit call will therefore not run.
    /// </summary>
    private void OnStartup2(StartupEventArgs e)
    {

      if (e.Args.Contains("/vigcheck") || e.Args.Contains("/sgvigcheck") || e.Args.Contains("/checkvig") || e.Args.Contains("/vigcheckelev"))
      {
        // Redirects the configuration again and resets ConfigurationManager, so every later
        // settings read in this branch uses the main executable's config file.
        SetConfigFileToExe();

        var curProc = Process.GetCurrentProcess();
        int pid = curProc.Id;
        int sess = curProc.SessionId;
        // Drops the last four characters of the 32-bit executable name, so a value ending in .exe
        // becomes the bare process name GetProcessesByName expects. Only another process in the
        // same logon session, with a different id and a command line containing vigcheck, counts
        // as a running instance.
        var dup = Process.GetProcessesByName(Fixwerte.MAIN_EXE_32.Substring(0, Fixwerte.MAIN_EXE_32.Length - 4))
          .FirstOrDefault(n => n.SessionId == sess && n.Id != pid && DALH.GetCommandLineArgs(n).Contains("vigcheck"));

        bool bElevated = e.Args.Contains("/vigcheckelev");
        // A running instance is brought to the front and this process exits with 0, so at most one
        // check dialog per session stays open.
        if (dup != null)
        {
          WINDOWPLACEMENT winPlacement = new WINDOWPLACEMENT();
          GetWindowPlacement(dup.MainWindowHandle, ref winPlacement);

          //auf keinen Fall SW_SHOWMINIMIZED, Show() ist wichtig, um den Task-Tray-Fokus zu erhalten
          // (sonst ist durch die Erzeugung eines Child-Popup keine Maximierung als Reaktion auf die Mausklick mehr möglich)
          // Restore() ist wichtig, falls das Fenster minimiert ist
          winPlacement.showCmd = (uint)ShowWindowCommands.SW_SHOWNORMAL;

          SetWindowPlacement(dup.MainWindowHandle, ref winPlacement);
          // Lets the other process take the foreground. Without this, SetForegroundWindow from a
          // background process may only flash the taskbar button.
          ControlHelper.AllowSetForegroundWindow(dup.Id);
          BDSPInvoke.SetForegroundWindow(dup.MainWindowHandle);
          Environment.Exit(0);
        }

        RegisterGlobalExceptionHandler();
        DAL.Logging.Start();


        // The empty success block is intended: only failure matters here, and it returns after
        // InitConnectionStrings has already shown and logged the error.
        if (InitConnectionStrings())
        {
        }
        else
        {

          return;
        }



        // 8001 is the exit code used when the database version differs; CheckDBVersion_Failed
        // exits the process itself.
        if (CheckDBVersion_Failed(8001))
          return;

        try
        {
          // The elevated variant (/vigcheckelev) skips loading parameters and skips the barcode
          // elevation step, so it cannot trigger that elevation again.
          if (!bElevated)
          {
            Fixwerte.Parameter = BusinessObjectFactory.CreateParameterBO().GetParameter(
               new AnyConnectionHelper.dlgSchreibeLog((string sMessage) => DAL.Logging.WriteMessage("LoadParameter", sMessage)));
            if (WaWiConnectionManager.GetMode(true, true) == WaWiConnectionType.DALTATROConnection)
            {
              BarcodeComm.Elevate(DAL.Logging.WriteMessage, DAL.Logging.WriteError);
            }
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show("Fehler beim Ausführen von AITStart.exe:" + "\r\n" + "\r\n" + ex.ToString());
        }

        // IntPtr.Size is 8 in a 64-bit process. In that case the 32-bit executable is started with
        // /vigcheck and this process exits with 0 even if that start failed, so the dialog runs
        // only in a 32-bit process.
        if (IntPtr.Size != 4) // kein 32-Bit
        {
          try
          {
            Process.Start(DocumentManager.GetAssemblyPath() + "\\" + Fixwerte.MAIN_EXE_32, "/vigcheck");
          }
          catch (Exception ex)
          {
            TMessageBox.Show("Fehler beim Starten der Vignettenprüfung: " + "\r\n" + ex.ToString());
          }
          Environment.Exit(0);
          return;
        }

        // 32bit-Prozess
        StartVigCheck(8001);

      }
      else
      {
        // Prints a fixed build-type string to the console and exits with 0 without any UI or
        // database access.
        if (e.Args.Contains("/buildtype"))
        {
          Console.WriteLine("BRIDALIN");
          Environment.Exit(0);
          return;
        }
        if (e.Args.Contains("/doc"))
        {
          // /doc needs exactly two arguments, the switch and the share-file path; any other count
          // exits with code 2.
          if (e.Args.Length != 2)
          {
            Environment.Exit(2);
            return;
          }
          string sFilename = e.Args[1];

          // The share file is read first and then deleted. A failed delete is ignored, so a locked
          // or already removed file does not stop the viewer from opening.
          BelveDex.DocumentShare shr = DocumentShareMgr.Load(sFilename);
          try
          {
            File.Delete(sFilename);
          }
          catch (Exception) { }

          ControlHelper.AppTitle = "AIT2 Suchtmittelnachweis";
          AddTheme();
          TDocumentViewerWindow child = new TDocumentViewerWindow();
          // The viewer asks this delegate for the default printer name when it needs one, instead
          // of resolving the printer itself.
          child.docViewer.GetDefaultPrinterName = new TDocumentViewer.dlgGetString(() => MainCodeBehind.GetDefaultPrinterName());
          child.docViewer.JobName = shr.JobName;
          child.docViewer.RotateOverride = shr.Rotation;
          // Subscribed before Show so the closing of the window always reaches the polling loop
          // below.
          child.Closed += new EventHandler(docViewerWindow_Closed);

          // Mode 1 passes raw data straight to the viewer, either a PDF or a document built from
          // Data1 and Data2. Any other mode treats Data1 as an XPS package.
          if (shr.Mode == 1)
          {
            if (shr.IsPDF)
            {
              child.SetDocumentPDF(shr.Data1, shr.Zoom);
            }
            else
            {
              child.SetDocument(shr.Data1, shr.Data2, true, shr.Zoom);
            }
            child.Show();
            // OnStartup has not returned, so the dispatcher loop is not running yet. DoEvents
            // pumps messages manually every 10 ms until the Closed handler sets the flag, and then
            // the process exits with 0.
            while (!_bDocViewerClosed)
            {
              System.Windows.Forms.Application.DoEvents();
              Thread.Sleep(10);
            }

            Environment.Exit(0);
          }
          else
          {
            // The random GUID makes each pack URI unique, so PackageStore.AddPackage does not fail
            // on a URI already registered. The job name is escaped because it becomes part of the
            // URI.
            Uri packUri = new Uri("pack://" + Uri.EscapeUriString(shr.JobName) + "_Window" + Guid.NewGuid().ToString("N") + ".xps");

            // The stream holds the whole package in memory and must stay open while the document
            // is shown. It is handed to the window along with the URI, presumably so both can be
            // released on close.
            MemoryStream str = new MemoryStream(shr.Data1);
            var pkg = System.IO.Packaging.Package.Open(str, FileMode.Open);
            System.IO.Packaging.PackageStore.AddPackage(packUri, pkg);

            XpsDocument doc = new XpsDocument(pkg, System.IO.Packaging.CompressionOption.NotCompressed, packUri.AbsoluteUri);

            child.SetDocument(doc.GetFixedDocumentSequence(), shr.Zoom);
            child.Show();

            child.MemoryStream = str;
            child.DocumentUri = packUri;
            // Restores the saved scroll offsets, zoom and page layout after Show, once the viewer
            // exists on screen.
            child.JumpToPosition(shr.HorizontalOffset, shr.VerticalOffset, shr.ScrollableHeight, shr.ScrollableWidth, shr.Zoom, shr.ActualHeight, shr.ActualWidth, shr.MaxPagesAcross);
            while (!_bDocViewerClosed)
            {
              System.Windows.Forms.Application.DoEvents();
              Thread.Sleep(10);
            }

            Environment.Exit(0);
          }
          return;
        }
        else
        {
          // Unattended supplier and narcotics data-file import. The result is reported only
          // through exit codes: 0 success, 6001 wrong argument count, 2 connection failure, 8001
          // wrong database version, 6005 parse error, 6002 same date already imported, 6003 newer
          // import exists or a step failed, and 6004 unexpected exception.
          if (e.Args.Contains("/ddxml"))
          {
            try
            {

              // Environment.Exit ends the process at once, so no else branch is needed before the
              // path is read from the arguments.
              if (e.Args.Length != 2)
                Environment.Exit(6001);

              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (CheckDBVersion_Failed(8001))
                return;

              string sPath = e.Args[1];

              bool bAllSuccessful = true;


              // Parses the data file before the database is touched; an exception reported in the
              // result ends the run with 6005.
              DatendienstManager.DatendienstImportResult dir = DatendienstManager.Import(sPath);
              if (dir.ExceptionOccured)
                Environment.Exit(6005);

              // Everything up to Commit runs in one transaction, so the DatendienstInfo rows and
              // the lock below belong to the same unit of work.
              using (TORVANOREntities en = DT.GetNewEntities())
              {
                using (DbTransaction transaction = DT.BeginTransaction(en))
                {
                  // Datensätze für Lock sperren
                  en.ExecuteStoreCommand("SELECT * FROM DBVersion with(HOLDLOCK, TABLOCKX)");

                  // StoreWins reloads the DatendienstInfo rows from the database after the table
                  // lock is held, so the date checks below see imports that other processes
                  // committed in the meantime.
                  en.Refresh(RefreshMode.StoreWins, en.DatendienstInfo);

                  // Example: if the file's date is one day earlier than a successful supplier or
                  // narcotics import already recorded, the run exits with 6003 and does not import
                  // older data over newer data.
                  if (en.DatendienstInfo.Any(n => n.Datum > dir.DateiDatum_Date && n.Success && (n.Typ == DatendienstManager.TYP_XML_LIEF || DatendienstManager.TYP_XML_SM == n.Typ)))
                    Environment.Exit(6003);

                  // A successful import with exactly the same date exits with 6002, so the same
                  // file is not imported twice.
                  if (en.DatendienstInfo.Any(n => n.Datum == dir.DateiDatum_Date && n.Success && (n.Typ == DatendienstManager.TYP_XML_LIEF || n.Typ == DatendienstManager.TYP_XML_SM)))
                    Environment.Exit(6002);

                  // DoSMCompare writes the narcotics changes and logs the result through the same
                  // entities, and it returns the flag that is stored below in the narcotics info
                  // row.
                  bAllSuccessful = DoSMCompare(bAllSuccessful, dir, en);

                  bAllSuccessful = DoSMCompare(bAllSuccessful, dir, en);

                  // Records the narcotics part of the import, including failures, so later runs
                  // see its date in the checks above. Success stays false when a step failed.
                  DatendienstInfo di = new DatendienstInfo();
                  di.Dateiversion = dir.DateiVersion;
                  di.Datum = dir.DateiDatum_Date;
                  di.Einspieldatum = DateTime.Now;
                  di.Quelle = DatendienstManager.QUELLE_SVC;
                  di.Typ = DatendienstManager.TYP_XML_SM;
                  di.Success = bAllSuccessful;
                  if (!bAllSuccessful)
                    di.Status = "Fehler aufgetreten.";
                  en.AddToDatendienstInfo(di);
                  en.SaveChanges();

                  #region Lieferanten


                  List<DDLieferant> lstComparedLF = DatendienstManager.GetComparedLieferantenList(dir);

                  // Only suppliers marked new or changed are written; unchanged ones are dropped
                  // before the update call.
                  lstComparedLF = lstComparedLF.Where(n => n.SyncStatus == SyncState.Neu || n.SyncStatus == SyncState.Geandert).ToList();

                  if (lstComparedLF.Count > 0)
                  {

                    // CreateLieferantImpl clears this ref flag when the update fails. The
                    // LogWrapper collects status text through the delegates, and that text is
                    // written to the log below.
                    bool bLastUpdateSuccessful = true;
                    FensaRex.Dialoge.SuchtmittelDatendienst.LogWrapper lw = new FensaRex.Dialoge.SuchtmittelDatendienst.LogWrapper();

                    DatendienstManager.CreateLieferantImpl(false,
                      ref bLastUpdateSuccessful, lw.GetDlg_ReportStatus(), lw.GetDlg_ReportProgress(), lw.GetDlg_ReportProgressMax(),
                      lw.GetDlg_LogStatus(), lw.GetDlg_LogStatusWithNewContext(), lw.GetDlg_ClearStatus(), lstComparedLF);

                    lw.ClearStatus();

                    if (bLastUpdateSuccessful)
                    {
                      Utils.LogWithEntities((lw.ResultString ?? "").TrimEnd('\n', '\r'), (int)Utils.LogEintragTyp.ImportOkInfo, -1, -1, en);
                    }
                    else
                    {
                      Utils.LogWithEntities((lw.ResultString ?? "").TrimEnd('\n', '\r'), (int)Utils.LogEintragTyp.ImportFailed, -1, -1, en);
                    }


                    // Combined with AND, so a supplier failure also marks the whole run as failed
                    // even when the narcotics part succeeded.
                    bAllSuccessful = bAllSuccessful && bLastUpdateSuccessful;
                  }

                  #endregion

                  // A second info row, for the supplier type, with the same date and version; it
                  // carries the combined success flag.
                  di = new DatendienstInfo();
                  di.Dateiversion = dir.DateiVersion;
                  di.Datum = dir.DateiDatum_Date;
                  di.Einspieldatum = DateTime.Now;
                  di.Quelle = DatendienstManager.QUELLE_SVC;
                  di.Typ = DatendienstManager.TYP_XML_LIEF;
                  di.Success = bAllSuccessful;
                  if (!bAllSuccessful)
                    di.Status = "Fehler aufgetreten.";
                  en.AddToDatendienstInfo(di);
                  en.SaveChanges();


                  // The PZN/EAN table is cleared and refilled only when the import result reports
                  // a different hash for it.
                  if (dir.PZNHashDifferent)
                  {
                    DatendienstManager.ClearAndInsertPZNEAN(dir.lstPZNEAN);
                  }


                  // Committing ends the transaction and releases the table lock taken on
                  // DBVersion.
                  transaction.Commit();
                }
              }

              // Exit code 0 only when every step succeeded, otherwise 6003.
              if (bAllSuccessful)
                Environment.Exit(0);
              else
                Environment.Exit(6003);
            }
            catch (Exception ex)
            {
              // Logging the error uses fresh entities and may fail itself, for example when the
              // database is unreachable; that failure is ignored so the exit code 6004 is still
              // returned.
              try
              {
                Utils.LogWithNewEntities("Fehler beim Einspielen des Datendienstes!" + "\r\n" + ex.ToString() + "\r\n" + ex.StackTrace, (int)Utils.LogEintragTyp.ImportFailed);
              }
              catch { }

              Environment.Exit(6004);
            }
          }
          else
          {
            // Import of the stolen-items data file. It follows the import above, with the same
            // exit codes for arguments, parsing, date and exceptions, but it loads parameters,
            // uses no explicit transaction or table lock, and checks only the stolen-items type.
            if (e.Args.Contains("/ddxmlgestohlen"))
            {
              try
              {
                if (e.Args.Length != 2)
                  Environment.Exit(6001);

                DAL.Logging.Start();
                if (InitConnectionStrings())
                {
                }
                else
                {
                  return;
                }
                if (CheckDBVersion_Failed(8001))
                  return;

                Fixwerte.Parameter = BusinessObjectFactory.CreateParameterBO().GetParameter(
                   new AnyConnectionHelper.dlgSchreibeLog((string sMessage) => DAL.Logging.WriteMessage("LoadParameter", sMessage)));


                string sPath = e.Args[1];

                bool bAllSuccessful = true;

                DatendienstManager.DatendienstImportResult dirGestohlen = DatendienstManager.ImportGestohlen(sPath);
                if (dirGestohlen.ExceptionOccured)
                  Environment.Exit(6005);

                using (TORVANOREntities en = DT.GetNewEntities())
                {

                  if (en.DatendienstInfo.Any(n => n.Datum > dirGestohlen.DateiDatum_Date && n.Success && (n.Typ == DatendienstManager.TYP_XML_GEST)))
                    Environment.Exit(6003);

                  if (en.DatendienstInfo.Any(n => n.Datum == dirGestohlen.DateiDatum_Date && n.Success && (n.Typ == DatendienstManager.TYP_XML_GEST)))
                    Environment.Exit(6002);

                  DatendienstManager.GestohlenMgmt.InsertGestohlen(dirGestohlen, new AnyConnectionHelper.dlgSchreibeLog((string sMessage) => DAL.Logging.WriteMessage("AIT2.GsVig", sMessage)));

                  // bAllSuccessful is never set to false in this branch, so reaching this point
                  // exits with 0.
                  if (bAllSuccessful)
                    Environment.Exit(0);
                  else
                    Environment.Exit(6003);
                }
              }
              catch (Exception ex)
              {
                try
                {
                  Utils.LogWithNewEntities("Fehler beim Einspielen des Datendienstes!" + "\r\n" + ex.ToString() + "\r\n" + ex.StackTrace, (int)Utils.LogEintragTyp.ImportFailed);
                }
                catch { }

                Environment.Exit(6004);
              }
            }
            else
              if (e.Args.Contains("/getavsmandantid") || e.Args.Contains("/getavstns"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              MessageBox.Show("DRAMEVAN-Mandanten-Information: derzeit MandantId " + ViewAccess.GetDRAMEVANMandantId_TNS());
              Environment.Exit(0);
            }
            else
                if (e.Args.Contains("/setavsmandantid") && 2 == e.Args.Length)
            {
              // A non-numeric second argument exits with 201. When the database rejects the new
              // value the exit code is 200, and the message suggests an empty parameter table.
              int nNeu = 1;
              if (int.TryParse(e.Args[1], out nNeu))
              {
                if (InitConnectionStrings())
                {
                }
                else
                {
                  return;
                }
                if (ViewAccess.SetDRAMEVANMandantId(nNeu))
                {
                  MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + ViewAccess.GetDRAMEVANMandantId_TNS());
                  Environment.Exit(0);
                }
                else
                {
                  MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                  Environment.Exit(200);
                }
              }
              else
              {
                MessageBox.Show("Parameter 2 muss eine Zahl sein!");
                Environment.Exit(201);
              }
            }
            else
                  if (e.Args.Contains("/getwawi"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              MessageBox.Show("aktueller Wert: " + BLL.WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
              Environment.Exit(0);
            }
            else
                    if (e.Args.Contains("/setwawiait1"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (ViewAccess.SetWaWiTyp(30))
              {
                MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                Environment.Exit(0);
              }
              else
              {
                MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                Environment.Exit(200);
              }
            }
            else
                    if (e.Args.Contains("/setwawiait2"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (ViewAccess.SetWaWiTyp(10))
              {
                MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + BLL.WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                Environment.Exit(0);
              }
              else
              {
                MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                Environment.Exit(200);
              }
            }
            else
                    if (e.Args.Contains("/setwawiavs"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (ViewAccess.SetWaWiTyp(20))
              {
                MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + BLL.WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                Environment.Exit(0);
              }
              else
              {
                MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                Environment.Exit(200);
              }
            }
            else
                    if (e.Args.Contains("/setwawiapo"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (ViewAccess.SetWaWiTyp(40))
              {
                MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + BLL.WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                Environment.Exit(0);
              }
              else
              {
                MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                Environment.Exit(200);
              }
            }
            else
                    if (e.Args.Contains("/setwawiapomitb"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (ViewAccess.SetWaWiTyp(45))
              {
                MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + BLL.WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                Environment.Exit(0);
              }
              else
              {
                MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                Environment.Exit(200);
              }
            }
            else
                    if (e.Args.Contains("/setwawiunknown"))
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (ViewAccess.SetWaWiTyp(0))
              {
                MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + BLL.WaWiConnectionManager.GetWawiTextFromId(ViewAccess.GetWaWiTyp()));
                Environment.Exit(0);
              }
              else
              {
                MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                Environment.Exit(200);
              }
            }
            else
                  if (e.Args.Contains("/setavstns") && 2 == e.Args.Length)
            {
              if (!InitConnectionStrings())
              {
                Environment.Exit(2);
                return;
              }

              if (ViewAccess.SetAVSTNS(e.Args[1]))
              {
                MessageBox.Show("OK!" + "\r\n" + "aktueller Wert: " + ViewAccess.GetDRAMEVANMandantId_TNS());
                Environment.Exit(0);
              }
              else
              {
                MessageBox.Show("Fehler! Wahrscheinlich ist die Parameter-Tabelle leer.");
                Environment.Exit(200);
              }
            }
            else
            if (e.Args.Contains("/ngenui") || e.Args.Contains("/ngennoui"))
            {
              NGenHelper.DoNGen(new List<string> { Fixwerte.MAIN_EXE, Fixwerte.DLL_CONTROLS,
                Fixwerte.DLL_DATA, Fixwerte.DLL_BLL, Fixwerte.DLL_DAL, Fixwerte.DLL_EO_PDF, Fixwerte.DLL_SHARPZIP, Fixwerte.DLL_RIBBON, Fixwerte.DLL_SCANDAL, Fixwerte.DLL_TASKDIALOG,
                Fixwerte.DLL_VINTASOFT_BARCODE, Fixwerte.DLL_WEBDAL, Fixwerte.DLL_WPFTOOLKIT
              }, true, true, e.Args.Contains("/ngenui"));
              Process.GetCurrentProcess().Kill();
            }
            else
              // used by product
              // Optionen /altdaten /ueb /norm /nosplash
              if (e.Args.Contains("/altdaten"))
            {
              DAL.Logging.Start();
              RegisterGlobalExceptionHandler();

              SetConfigFileToExe();

              // Must run before the connection and version checks so that mode flag is set for
              // everything that follows.
              CheckUebungsmodus(e);

              if (InitConnectionStrings())
              {
              }
              else
              {

                Environment.Exit(2);
                return;
              }

              // CheckDatenbankversion has already exited the process or offered an update when it
              // returns false.
              if (!CheckDatenbankversion(8001))
                return;


              CheckIfDBUpgradeActive();
              AddTheme();

              WindowsTaskbar.SetAppUserModelID("AIT2Suchtmittelnachweis{CF876DBF-9E35-4961-BF36-E24F4442B359}");

              Main dlg = new Main();
              dlg.IsAltdatenModus = true;
              dlg.Cursor = Cursors.Wait;

              object oUserPass = null;
              try
              {
                // The last argument is the id of the process that handed over the data. It forms
                // the name of the shared memory and is also the process TryKillOldProc ends after
                // the read.
                SharedMemory shm = new SharedMemory("7535FAF6-1136-4707-860A-8B2FE1E40E26_" + e.Args.Last());
                oUserPass = shm.GetObject();
                shm.Dispose();

                TryKillOldProc(e);
              }
              catch (Exception ex)
              {
                TMessageBox.ShowError("Fehler (2) bei der Datenübergabe!" + "\r\n" + "\r\n" + ex.ToString(), "AIT2 Suchtmittelnachweis");
                DAL.Logging.Close();
                Process.GetCurrentProcess().Kill();
              }

              // The handed-over object must be a string array of exactly two items, user name and
              // password; anything else is treated as a transfer error.
              string[] asDat = oUserPass as string[];
              if (null == asDat || 2 != asDat.Length)
              {
                TMessageBox.ShowError("Fehler (3) bei der Datenübergabe!", "AIT2 Suchtmittelnachweis");
                DAL.Logging.Close();
                Process.GetCurrentProcess().Kill();
              }

              // Item1 of the result means the credentials were accepted and Item2 means the user
              // is deactivated; either failure ends this mode, because it has no fallback login.
              var result = PermissionManager.Login(asDat[0], asDat[1]);

              if (!result.Item1)
              {
                TMessageBox.ShowError("Der Benutzername und/oder das Kennwort ist falsch!", "AIT2 Suchtmittelnachweis");
                DAL.Logging.Close();
                Process.GetCurrentProcess().Kill();
              }
              else
              if (result.Item2)
              {
                TMessageBox.ShowError("Der Benutzer ist deaktiviert!", "AIT2 Suchtmittelnachweis");
                DAL.Logging.Close();
                Process.GetCurrentProcess().Kill();
              }

              PermissionManagerUI.MainWindow = dlg;
              PermissionManagerUI.HideLogin();
              PermissionManagerUI.UpdateAllPermissions();
              // The takeover buttons start disabled and the system tab with the takeover page is
              // preselected, so the window opens directly on that page.
              dlg.btnAltdatenuebernahmeAltDatenLoeschen.IsEnabled = false;
              dlg.btnAltdatenuebernahmeNeuDatenLoeschen.IsEnabled = false;
              dlg.btnAltdatenuebernahmeStarten.IsEnabled = false;
              dlg.rtSystem.IsSelected = true;
              dlg.tiAltdatenuebernahme.IsSelected = true;

              dlg.ShowDialog();

              DAL.Logging.Close();
              Process.GetCurrentProcess().Kill();
              return;
            }
            else
                if (e.Args.Contains("/ueb") || e.Args.Contains("/norm") || e.Args.Contains("/nosplash"))
            {
              DAL.Logging.Start();
              RegisterGlobalExceptionHandler();

              CheckUebungsmodus(e);

              if (InitConnectionStrings())
              {
              }
              else
              {
                Environment.Exit(2);
                return;
              }

              // Unlike the takeover mode, a failed version check kills the process here instead of
              // returning.
              if (!CheckDatenbankversion(8001))
                Process.GetCurrentProcess().Kill();


              CheckIfDBUpgradeActive();
              AddTheme();

              WindowsTaskbar.SetAppUserModelID("AIT2Suchtmittelnachweis{CF876DBF-9E35-4961-BF36-E24F4442B359}");

              Main dlg = new Main();
              dlg.LoadedWithCredentials = !e.Args.Contains("/nosplash");
              dlg.NoSplash = e.Args.Contains("/nosplash");

              bool bLoggedIn = false;
              if (dlg.LoadedWithCredentials)
              {
                object oUserPass = null;
                try
                {
                  SharedMemory shm = new SharedMemory("D9DFFB01-B3BB-40E9-81BB-FA9F751F9EB8_" + e.Args.Last());
                  oUserPass = shm.GetObject();
                  shm.Dispose();

                  TryKillOldProc(e);
                }
                catch (Exception ex)
                {
                  TMessageBox.ShowError("Fehler (2) bei der Datenübergabe!" + "\r\n" + "\r\n" + ex.ToString(), "AIT2 Suchtmittelnachweis");
                  DAL.Logging.Close();
                  Process.GetCurrentProcess().Kill();
                }

                string[] asDat = oUserPass as string[];
                if (null == asDat || 2 != asDat.Length)
                {
                  TMessageBox.ShowError("Fehler (3) bei der Datenübergabe!", "AIT2 Suchtmittelnachweis");
                  DAL.Logging.Close();
                  Process.GetCurrentProcess().Kill();
                }

                // Set before Login so the failure branches below can reset it; only a successful
                // and active login keeps it true.
                bLoggedIn = true;

                var result = PermissionManager.Login(asDat[0], asDat[1]);

                if (!result.Item1)
                {
                  TMessageBox.ShowError("Der Benutzername und/oder das Kennwort ist falsch!", "AIT2 Suchtmittelnachweis");
                  bLoggedIn = false;
                  dlg.LoadedWithCredentials = false;
                }
                else
                if (result.Item2)
                {
                  TMessageBox.ShowError("Der Benutzer ist deaktiviert!", "AIT2 Suchtmittelnachweis");
                  bLoggedIn = false;
                  dlg.LoadedWithCredentials = false;
                }

              }
              else
              {
                // Even without credentials, the process named by the last argument is still ended.
                TryKillOldProc(e);
              }


              PermissionManagerUI.MainWindow = dlg;
              if (bLoggedIn)
              {
                PermissionManagerUI.HideLogin();
              }
              else
              {
                PermissionManagerUI.ShowLogin();
              }
              PermissionManagerUI.UpdateAllPermissions();

              dlg.ShowDialog();

              DAL.Logging.Close();
              Process.GetCurrentProcess().Kill();
            }
            else
            {
              // Plain start without known switches. When the running executable is the 32-bit one,
              // only the check dialog is shown; otherwise this is the full main-window start.
              DAL.Logging.Start();
              RegisterGlobalExceptionHandler();

              string sMainProcessEXE = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe";
              if (sMainProcessEXE == DALFixwerte.MAIN_EXE_32) // is32bit
              {
                StartVigCheck(8001);
                DAL.Logging.Close();
                Process.GetCurrentProcess().Kill();
              }
              else
              {
                bool bServiceStarted = false;
                {
                  // A missing config file next to the executable is treated as a first start. The
                  // service executable is started with /restarts to detect the server, and the
                  // process exits with 16, or with 17 when that service cannot be started.
                  string sConfigFilePath = Process.GetCurrentProcess().ProcessName + ".exe.config";
                  if (!File.Exists(GetAssemblyPath() + "\\" + sConfigFilePath))
                  {
                    if (File.Exists(GetAssemblyPath() + "\\" + "SuchtmittelnachweisService.exe"))
                    {
                      try
                      {
                        Process proc = new Process { StartInfo = { FileName = GetAssemblyPath() + "\\" + "SuchtmittelnachweisService.exe", Arguments = "/restarts", CreateNoWindow = true, UseShellExecute = false } };
                        proc.Start();

                        bServiceStarted = true;
                      }
                      catch { }
                    }

                    if (bServiceStarted)
                    {
                      MessageBox.Show("Es wurde keine Konfigurationsdatei gefunden. Dies deutet darauf hin, dass das Programm zum ersten Mal gestartet wurde. Es wird im Hintergrund versucht die Serververbindung automatisch zu erkennen, welches in der Regel 15-30 Sekunden dauert.\r\n Bitte starten Sie das Programm danach erneut, oder wenden Sie sich an den Kundendienst!", "AIT2 Suchtmittelnachweis");
                      Environment.Exit(16);
                      return;
                    }
                    else
                    {
                      MessageBox.Show("Es wurde keine Konfigurationsdatei gefunden und die automatische Erkennung des Serverdienstes konnte nicht gestartet werden. Bitte wenden Sie sich an den Kundendienst!", "AIT2 Suchtmittelnachweis");
                      Environment.Exit(17);
                      return;
                    }
                  }
                }

                // The upgrade check runs before InitConnectionStrings. It builds its own
                // connection from the entity connection string and kills the process if an upgrade
                // is in progress or the server cannot be reached.
                CheckIfDBUpgradeActive();

                if (InitConnectionStrings())
                {
                }
                else
                {
                  Environment.Exit(2);
                  return;
                }

                // A failed version check here ends the process with 18.
                if (!CheckDatenbankversion(8001))
                {
                  Environment.Exit(18);
                  return;
                }

                DAL.TORVANOREntities.InstallAssemblyRedirect();


                // Shown only when none exists yet. Show(true) lets the splash close automatically
                // once the application's first window is loaded, while DismissSplashScreen can
                // also close it under the same lock.
                lock (lckScreen)
                {
                  if (null == _screen)
                  {
                    _screen = new SplashScreen("/Images/TORVANORSplash.png");
                    _screen.Show(true);
                  }
                }

                AddTheme();


                try
                {

                  WindowsTaskbar.SetAppUserModelID("AIT2Suchtmittelnachweis{CF876DBF-9E35-4961-BF36-E24F4442B359}");

                  Main dlg = new Main();
                  dlg.ShowDialog();

                  // Document viewer windows opened from the main window can outlive it. The
                  // process keeps pumping messages until none is left open and only then exits
                  // with 0.
                  while (TDocumentViewer.IsSubWindowOpenSameProcess())
                  {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(10);
                  }

                  Environment.Exit(0);

                }
                catch (Exception ex)
                {
                  MessageBox.Show(ex.ToString());
                }

              }
            }
          }
        }
      }
    }

    void DocViewerWindow_Loaded(object sender, RoutedEventArgs e)
    {
      WindowInteropHelper helper = new WindowInteropHelper(sender as Window);
      WINDOWPLACEMENT winPlacement = new WINDOWPLACEMENT();
      GetWindowPlacement(helper.Handle, ref winPlacement);

      POINT pUpLeft = TDialogWindow.ConvertFromLogicalPixels(sender as Window, winPlacement.rcNormalPosition.Left, winPlacement.rcNormalPosition.Top);
      POINT pDnRight = TDialogWindow.ConvertFromLogicalPixels(sender as Window, winPlacement.rcNormalPosition.Right, winPlacement.rcNormalPosition.Bottom);

      winPlacement.rcNormalPosition = new RECT(pUpLeft.x, pUpLeft.y, pDnRight.x, pDnRight.y);
      winPlacement.showCmd = (uint)ShowWindowCommands.SW_SHOWNORMAL;

      SetWindowPlacement(helper.Handle, ref winPlacement);
    }

    void docViewerWindow_Closed(object sender, EventArgs e)
    {
      _bDocViewerClosed = true;
    }

    private static void SetConfigFileToExe()
    {
      // Points the AppDomain at the main executable's config file. The reset below is needed
      // because ConfigurationManager caches the configuration it has loaded once and would
      // otherwise keep the old file.
      string sPrevConf = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE").ToString();
      AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", DALFixwerte.MAIN_EXE + ".config");

      ResetConfigMechanism();
    }

    /// <summary>
    /// Clears three private static fields of System.Configuration by reflection: the init state,
    /// the cached config system and the cached client config paths. The next access then rebuilds
    /// them from the APP_CONFIG_FILE path. If a runtime renames these fields, GetField returns null
    /// and the call throws.
    /// </summary>
    private static void ResetConfigMechanism()
    {
      typeof(ConfigurationManager)
        .GetField("s_initState", BindingFlags.NonPublic |
                                 BindingFlags.Static)
        .SetValue(null, 0);

      typeof(ConfigurationManager)
          .GetField("s_configSystem", BindingFlags.NonPublic |
                                      BindingFlags.Static)
          .SetValue(null, null);

      typeof(ConfigurationManager).Assembly.GetTypes()
          .Where(x => x.FullName == "System.Configuration.ClientConfigPaths")
          .First()
          .GetField("s_current", BindingFlags.NonPublic |
                                 BindingFlags.Static)
          .SetValue(null, null);
    }


    /// <summary>
    /// Derives both connection strings from the entity connection settings: the normal one and an
    /// administrative one built from it. Any exception shows a message, is logged, and yields
    /// false; callers then exit or return.
    /// </summary>
    private static bool InitConnectionStrings()
    {
      try
      {
        ViewAccess.ConnectionString = BLL.DT.EntityBuilder.ProviderConnectionString;
        ViewAccess.ConnectionStringProgAdmin = BLL.DT.GetSqlConnectionProgAdmin(ViewAccess.ConnectionString);

        return true;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Fehler beim Initialisieren der Datenbankverbindung! Bitte wenden Sie sich an den Kundendienst.", "AIT2 Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Hand);
        DAL.Logging.WriteError(ex);
        return false;
      }
    }

    /// <summary>
    /// Compares the database's version string with the fixed expected value "33". On a mismatch it
    /// exits the process with the given code, and callers also return when it reports true.
    /// </summary>
    private static bool CheckDBVersion_Failed(int INVALID_DBVERSION)
    {
      if (ViewAccess.GetDBVersion() != "33")
      {
        Environment.Exit(INVALID_DBVERSION);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Runs the check dialog as its own program: logging, config path set to the main executable's
    /// file, connection strings (exit 2 on failure), the version check with the given exit code,
    /// and parameter loading. A separate taskbar id groups its window apart from the main window.
    /// It exits with 0 when the dialog closes.
    /// </summary>
    private static void StartVigCheck(int INVALID_DBVERSION)
    {

      DAL.Logging.Start();



      string sPrevConf = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE").ToString();
      AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Fixwerte.MAIN_EXE + ".config");

      if (InitConnectionStrings())
      {
      }
      else
      {

        Environment.Exit(2);
      }



      if (CheckDBVersion_Failed(INVALID_DBVERSION))
        return;


      Fixwerte.Parameter = BLL.BusinessObjectFactory.CreateParameterBO().GetParameter(
         new AnyConnectionHelper.dlgSchreibeLog((string sMessage) => DAL.Logging.WriteMessage("LoadParameter", sMessage)));

      WindowsTaskbar.SetAppUserModelID("AIT2SGVigCheck{CF876DBF-9E35-4961-BF36-E24F4442B359}");

      SGVigCheck dlg = new SGVigCheck();
      dlg.ShowDialog();

      DAL.Logging.Close();

      Environment.Exit(0);

    }


    /// <summary>
    /// Compares the imported narcotics with the stored ones and writes only the entries where the
    /// base, strength-per-piece or substance-conversion sync state is not identical. When there are
    /// such entries, the returned flag is the outcome of this update, logged as success or failure
    /// through the given entities. With no changes, the passed-in flag is returned unchanged.
    /// </summary>
    private static bool DoSMCompare(bool bAllSuccessful, DatendienstManager.DatendienstImportResult dir, TORVANOREntities en)
    {
      List<DDSuchtmittel> lstComparedSM = DatendienstManager.GetComparedSuchtmittelList(dir);

      lstComparedSM = lstComparedSM.Where(n => n.SyncStatus != SyncState.Ident
                                            || n.SyncStatusStaerkeStueck != SyncState.Ident
                                            || n.SyncStatusSubstanzUmrechnungen != SyncState.Ident).ToList();

      if (lstComparedSM.Count > 0)
      {
        bool bLastUpdateSuccessful = true;
        FensaRex.Dialoge.SuchtmittelDatendienst.LogWrapper lw = new FensaRex.Dialoge.SuchtmittelDatendienst.LogWrapper();
        DatendienstManager.CreateSuchtmittelImpl(false, ref bLastUpdateSuccessful, lw.GetDlg_ReportStatus(), lw.GetDlg_ReportProgress(), lw.GetDlg_ReportProgressMax(),
          lw.GetDlg_LogStatus(), lw.GetDlg_LogStatusWithNewContext(), lw.GetDlg_ClearStatus(), lstComparedSM);


        lw.ClearStatus();

        if (bLastUpdateSuccessful)
        {
          Utils.LogWithEntities((lw.ResultString ?? "").TrimEnd('\n', '\r'), (int)Utils.LogEintragTyp.ImportOkInfo, -1, -1, en);
        }
        else
        {
          Utils.LogWithEntities((lw.ResultString ?? "").TrimEnd('\n', '\r'), (int)Utils.LogEintragTyp.ImportFailed, -1, -1, en);
        }


        bAllSuccessful = bLastUpdateSuccessful;
      }

      return bAllSuccessful;
    }

    /// <summary>
    /// Returns true when the start may continue. It compares the database's major version with the
    /// fixed value 33, and when those are equal it compares the file version of the local
    /// executable with the last program update recorded on the server. Depending on the result it
    /// offers an update, blocks the start, or only informs. Holding exactly Ctrl and Shift skips
    /// the blocking exits.
    /// </summary>
    [DebuggerNonUserCode()]
    private static bool CheckDatenbankversion(int INVALID_DBVERSION)
    {
      // Datenbankversion auslesen.
      string sFileVersion = "???";
      string sMsiVersion = "???";

      string exePath = GetAssemblyPath() + "\\" + DALFixwerte.MAIN_EXE;
      if (File.Exists(exePath))
      {
        sFileVersion = FileVersionInfo.GetVersionInfo(exePath).FileVersion;
      }
      sMsiVersion = SPAccess.GetLastProgUpdateInfoFromStore();

      // Das Datenbankprogramm
      string sDBVersion = ViewAccess.GetDBVersion();
      string sActiveDBNodes = SPAccess.GetActiveDBNodes();

      bool bClientNewer = false;

      System.Version vwLocal;
      System.Version vwSQLServer;
      try
      {
        vwLocal = new System.Version(sFileVersion);
        vwSQLServer = new System.Version(sMsiVersion);
      }
      catch
      {
        vwLocal = new System.Version(1, 0, 0, 0);
        vwSQLServer = new System.Version(1, 0, 0, 0);
      }
      int nVersionMajor = 0;
      int nVersionMajorDB = 0;
      try
      {
        // Unparsable database versions likewise set both numbers to 1, which counts as matching
        // versions.
        nVersionMajor = int.Parse(sDBVersion);
        nVersionMajorDB = int.Parse("33");
      }
      catch
      {
        nVersionMajor = 1;
        nVersionMajorDB = 1;
      }



      string sMessage = "";
      string sMessage2 = "";
      string sAutoUpdate = "";
      // Example: a database version of "34" means the server is ahead; the user is asked to
      // update, and declining ends the program. "32" means the client is ahead; the user is only
      // told to wait, and the program exits unless Ctrl and Shift are held.
      if (nVersionMajor > nVersionMajorDB)
      {
        sMessage = "Am Server wurde bereits eine neuere Version des Programms eingespielt und Ihr Rechner wurde noch nicht aktualisiert (Client: " + "33" + ", Server: " + sDBVersion + ").";
        bClientNewer = true;
      }
      else
        if (nVersionMajor < nVersionMajorDB)
      {
        sMessage2 = "Am Server wurde noch nicht die aktuelle Version des Programms eingespielt und Ihr Rechner wurde bereits aktualisiert (Client: " + "33" + ", Server: " + sDBVersion + "). " + "\r\n" + "\r\n" + "Bitte warten Sie, bis der Server aktualisiert wurde, oder wenden Sie sich an den Kundendienst.";
      }
      else
        if ((null != sMsiVersion) && (vwLocal < vwSQLServer))
      {
        if (string.IsNullOrEmpty(sActiveDBNodes))
        {
          sMessage = "Am Server wurde bereits eine neuere Version des Programms eingespielt und Ihr Rechner wurde noch nicht aktualisiert (von " + sFileVersion + " auf " + sMsiVersion + "). Die Einspielung dieses Updates wird empfohlen!";
          bClientNewer = false;
        }
        else
        {
          int nIndex = -1;
          string sComputerString;
          // Joins the last two names with "und": a list "A, B, C" becomes "A, B und C" with the
          // plural wording, and a single name keeps the singular wording.
          if ((nIndex = sActiveDBNodes.LastIndexOf(", ")) > 0)
          {
            sActiveDBNodes = sActiveDBNodes.Substring(0, nIndex) + " und " + sActiveDBNodes.Substring(nIndex + 2);
            sComputerString = "den Rechnern ";
          }
          else
          {
            sComputerString = "dem Rechner ";
          }
          sAutoUpdate = "Am Server wurde bereits eine neuere Version des Programms eingespielt und Ihr Rechner wurde noch nicht aktualisiert (von " + sFileVersion + " auf " + sMsiVersion + "). Da das Programm derzeit auf " + sComputerString + sActiveDBNodes + " läuft, kann jetzt kein Update eingespielt werden." + "\r\n" + "\r\n" + "Sie können jedoch normal mit dem Programm arbeiten und das Update wird später automatisch eingespielt.";
        }
      }


      // With a debugger attached the update prompt is skipped entirely; the else branch then finds
      // no other message and the start continues.
      if (!string.IsNullOrEmpty(sMessage) && !Debugger.IsAttached)
      {
        if (MessageBoxResult.Yes == MessageBox.Show(sMessage + "\r\n" + "\r\n" + "Möchten Sie jetzt ein Update der lokalen Programmversion starten" + (bClientNewer ? " (andernfalls wird das Programm beendet)" : "") + "?", "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Question))
        {
          string serviceFilename = Fixwerte.GetInstallDirectory() + "\\" + "SuchtmittelnachweisService.exe";
          if (!File.Exists(serviceFilename))
          {
            MessageBox.Show("Fehler beim Durchführen des Updates: Dienst nicht gefunden!" + "\r\n" + "\r\n" + "(erwarteter Pfad: \"" + serviceFilename + "\"", "AIT2 Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Hand);
            Environment.Exit(INVALID_DBVERSION);
            return false;
          }

          // The service is first run with /start and waited for, then started again with
          // /forceupdate, as the German comment explains. This process then exits with the version
          // exit code so the update can replace it.
          Process proc1 = new Process { StartInfo = { FileName = serviceFilename, Arguments = "/start", CreateNoWindow = true, UseShellExecute = false } };
          proc1.Start();
          proc1.WaitForExit();

          // erneut als Process starten, weil beim /start der Updater geschlossen wird.
          Process proc = new Process { StartInfo = { FileName = serviceFilename, Arguments = "/forceupdate", CreateNoWindow = true, UseShellExecute = false } };
          proc.Start();

          Environment.Exit(INVALID_DBVERSION);
          return false;
        }
        else
                  if (bClientNewer && (ModifierKeys.Control | ModifierKeys.Shift) != Keyboard.Modifiers)
        {
          Environment.Exit(INVALID_DBVERSION);
          return false;
        }
      }
      else
      {
        if (!string.IsNullOrEmpty(sMessage2))
        {
          MessageBox.Show(sMessage2, "AIT2 Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Hand);
          if ((ModifierKeys.Control | ModifierKeys.Shift) != Keyboard.Modifiers)
          {
            Environment.Exit(INVALID_DBVERSION);
            return false;
          }
        }
        else
                  if (!string.IsNullOrEmpty(sAutoUpdate))
        {
          if ((ModifierKeys.Control | ModifierKeys.Shift) != Keyboard.Modifiers)
            MessageBox.Show(sAutoUpdate, "AIT2 Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
      }

      return true;
    }

    /// <summary>
    /// Before anything else, asks the database to clean up stale client-alive entries and then
    /// counts nodes whose name matches '%_UPD_%'. In LIKE each underscore matches any single
    /// character, so the pattern matches any name with at least one character on each side of UPD.
    /// A count above zero, or any connection error, logs, shows a message and kills the process.
    /// </summary>
    private static void CheckIfDBUpgradeActive()
    {
      try
      {
        using (var conn = new SqlConnection(new SqlConnectionStringBuilder(BLL.DT.EntityBuilder.ProviderConnectionString).ToString())) // das hier ist blockierungsfrei und beeinflusst auch nicht die DBUpgrader-Connectionzahl
        {
          conn.Open();

          using (var cmd = new SqlCommand())
          {
            cmd.Connection = conn;


            cmd.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
            cmd.ExecuteNonQuery();


            cmd.CommandText = "SELECT COUNT(*) FROM ClientAliveSystem WHERE Node LIKE '%_UPD_%'";
            // COUNT(*) comes back as an Int32, which is why the scalar can be cast directly.
            if ((Int32)cmd.ExecuteScalar() > 0)
            {
              DAL.Logging.WriteError("Die Datenbank wird gerade aktualisiert. Bitte warten Sie einige Minuten, bevor Sie das Programm erneut starten! Sollte dieser Zustand länger andauern, wenden Sie sich bitte an den Kundendienst!");
              MessageBox.Show("Die Datenbank wird gerade aktualisiert. Bitte warten Sie einige Minuten, bevor Sie das Programm erneut starten! Sollte dieser Zustand länger andauern, wenden Sie sich bitte an den Kundendienst!", "AIT2 Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Hand);
              DAL.Logging.Close();
              Process.GetCurrentProcess().Kill();
            }
          }
        }
      }
      catch (Exception ex)
      {
        DAL.Logging.WriteMessage("CheckIfDBUpgradeActive",
          "Fehler beim Verbinden mit der Datenbank! Stellen Sie sicher, dass die Verbindung zum Datenbankserver möglich ist, oder wenden Sie sich an den Kundendienst!" + "\r\n" + DAL.Logging.GetExceptionText(ex));
        MessageBox.Show("Fehler beim Verbinden mit der Datenbank! Stellen Sie sicher, dass die Verbindung zum Datenbankserver möglich ist, oder wenden Sie sich an den Kundendienst!",
        "AIT2 Suchtmittelnachweis", MessageBoxButton.OK, MessageBoxImage.Hand);
        DAL.Logging.Close();
        Process.GetCurrentProcess().Kill();

      }
    }


    public static string GetAssemblyPath()
    {
      return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
    }

    /// <summary>
    /// The /ueb switch alone sets this flag; /norm and /nosplash leave it false.
    /// </summary>
    private static void CheckUebungsmodus(StartupEventArgs e)
    {
      DALFixwerte.UebungsModus = e.Args.Contains("/ueb");
    }

    /// <summary>
    /// Covers both exceptions on the UI dispatcher and unhandled ones on any thread, and both are
    /// shown through ShowException. Called once per startup mode, before windows are created.
    /// </summary>
    private void RegisterGlobalExceptionHandler()
    {
      this.DispatcherUnhandledException += App_DispatcherUnhandledException;
      System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
    }


    /// <summary>
    /// Merges the control library's generic theme into the application resources, so its styles
    /// apply to every window opened afterwards. It must run before those windows are built.
    /// </summary>
    private void AddTheme()
    {
      ResourceDictionary rd = new ResourceDictionary();
      rd.Source = new Uri("pack://application:,,,/BelveDex;component/Themes/Generic.xaml");
      Resources.MergedDictionaries.Add(rd);
    }

    /// <summary>
    /// On a background thread, waits two seconds and then kills the process whose id is the last
    /// argument. Parse errors, an already exited process or missing rights are swallowed, so
    /// startup continues in every case.
    /// </summary>
    private static void TryKillOldProc(StartupEventArgs e)
    {
      new Thread(() =>
      {
        try
        {
          Thread.Sleep(2000);
          Process pOld = Process.GetProcessById(int.Parse(e.Args.Last()));
          pOld.Kill();
          pOld.Close();
        }
        catch { }
      }).Start2("TryKillOldProc");
    }

    /// <summary>
    /// Fades the splash out over the given number of seconds. Setting _screen to null makes any
    /// later call, or the creation check in startup, treat it as gone; errors from Close are
    /// ignored.
    /// </summary>
    public void DismissSplashScreen(int nInSeconds)
    {
      lock (lckScreen)
      {
        if (_screen != null)
        {
          try
          {
            _screen.Close(new TimeSpan(0, 0, nInSeconds));
          }
          catch
          {
          }
          _screen = null;
        }
      }
    }
    #endregion


    #region exceptionHandling

    /// <summary>
    /// Exceptions of any other type than Exception cannot be shown in a message box, so they are
    /// only logged and the process is killed.
    /// </summary>
    void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      if (null != e && e.ExceptionObject is Exception)
        ShowException(e.ExceptionObject as Exception, "CurrentDomain");
      else
      {
        DAL.Logging.WriteError("Unbekannter CurrentDomain-Fehler von Objekt [" + (null == sender ? "null" : sender.GetType().ToString()) + "] aufgetreten (Fehlerobjekt [" + (null == e || null == e.ExceptionObject ? "null" : e.ExceptionObject.GetType().ToString()) + "])!");
        DAL.Logging.Close();
        Process.GetCurrentProcess().Kill();
      }
    }

    /// <summary>
    /// Exceptions whose message contains one of the listed German or English texts are marked
    /// handled without any message. Everything else goes to ShowException and is also marked
    /// handled, so the dispatcher keeps running unless the user chooses to quit.
    /// </summary>
    void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
      if (null != e && null != e.Exception && null != e.Exception.Message)
        if (e.Exception.Message.Contains("Der angebene Teil ist nicht im Paket vorhanden.") ||
          e.Exception.Message.Contains("Specified part does not exist in the package.") ||
          e.Exception.Message.Contains("Es wurde keine passende Imagingkomponente") ||
          e.Exception.Message.Contains("No imaging component suitable") ||
          e.Exception.Message.Contains("The Application object is being shut down") ||
          e.Exception.Message.Contains("Das Anwendungsobjekt wird beendet"))
        {
          e.Handled = true;
          return;
        }

      if (null != e && null != e.Exception)
        ShowException(e.Exception, "Dispatcher");
      else
      {
        DAL.Logging.WriteError("Unbekannter Dispatcher-Fehler von Objekt [" + (null == sender ? "null" : sender.GetType().ToString()) + "] aufgetreten!");
        DAL.Logging.Close();
        Process.GetCurrentProcess().Kill();
      }
      e.Handled = true;
    }

    /// <summary>
    /// Ensures the database error box appears only for the first SqlException; further ones
    /// arriving while it is open return at once.
    /// </summary>
    static bool bInShowDBException = false;
    private static void ShowException(Exception e, string quelle)
    {
      DAL.Logging.WriteError(e);

      var s = "Eine unbehandelte Ausnahme ist aufgetreten (Quelle: " + quelle + "), wollen Sie das Programm beenden?" + "\r\n" + "\r\n" + "Ausnahme-Text: " + e.ToString();

      // Appends each inner exception's message, so nested causes are visible in the box as well as
      // in the log.
      for (var ie = e.InnerException; ie != null; ie = ie.InnerException)
      {
        s += "\r\n" + "\r\n" + "Ausnahme-Details: " + ie.Message;
      }

      try
      {


        // Runs on the dispatcher of the calling thread, so the message box also appears for
        // exceptions raised off the UI thread. Database errors end the program with 15000;
        // otherwise answering Yes kills the process and No continues.
        Dispatcher.CurrentDispatcher.Invoke((Action)(() =>
                                               {
                                                 if (e is SqlException)
                                                 {
                                                   if (true == bInShowDBException)
                                                     return;

                                                   bInShowDBException = true;
                                                   BelveDex.TMessageBox.Show("Es ist ein Datenbankproblem aufgetreten. Das Programm muss beendet werden!", System.Windows.MessageBoxImage.Hand, true);
                                                   DAL.Logging.Close();
                                                   Environment.Exit(15000);
                                                   return;
                                                 }

                                                 if (BelveDex.TMessageBox.Show(s, "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Hand, true)
                                                                                                        == MessageBoxResult.Yes)
                                                 {
                                                   DAL.Logging.Close();
                                                   Process.GetCurrentProcess().Kill();
                                                 }
                                               }));

      }
      catch (Exception ex)
      {
        // Fallback when the custom message box fails: the standard MessageBox with the same
        // choices is used, and database errors exit with 15001 instead.
        Dispatcher.CurrentDispatcher.Invoke((Action)(() =>
                                               {
                                                 if (e is SqlException)
                                                 {
                                                   MessageBox.Show("Es ist ein Datenbankproblem aufgetreten. Das Programm muss beendet werden!", "AIT2 Suchtmittelnachweis", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                                                   DAL.Logging.Close();
                                                   Environment.Exit(15001);
                                                   return;
                                                 }


                                                 if (MessageBox.Show(s, "AIT2 Suchtmittelnachweis", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Hand, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                                                 {
                                                   DAL.Logging.Close();
                                                   Process.GetCurrentProcess().Kill();
                                                 }
                                               }));
      }
    }

    private void TGridViewRowPresenter_ContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
    {

    }

    #endregion
  }
}
