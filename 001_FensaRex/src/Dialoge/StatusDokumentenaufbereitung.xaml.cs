/*
 * Shows progress while external processes from BLL.DocumentManager work on documents: one scan
 * process in scan mode, one process per file path in file mode, or one per numeric entry in
 * post-processing mode. The mode and list must be set with SetScan, SetFiles or SetFilesPost
 * before the window loads, because the Loaded handler reads them. In the list modes a worker
 * thread starts processes up to a limit, tracked by a lock-protected counter and a list of process
 * id and file pairs. Each Exited handler moves its file to the backup folder, lowers the counter
 * and advances the progress. The window refuses to close until _canClose is set, just before it
 * closes itself.
 */
using BelveDex;
using DraleRia;
using Ribbon;
using BLL;
using DAL;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;

namespace FensaRex.Dialoge
{
	/// <summary>
	/// Interaction logic for StatusDokumentenaufbereitung.xaml
	/// </summary>
	public partial class StatusDokumentenaufbereitung : TDialogWindow
	{
		private bool _canClose = false;
		private CursorManager _cm;
		private long _lAliveId = -1;
		private int _iQueue = -1;
		private int _iQueueIdRezepte = -1;
		private int _iDark = 0;
		private int _fileCount = 1;
		private bool _bCancel = false;
		/// <summary>
		/// Set by the worker after a cancel, so the last Exited handler may complete the dialog
		/// even though the bar never reaches its maximum.
		/// </summary>
		private bool _bCanCloseEarlier = false;
		private bool _bOneSuccessful = false;

		#region logging
		private readonly string LOGPREFIX = "StatusDokAufb";
		#endregion logging

		/// <summary>
		/// Enthält die eventuell aufgetretenen Fehler
		/// </summary>
		private List<string> Errors = new List<string>();
		/// <summary>
		/// Merkt sich welche Files aktuell bearbeitet werden, wird gebraucht um diese bei Absturz verschieben zu können
		/// </summary>
		private List<System.Tuple<int, string>> lstFilesProcess = new List<System.Tuple<int, string>>();

		public StatusDokumentenaufbereitung(int iQueue, long AliveId, CursorManager cm, int iDark, int iQueueIdRezepte)
		{
			InitializeComponent();
			_iQueue = iQueue;
			_iQueueIdRezepte = iQueueIdRezepte;
			_lAliveId = AliveId;
			_cm = cm;
			_iDark = iDark;
			Loaded += StatusDokumentenaufbereitung_Loaded;
			Closing += StatusDokumentenaufbereitung_Closing;
			DoInit();
		}

		private void StatusDokumentenaufbereitung_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (_canClose == false)
			{
				e.Cancel = true;
			}
		}

		private void DoInit()
		{
			this.gridRoot.LayoutTransform = LayoutTransform;
		}

		private void StatusDokumentenaufbereitung_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			cpb1.Start();
			System.Windows.Forms.Application.DoEvents();
			System.Windows.Forms.Application.DoEvents();
			System.Windows.Forms.Application.DoEvents();
			this.pbFortschritt.Minimum = 0;

			// Scan mode has Maximum 1 and no start step, so the single Exited call fills the bar
			// and triggers completion.
			if (_Mode == MODE_SCAN) //Scan
			{
				this.pbFortschritt.Maximum = 1;

				int iDisableAutoRotateValue = 0;
				// 0 gives 1, and 2 gives 0. 1 gives 0 only for the recipe queue and 1 for every
				// other queue. Any other value leaves 0.
				if (Fixwerte.Parameter.DisableAutoRotate == 0) { iDisableAutoRotateValue = 1; }
				else if (Fixwerte.Parameter.DisableAutoRotate == 1)
				{
					if (_iQueue == _iQueueIdRezepte) { iDisableAutoRotateValue = 0; }
					else { iDisableAutoRotateValue = 1; }
				}
				else if (Fixwerte.Parameter.DisableAutoRotate == 2) { iDisableAutoRotateValue = 0; }

				int iDarkOffsetValue = 0;
				// _iDark values 0, 1 and 2 choose the normal, dark and light brightness offset;
				// other values pass 0.
				if (_iDark == 0)
				{
					iDarkOffsetValue = ConfigStore.HelligkeitOffset;
				}
				else if (_iDark == 2)
				{
					iDarkOffsetValue = ConfigStore.HelligkeitOffsetLight;
				}
				else if (_iDark == 1)
				{
					iDarkOffsetValue = ConfigStore.HelligkeitOffsetDark;
				}

				Process p = BLL.DocumentManager.DoBelegScan(_iQueue, _lAliveId, ConfigStore.DefaultScanner, _iDark, iDisableAutoRotateValue, iDarkOffsetValue);
				// Exited is attached before Start, so a fast exit still reaches p_Exited. The
				// priority can only be set once the process runs.
				p.EnableRaisingEvents = true;
				p.Exited += p_Exited;

				p.Start();
				p.PriorityClass = ProcessPriorityClass.Idle;


				this.tbDokumentGestartet.Text = "-/-";
				this.tbDokumentAbgeschlossen.Text = "-/-";
			}
			else if (_Mode == MODE_FILE) //File
			{
				_fileCount = _files.Count;
				// Each file advances the bar twice, once when started and once when finished; with
				// 3 files the maximum is 6, and the sixth step triggers completion.
				this.pbFortschritt.Maximum = _files.Count * 2;

				// A separate thread keeps the throttled start loop off the UI thread; progress
				// updates come back through Dispatcher.Invoke.
				Thread t = new Thread(() =>
				{
					DoStartProcessesAsync();
				});
				t.Start();
			}
			else if (_Mode == MODE_FILE_POST) //Lieferschein Nachbereitung
			{
				_fileCount = _files.Count;
				this.pbFortschritt.Maximum = _files.Count * 2;

				Thread t = new Thread(() =>
				{
					Log("Starte DoStartProcessesAsync");
					DoStartProcessesAsync();
					Log("DoStartProcessesAsync beendet");
				});
				t.Start();
			}
		}

		private void Log(string str)
		{
			Logging.TryWriteMessage(this.LOGPREFIX, str);
		}

		private void DoStartProcessesAsync()
		{
			//Threadanzahl im Backend?
			int curr_max = (int)Math.Max(1, Math.Min((Environment.ProcessorCount - 1) * 1.8, 100));
			// The limit above is (cores minus 1) times 1.8, truncated, capped at 100 and at least
			// 1: 8 cores give 12, and 1 core gives 1. Post-processing instead allows one process
			// per core.
			if (_Mode == MODE_FILE_POST)
			{
				curr_max = Environment.ProcessorCount;
			}
			int iRunning = 0;

			for (int i = 0; i < _files.Count; i++)
			{
				string strFileName = _files[i];

				// Waits in 50 ms steps until Exited handlers lower the counter; the break only
				// ends this wait, and the check below then leaves the file loop.
				while (iRunning >= curr_max)
				{
					Thread.Sleep(50);
					iRunning = GetCount();
					Log("DoStartProcessesAsync warte auf Start weiterer Prozesse");

					if (_bCancel) {
						Log("DoStartProcessesAsync abgebrochen");
						break;
					}
				}

				if (_bCancel)
				{
					break;
				}

				Process p = null;
				if (_Mode == MODE_FILE)
				{
					p = BLL.DocumentManager.GetFromFile(strFileName, 300000 + (100 * i), _iQueue, _lAliveId);
				}
				else if (_Mode == MODE_FILE_POST)
				{
					// Entries in post mode must be integer strings; Int32.Parse throws otherwise.
					p = BLL.DocumentManager.PostProcess(Int32.Parse(strFileName), _iQueue, _lAliveId);
				}

				//p.StandardOutput dbmlsrv: Can't use shell
				p.StartInfo.UseShellExecute = false;

				p.EnableRaisingEvents = true;
				p.Exited += p_Exited;

				// The counter is raised before the process starts, so the decrement in p_Exited
				// follows this increment.
				iRunning = AddProc();
				UpdateStatusStarted();

				//Workaround schau mal ob der process sich endlich mal startet
				var k = new Thread(() =>
				{
					Log("DoStartProcessesAsync vor Process.Start");
					p.Start();
					Log("DoStartProcessesAsync nach Process.Start " + p.Id.ToString());
					p.PriorityClass = ProcessPriorityClass.BelowNormal;
				});
				k.Start();
				if (!k.Join(7500))
				{
					// If the start did not finish in time, the worker keeps waiting for it, so the
					// same file is started only once.
					Log("DoStartProcessesAsync Process.Start dauert an");
					k.Join();
				}
				// p.Id is read only after the start thread has finished. The pair lets p_Exited
				// find the file for a process id and lets a cancel kill what is still listed.
				lock (lstFilesProcess)
					lstFilesProcess.Add(new System.Tuple<int, string>(p.Id, strFileName));

				if (curr_max >= 3)
					Thread.Sleep(300);
				if (_bCancel)
					break;
			}

			if (_bCancel)
				_bCanCloseEarlier = true;

			//Prozess sobald er fertig ist aus der lstFilesProcess entfernen, so dass am Ende eventuell laufende Prozesse gesucht und gekillt werden können
			while (!Dispatcher.HasShutdownStarted)
			{
				// On cancel, each pass kills and removes one listed process: 3 listed processes
				// take three 500 ms passes, and the fourth pass finds the list empty and leaves.
				// Without a cancel, the list is not shortened here, and the loop waits for the
				// counter to reach zero.
				int c = 0;
				lock (lstFilesProcess)
				{
					if (_bCancel && lstFilesProcess != null && lstFilesProcess.Count > 0)
					{
						c = lstFilesProcess.Count;

						//Kill laufende Prozesse wenn der Dialog noch geöffnet ist
						try
						{
							// GetProcessById throws for an id that is no longer running; the catch
							// still removes the entry so the loop moves on. A kill raises Exited,
							// which lowers the counter.
							using (Process p = Process.GetProcessById(lstFilesProcess[0].Item1))
							{
								if (p != null && _bCancel)
									p.Kill();
							}
							Log("DoStartProcessesAsync Finalizer.Loop kill-removed " + lstFilesProcess[0].Item1.ToString()); //DEBUG
							lstFilesProcess.RemoveAt(0);
						}
						catch
						{
							Log("DoStartProcessesAsync Finalizer.Loop catch-removed " + lstFilesProcess[0].Item1.ToString()); //DEBUG
							lstFilesProcess.RemoveAt(0);
						}
					}
				}

				if (c == 0 && !_bCancel)
					c = GetCount();

				if (c == 0)
					break;

				Thread.Sleep(500);

				Log("DoStartProcessesAsync Finalizer.Loop " + _bCancel.ToString() + " " + c.ToString()); //DEBUG
			}

			// Closes here only after a cancel with no process left; otherwise UpdateStatusFinished
			// completes the dialog.
			if (GetCount() == 0)
				if (_bCancel)
				{
					// Must be set before Close, or the Closing handler cancels the close.
					_canClose = true;
					Log("DoStartProcessesAsync BeforceCloseDialog");
					Dispatcher.Invoke(() =>
					{
						this.Close();
					});
					Log("DoStartProcessesAsync AfterCloseDialog");
				}
		}

		public bool Cancel
		{
			get
			{
				return _bCancel;
			}

			set
			{
				_bCancel = value;
			}
		}


		/// <summary>
		/// Guards the counter, which the worker thread raises and the Exited handlers lower from
		/// other threads.
		/// </summary>
		private readonly object _o_lck = new object();
		/// <summary>
		/// Anzahl der derzeit laufenden Prozesse
		/// </summary>
		private volatile int _RunningProcesses = 0;
		private int GetCount()
		{
			lock (_o_lck)
			{
				return _RunningProcesses;
			}
		}
		private int AddProc()
		{
			lock (_o_lck)
			{
				_RunningProcesses++;
				return _RunningProcesses;
			}
		}
		private int RemoveProc()
		{
			lock (_o_lck)
			{
				_RunningProcesses--;
				return _RunningProcesses;
			}
		}

		/// <summary>
		/// Gibt die die Anzahl der hinzugefügten Dokumente zurück
		/// </summary>
		public int DocumentCount { get; private set; }
		void p_Exited(object sender, EventArgs e)
		{
			// Runs off the UI thread, once per finished process. Id and ExitCode are read before
			// Dispose releases the object.
			Process pSender = sender as Process;
			_bOneSuccessful = true; //Prozess ist gelaufen
			// Each exit overwrites the value, so the last finished process decides it: exit code 4
			// gives 4, while 0 or a negative code gives 1.
			DocumentCount = (pSender.ExitCode > 0) ? pSender.ExitCode : 1; //pSender.ExitCode = 0 => 'else'

			// Files are moved only outside post-processing and when a backup folder is configured;
			// scan mode lists no files, so nothing moves there.
			if (_Mode != MODE_FILE_POST && !string.IsNullOrEmpty(Fixwerte.Parameter.ImportVerzeichnisBackup))
				lock (lstFilesProcess)
					if (lstFilesProcess != null && lstFilesProcess.Count > 0)
					{
						String strName = "";

						try
						{
							if (lstFilesProcess != null && lstFilesProcess.Count > 0)
							{
								System.Tuple<int, string> p = lstFilesProcess.Find(delegate(System.Tuple<int, string> pEx)
								{
									return pEx.Item1 == pSender.Id;
								});
								strName = Path.GetFileName(p.Item2);

								string strOldName;
								string strNewName;

								strOldName = p.Item2;
								strNewName = Path.Combine(Fixwerte.Parameter.ImportVerzeichnisBackup, Path.GetFileName(p.Item2));

								if (strOldName != strNewName)
								{
									// On a name clash, the suffixes _1 to _99 are tried: with
									// report.pdf and report_1.pdf present, the file becomes
									// report_2.pdf. If all 99 exist, the name still exists and the
									// file stays in place.
									if (File.Exists(strNewName))
									{
										string folderPath = Path.GetDirectoryName(strNewName);
										string filename = Path.GetFileNameWithoutExtension(strNewName);
										string extension = Path.GetExtension(strNewName);
										for (int i = 1; i < 100; i++)
										{
											string tmp = Path.Combine(folderPath, filename + "_" + i + extension);
											if (!File.Exists(tmp))
											{
												strNewName = tmp;
												break;
											}
										}
									}

									if (!File.Exists(strNewName))
									{
										File.Move(strOldName, strNewName);
									}
								}

							}
						}
						catch (Exception ex)
						{
							// A move failure does not stop the run; failures are collected and
							// shown together when the dialog completes.
							var s = "Fehler beim Verschieben von " + strName + ".\r\n    " + ex.Message;
							Log(s);
							Errors.Add(s);
						}
					}

			pSender.Dispose();

			RemoveProc();
			UpdateStatusFinished();
		}

		private void UpdateStatusStarted()
		{
			// Invoke runs synchronously on the UI thread, so _Started and the bar change only
			// there.
			Dispatcher.Invoke(() =>
			{
				pbFortschritt.Value++;
				_Started++;
				tbDokumentGestartet.Text = _Started + " / " + _fileCount;
			});
		}

		private void UpdateStatusFinished()
		{
			//Dokumentenaufbereitung neu starten, Ribbon neuladen usw.
			Dispatcher.Invoke(() =>
			{
				pbFortschritt.Value++;
				_Finished++;
				tbDokumentAbgeschlossen.Text = _Finished + " / " + _fileCount;

				// Completion fires when the bar reaches its maximum or, after a cancel, when no
				// process is running.
				if (pbFortschritt.Value == pbFortschritt.Maximum || (GetCount() == 0 && _bCanCloseEarlier))
				{
					// ReOrderQueue runs on a task off the UI thread; the error display and the
					// close are then marshalled back.
					var t = new Task(() =>
					{
						//Queue neu sortieren
						SPAccess.ReOrderQueue();
						Dispatcher.Invoke(() =>
						{
							if (Errors.Count > 0)
							{
								// The cursor is switched to normal for the message box and back to
								// waiting afterwards.
								_cm.ShowDefault();
								TMessageBox.Show("Fehler bei der Dokumentenaufbereitung:\r\n" + string.Join("\r\n", Errors));
								_cm.ShowWait();
							}
							// Any finished process counts, whatever its exit code.
							if (_bOneSuccessful)
								this.DokumentResult = true;
							_canClose = true;
							Close();
						});
					});
					t.Start();
				}
			});
		}

		public bool DokumentResult { get; set; }

		#region Mode
		private const int MODE_SCAN = 1;
		private const int MODE_FILE = 2;
		private const int MODE_FILE_POST = 3;

		/// <summary>
		/// UpdateStatus von Dokumenten → Dokument aus Schalter-Folder
		/// </summary>
		private int _Mode = MODE_SCAN;

		private List<string> _files = new List<string>();

		/// <summary>
		/// UpdateStatus von Files
		/// </summary>
		/// <param name="lstFiles"></param>
		public void SetFiles(List<string> lstFiles)
		{
			_Mode = MODE_FILE;
			_files = lstFiles;
		}

		/// <summary>
		/// Lieferscheinnachbearbeitung
		/// </summary>
		/// <param name="lstFiles"></param>
		public void SetFilesPost(List<string> lstFiles)
		{
			_Mode = MODE_FILE_POST;
			_files = lstFiles;
			this.topTitle.Text = "Lieferscheinnachbearbeitung";
		}

		/// <summary>
		/// UpdateStatus von Dokumenten → Dokument aus Schalter-Folder
		/// </summary>
		public void SetScan()
		{
			_Mode = MODE_SCAN;
		}
		#endregion Mode

		private void TDialogWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			IntPtr hWndSource = new WindowInteropHelper(this).Handle;
		}

		private void cmdAbbrechen_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only sets the flag and disables the window; the worker thread kills the listed
			// processes and closes the dialog.
			_bCancel = true;
			this.IsEnabled = false;
		}

		private volatile int _Started = 0, _Finished = 0;
	}
}
