namespace DAL
{
    using System;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Data.EntityClient;
    
    /// <summary>
    /// ObjectContext for the TORVANOREntities model. It redeclares ExecuteStoreCommand and
    /// ExecuteStoreQuery with "new" so it can count raw SQL calls; that count only works when the
    /// call is made through this type, not through an ObjectContext reference. The class also holds
    /// the process-wide assembly redirect for the WebView2 libraries.
    /// </summary>
    public class TORVANOREntities : ObjectContext
    {
        public string UniqueId { get; set; }

        public int ExecuteStoreCommand(string commandText, params object[] parameters)
        {
            // Counts raw SQL calls in progress across all instances, because
            // Current_AssemblyResolve reads this static counter. The decrement is not in a finally
            // block, so if the base call throws, the counter stays raised and the Edge folder
            // stays bypassed for the rest of the process.
            System.Threading.Interlocked.Increment(ref _IsInEF);
            int res = base.ExecuteStoreCommand(commandText, parameters);
            System.Threading.Interlocked.Decrement(ref _IsInEF);
            return res;
        }
        public ObjectResult<TElement> ExecuteStoreQuery<TElement>(string commandText, params object[] parameters)
        {
            // Same counting as ExecuteStoreCommand. The counter is lowered as soon as the
            // ObjectResult is returned, before the caller enumerates it, so assembly loads
            // triggered while the rows are being read are not covered.
            System.Threading.Interlocked.Increment(ref _IsInEF);
            ObjectResult<TElement> res= base.ExecuteStoreQuery<TElement>(commandText, parameters);
            System.Threading.Interlocked.Decrement(ref _IsInEF);
            return res;
        }
        static string _EdgeDllRedirect_BaseLocation = null;
        static string _EdgeDllRedirect_Edge = null;
        static System.Collections.Generic.List<string> _lstResolved = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Shared by all context instances and read without a lock in the resolve handler. Greater
        /// than zero means at least one raw SQL call made through this class is in progress.
        /// </summary>
        static int _IsInEF = 0;
        /// <summary>
        /// Moves the WebView2 libraries into an "Edge" subfolder on the one named machine and
        /// installs an AssemblyResolve handler that loads them from there by simple name. Call it
        /// before the first use of those types, because the runtime raises AssemblyResolve only
        /// after normal probing has failed.
        /// </summary>
        public static void InstallAssemblyRedirect()
        {
            AppDomain dom = AppDomain.CurrentDomain;

            System.Reflection.Assembly thisAssem = System.Reflection.Assembly.GetExecutingAssembly();
            if (thisAssem!=null)
            {
                _EdgeDllRedirect_BaseLocation= System.IO.Path.GetDirectoryName(thisAssem.Location); 
                _EdgeDllRedirect_Edge = _EdgeDllRedirect_BaseLocation + "\\Edge";
                try
                {
                    // The WebView2 libraries are moved out of the output folder only on this one
                    // machine name. On every other machine the files stay where they were
                    // deployed, and the handler below finds them in the base folder first.
                    if (Environment.MachineName == "DEVHOST01")
                    {
                        
                        if (!System.IO.Directory.Exists(_EdgeDllRedirect_Edge))
                        {
                            System.IO.Directory.CreateDirectory(_EdgeDllRedirect_Edge);
                        }
                        string[] edgeDlls = new string[] { "Microsoft.Web.WebView2.Core.dll", "Microsoft.Web.WebView2.WinForms.dll", "Microsoft.Web.WebView2.Wpf.dll" };
                        foreach (var ed in edgeDlls)
                        {
                            // A file that is already present in the Edge folder is deleted before
                            // the move, because File.Move throws when the target exists. The copy
                            // fresh from the output folder therefore replaces the old one on each
                            // start.
                            if (System.IO.File.Exists(_EdgeDllRedirect_BaseLocation + "\\" + ed))
                            {
                                if (System.IO.File.Exists(_EdgeDllRedirect_Edge + "\\" + ed))
                                {
                                    System.IO.File.Delete(_EdgeDllRedirect_Edge + "\\" + ed);
                                }
                                System.IO.File.Move(_EdgeDllRedirect_BaseLocation + "\\" + ed, _EdgeDllRedirect_Edge + "\\" + ed);
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Logging.WriteMessage("EdgeDLLRedirect", ex2.ToString());
                }
            }
            // The handler is attached even when the executing assembly cannot be found. In that
            // case both folder fields stay null and every lookup forms a path starting at the
            // root. Calling this method more than once attaches the handler again, and each copy
            // then runs for every unresolved assembly.
            dom.AssemblyResolve += Current_AssemblyResolve;
        }

        /// <summary>
        /// Resolves an assembly by simple file name, first from the folder of this assembly and
        /// then from its Edge subfolder. It returns null so that the load fails normally when
        /// neither file exists or when a raw database call is in progress.
        /// </summary>
        private static System.Reflection.Assembly Current_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            bool res = false;
            // The handler can be raised on several threads at once, so the list is locked. The
            // list only decides whether the first "Current_AssemblyResolve" line is logged; every
            // request is still resolved and the other log lines are still written. The list grows
            // by one entry per distinct assembly name.
            lock (_lstResolved)
            {
                res=_lstResolved.Contains(args.Name);
                if (!res)
                {
                    _lstResolved.Add(args.Name);
                }
            }
            //as far we can see from our testing it seems as if it is irrelevant that we ask for Version=1.0.722.524... if there is a version with the same name we will be satisfied. so to make it easier to update: ignore the original version number and look for a dll with the file name and load it if it exists.
            if (!res)
            {
                Logging.WriteMessage("EdgeDLLRedirect", "Current_AssemblyResolve: " + args.Name);
            }
            // Only the simple name of the requested assembly is kept; version, culture and public
            // key token are dropped, as the comment above explains. A request for "X, Version=...,
            // PublicKeyToken=..." is looked up as "X.dll", first next to this assembly and then in
            // the Edge folder.
            string fname = _EdgeDllRedirect_BaseLocation + "\\" + (new System.Reflection.AssemblyName(args.Name)).Name + ".dll";
            string fname2 = _EdgeDllRedirect_Edge + "\\" + (new System.Reflection.AssemblyName(args.Name)).Name + ".dll";
            // The base folder always takes priority over the Edge folder. A copy found in the base
            // folder is loaded even while a raw database call is running, because the _IsInEF
            // check only guards the Edge branch.
            if (System.IO.File.Exists(fname))
            {
                System.Reflection.Assembly ress = System.Reflection.Assembly.LoadFrom(fname);
                if (ress != null)
                {
                    Logging.WriteMessage("EdgeDLLRedirect", "Current_AssemblyResolve: redirected " + fname);
                    return ress;
                }
                else
                {
                    Logging.WriteMessage("EdgeDLLRedirect", "Notfound(1): " + fname);
                    return ress;
                }
            }
            else
            {
                if (System.IO.File.Exists(fname2))
                {
                    // Returning null here hands the request back to the runtime's default probing
                    // while a raw SQL command or query from this context is still running. The
                    // Edge folder copy is then loaded only outside those calls. Removing this
                    // check makes assemblies requested during raw database calls resolve from the
                    // Edge folder too.
                    if (_IsInEF > 0)
                    {
                        Logging.WriteMessage("EdgeDLLRedirect", "DoNotRedirect, _IsInEF=" + _IsInEF + " " + fname2);
                        return null;
                    }
                    System.Reflection.Assembly ress = System.Reflection.Assembly.LoadFrom(fname2);
                    if (ress != null)
                    {
                        Logging.WriteMessage("EdgeDLLRedirect", "Current_AssemblyResolve: redirected2 " + fname2);
                        return ress;
                    }
                    else
                    {
                        // This log line, and the one in the "not found" branch below, reports the
                        // base-folder path even though this branch checked the Edge-folder path.
                        Logging.WriteMessage("EdgeDLLRedirect", "Notfound(2): " + fname);
                        return ress;
                    }
                }
                else
                {
                    Logging.WriteMessage("EdgeDLLRedirect", "Notfound(3): " + fname);
                    return null;
                }
            }
        }

        #region Konstruktoren

        /// <summary>
        /// Initialisiert eine neue Instanz von TORVANOREntities unter Verwendung der Verbindungszeichenfolge 
        /// in der Entität in der Konfigurationsdatei.
        /// </summary>
        public TORVANOREntities()
            : base("name=TORVANOREntities", "TORVANOREntities")
        {
        }
    
        /// <summary>
        /// Initialisiert eine neue Instanz von TORVANOREntities.
        /// </summary>
        public TORVANOREntities(string connectionString)
            : base(connectionString, "TORVANOREntities")
        {
        }
    
        /// <summary>
        /// Initialisiert eine neue Instanz von TORVANOREntities.
        /// </summary>
        public TORVANOREntities(EntityConnection connection)
            : base(connection, "TORVANOREntities")
        {
        }

        #endregion
        #region Klasseneigene API für ObjectSet-Zugriff

        /// <summary>
        /// Each set is created lazily on first access and then cached for the lifetime of this
        /// context instance. The entity set name passed in must match the container's set name, or
        /// CreateObjectSet throws.
        /// </summary>
        public ObjectSet<Beleg> Beleg
        {
            get
            {
                if ((_Beleg == null))
                {
                    _Beleg = base.CreateObjectSet<Beleg>("Beleg");
                }
                return _Beleg;
            }
        }
        private ObjectSet<Beleg> _Beleg;

        public ObjectSet<Benutzer> Benutzer
        {
            get
            {
                if ((_Benutzer == null))
                {
                    _Benutzer = base.CreateObjectSet<Benutzer>("Benutzer");
                }
                return _Benutzer;
            }
        }
        private ObjectSet<Benutzer> _Benutzer;

        public ObjectSet<DokumentZuordnung> DokumentZuordnung
        {
            get
            {
                if ((_DokumentZuordnung == null))
                {
                    _DokumentZuordnung = base.CreateObjectSet<DokumentZuordnung>("DokumentZuordnung");
                }
                return _DokumentZuordnung;
            }
        }
        private ObjectSet<DokumentZuordnung> _DokumentZuordnung;

        public ObjectSet<Lieferant> Lieferant
        {
            get
            {
                if ((_Lieferant == null))
                {
                    _Lieferant = base.CreateObjectSet<Lieferant>("Lieferant");
                }
                return _Lieferant;
            }
        }
        private ObjectSet<Lieferant> _Lieferant;

        public ObjectSet<Position> Position
        {
            get
            {
                if ((_Position == null))
                {
                    _Position = base.CreateObjectSet<Position>("Position");
                }
                return _Position;
            }
        }
        private ObjectSet<Position> _Position;

        public ObjectSet<Kunde> Kunde
        {
            get
            {
                if ((_Kunde == null))
                {
                    _Kunde = base.CreateObjectSet<Kunde>("Kunde");
                }
                return _Kunde;
            }
        }
        private ObjectSet<Kunde> _Kunde;

        public ObjectSet<SubstanzUmrechnung> SubstanzUmrechnung
        {
            get
            {
                if ((_SubstanzUmrechnung == null))
                {
                    _SubstanzUmrechnung = base.CreateObjectSet<SubstanzUmrechnung>("SubstanzUmrechnung");
                }
                return _SubstanzUmrechnung;
            }
        }
        private ObjectSet<SubstanzUmrechnung> _SubstanzUmrechnung;

        public ObjectSet<Suchtmittel> Suchtmittel
        {
            get
            {
                if ((_Suchtmittel == null))
                {
                    _Suchtmittel = base.CreateObjectSet<Suchtmittel>("Suchtmittel");
                }
                return _Suchtmittel;
            }
        }
        private ObjectSet<Suchtmittel> _Suchtmittel;

        public ObjectSet<StaerkeStueck> StaerkeStueck
        {
            get
            {
                if ((_StaerkeStueck == null))
                {
                    _StaerkeStueck = base.CreateObjectSet<StaerkeStueck>("StaerkeStueck");
                }
                return _StaerkeStueck;
            }
        }
        private ObjectSet<StaerkeStueck> _StaerkeStueck;

        public ObjectSet<Protokoll> Protokoll
        {
            get
            {
                if ((_Protokoll == null))
                {
                    _Protokoll = base.CreateObjectSet<Protokoll>("Protokoll");
                }
                return _Protokoll;
            }
        }
        private ObjectSet<Protokoll> _Protokoll;

        public ObjectSet<Abschluss> Abschluss
        {
            get
            {
                if ((_Abschluss == null))
                {
                    _Abschluss = base.CreateObjectSet<Abschluss>("Abschluss");
                }
                return _Abschluss;
            }
        }
        private ObjectSet<Abschluss> _Abschluss;

        public ObjectSet<DatendienstInfo> DatendienstInfo
        {
            get
            {
                if ((_DatendienstInfo == null))
                {
                    _DatendienstInfo = base.CreateObjectSet<DatendienstInfo>("DatendienstInfo");
                }
                return _DatendienstInfo;
            }
        }
        private ObjectSet<DatendienstInfo> _DatendienstInfo;

        public ObjectSet<Dokument> Dokument
        {
            get
            {
                if ((_Dokument == null))
                {
                    _Dokument = base.CreateObjectSet<Dokument>("Dokument");
                }
                return _Dokument;
            }
        }
        private ObjectSet<Dokument> _Dokument;

        public ObjectSet<DokumentDBInfo> DokumentDBInfo
        {
            get
            {
                if ((_DokumentDBInfo == null))
                {
                    _DokumentDBInfo = base.CreateObjectSet<DokumentDBInfo>("DokumentDBInfo");
                }
                return _DokumentDBInfo;
            }
        }
        private ObjectSet<DokumentDBInfo> _DokumentDBInfo;

        public ObjectSet<BelegConf> BelegConf
        {
            get
            {
                if ((_BelegConf == null))
                {
                    _BelegConf = base.CreateObjectSet<BelegConf>("BelegConf");
                }
                return _BelegConf;
            }
        }
        private ObjectSet<BelegConf> _BelegConf;

        public ObjectSet<BelegConfPosition> BelegConfPosition
        {
            get
            {
                if ((_BelegConfPosition == null))
                {
                    _BelegConfPosition = base.CreateObjectSet<BelegConfPosition>("BelegConfPosition");
                }
                return _BelegConfPosition;
            }
        }
        private ObjectSet<BelegConfPosition> _BelegConfPosition;

        public ObjectSet<BelegOrigPosition> BelegOrigPosition
        {
            get
            {
                if ((_BelegOrigPosition == null))
                {
                    _BelegOrigPosition = base.CreateObjectSet<BelegOrigPosition>("BelegOrigPosition");
                }
                return _BelegOrigPosition;
            }
        }
        private ObjectSet<BelegOrigPosition> _BelegOrigPosition;

        public ObjectSet<Parameter> Parameter
        {
            get
            {
                if ((_Parameter == null))
                {
                    _Parameter = base.CreateObjectSet<Parameter>("Parameter");
                }
                return _Parameter;
            }
        }
        private ObjectSet<Parameter> _Parameter;

        #endregion
        #region ObjectSet-AddTo-Methoden für Konformität mit früheren Versionen von ObjectContext API

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen beleg.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToBeleg(Beleg beleg)
        {
            // The string must be the entity set name in the "TORVANOREntities" container. The
            // object is tracked as Added and is written only on SaveChanges.
            base.AddObject("Beleg", beleg);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen benutzer.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToBenutzer(Benutzer benutzer)
        {
            base.AddObject("Benutzer", benutzer);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen dokumentZuordnung.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToDokumentZuordnung(DokumentZuordnung dokumentZuordnung)
        {
            base.AddObject("DokumentZuordnung", dokumentZuordnung);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen lieferant.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToLieferant(Lieferant lieferant)
        {
            base.AddObject("Lieferant", lieferant);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen position.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToPosition(Position position)
        {
            base.AddObject("Position", position);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen kunde.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToKunde(Kunde kunde)
        {
            base.AddObject("Kunde", kunde);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen substanzUmrechnung.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToSubstanzUmrechnung(SubstanzUmrechnung substanzUmrechnung)
        {
            base.AddObject("SubstanzUmrechnung", substanzUmrechnung);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen suchtmittel.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToSuchtmittel(Suchtmittel suchtmittel)
        {
            base.AddObject("Suchtmittel", suchtmittel);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen staerkeStueck.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToStaerkeStueck(StaerkeStueck staerkeStueck)
        {
            base.AddObject("StaerkeStueck", staerkeStueck);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen protokoll.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToProtokoll(Protokoll protokoll)
        {
            base.AddObject("Protokoll", protokoll);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen abschluss.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToAbschluss(Abschluss abschluss)
        {
            base.AddObject("Abschluss", abschluss);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen datendienstInfo.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToDatendienstInfo(DatendienstInfo datendienstInfo)
        {
            base.AddObject("DatendienstInfo", datendienstInfo);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen dokument.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToDokument(Dokument dokument)
        {
            base.AddObject("Dokument", dokument);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen dokumentDBInfo.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToDokumentDBInfo(DokumentDBInfo dokumentDBInfo)
        {
            base.AddObject("DokumentDBInfo", dokumentDBInfo);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen belegConf.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToBelegConf(BelegConf belegConf)
        {
            base.AddObject("BelegConf", belegConf);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen belegConfPosition.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToBelegConfPosition(BelegConfPosition belegConfPosition)
        {
            base.AddObject("BelegConfPosition", belegConfPosition);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen belegOrigPosition.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToBelegOrigPosition(BelegOrigPosition belegOrigPosition)
        {
            base.AddObject("BelegOrigPosition", belegOrigPosition);
        }

        /// <summary>
        /// Veraltete API, wird nicht mehr empfohlen. Verwenden Sie stattdessen parameter.Add.
        /// URL: https://go.microsoft.com/fwlink/p/?LinkId=262876
        /// </summary>
        public void AddToParameter(Parameter parameter)
        {
            base.AddObject("Parameter", parameter);
        }

        #endregion
    }
}
