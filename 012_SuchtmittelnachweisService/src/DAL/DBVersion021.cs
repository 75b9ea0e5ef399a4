/*
 * Builds the SQL Server schema for database version 21 as an ordered list of steps, and runs none
 * of them. InitTables creates one DBDefinition per step and fills in its Name plus exactly one of
 * CommandCreate, CommandUpdate or CommandIndex as a T-SQL string. Each step is then appended to
 * lstCreates, which is the only state this code shares. The order of the list matters: every table
 * named in a REFERENCES clause is appended before the tables that point to it, and each index
 * comes after the table it covers. The version steps leave DBVersion holding a single row with the
 * value 21.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion021 : DBVersionBase, IDBVersionInit
    {

        /// <summary>
        /// Only appends to lstCreates and never clears it, so calling this twice on one instance
        /// appends every step twice. The single variable def is reused throughout, so each step
        /// must begin with a new DBDefinition. Setting fields on the previous object would change a
        /// definition that is already in the list.
        /// </summary>
        public void InitTables()
        {
            // Starts as null and is replaced by a new DBDefinition before any field of it is read
            // or written.
            DBDefinition def = null;
            
            #region DBVersion
				// A single-column table holding the schema version as text. The steps after the
				// create keep it at exactly one row.
				def = new DBDefinition();
				def.Name = "DBVersion";
				
				def.CommandCreate = "";
				// Every fragment ends in \r\n, so the finished script has one column per line. The
				// inline -- comments further down depend on this, because each one ends at the
				// next line break.
				def.CommandCreate += "CREATE TABLE DBVersion\r\n";
				def.CommandCreate += "(\r\n";
				// IDENTITY(1,1) numbers rows 1, 2, 3 and so on. DELETE does not reset the counter,
				// so the row inserted after the delete below gets the next number rather than 1.
				def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";              
				def.CommandCreate += ")\r\n";
				lstCreates.Add(def);

                // This step has no Name and only a CommandUpdate. It removes every version row, so
                // that the insert that follows leaves the table with exactly one row. If the two
                // steps were swapped, the new row would be deleted as well.
                def = new DBDefinition();
				def.CommandUpdate = "";
				def.CommandUpdate += "DELETE FROM DBVersion\r\n";
				lstCreates.Add(def);

                def = new DBDefinition();
				def.CommandUpdate = "";
				// The integer literal 21 is converted to the VARCHAR column's text '21' when it is
				// stored. It matches the 021 in the class name.
				def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (21)\r\n";
				lstCreates.Add(def);
            #endregion

            #region ChangesetInformation
                // The key column has the same name as the table. Every other column is nullable,
                // so a row can be inserted with nothing but the identity value.
                def = new DBDefinition();
				def.Name = "ChangesetInformation";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
                def.CommandCreate += "    Jahr INT,\r\n";
                def.CommandCreate += "    PosLastChanged bigint,\r\n";
                def.CommandCreate += "    BelegLastChanged bigint,\r\n";
                def.CommandCreate += "    PositionsCount int\r\n";
                def.CommandCreate += ")\r\n";
				lstCreates.Add(def);
			#endregion

			#region UebungsInfo
				// Both flag columns are NOT NULL with a default of 0, so an insert that names
				// neither column stores 0 in both.
				def = new DBDefinition();
				def.Name = "UebungsInfo";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
				def.CommandCreate += ")\r\n";
				lstCreates.Add(def);
			#endregion

			#region Suchtmittel
				def = new DBDefinition();
				def.Name = "Suchtmittel";

				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
				def.CommandCreate += "(\r\n";
				// Created before StaerkeStueck and SubstanzUmrechnung, whose SuchtmittelNr columns
				// reference this key. Suchtmittel therefore has to exist by the time those
				// REFERENCES clauses are run.
				def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";      
				def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
				def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
				def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
				// SG2_Kz, ManuelleAnlage, Typ, Einheit and Bezeichnung are NOT NULL with no
				// default. An INSERT that leaves out any of them fails.
				def.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
				def.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
				def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
				def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
				def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
				def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
                // TimeStamp is SQL Server's rowversion. The server sets a new value on every
                // insert and update, the column cannot be written directly, and a table may have
                // only one such column.
                def.CommandCreate += "    LastChanged TimeStamp\r\n";
                def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region StaerkeStueck
				def = new DBDefinition();

				def.Name = "StaerkeStueck";

				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				// REFERENCES without a column list points to the primary key of Suchtmittel, which
				// is SuchtmittelNr. An insert with an unknown number is rejected, and with the
				// default NO ACTION rule a Suchtmittel row still in use here cannot be deleted.
				def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
				// The -- inside the string is a T-SQL line comment. Only the \r\n at the end of
				// this fragment stops it from commenting out every column that follows.
				def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
				def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    StueckZahl INTEGER,\r\n";
				def.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
				// StaerkeNr is NOT NULL with no default, so it must be supplied on every insert.
				// StueckZahl stays nullable even though HatStueckZahl defaults to 0.
				def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
				def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
				def.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
				def.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
				def.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
				def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
                // The rowversion column is the last in the list, so it carries no trailing comma.
                def.CommandCreate += "    LastChanged TimeStamp\r\n";
                def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region SubstanzUmrechnung
				def = new DBDefinition();

				def.Name = "SubstanzUmrechnung";

				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
				def.CommandCreate += "(\r\n";
				// The second table that depends on Suchtmittel. Like StaerkeStueck, it must come
				// after Suchtmittel in the list.
				def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
				def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
				// DECIMAL(10,3) keeps three decimals and at most seven digits before the point, so
				// the range is ±9999999.999. A value such as 1.2345 is rounded to 1.235 when
				// stored.
				def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
				def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
				def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
                def.CommandCreate += "    LastChanged TimeStamp\r\n";
                def.CommandCreate += ")\r\n";

                lstCreates.Add(def);
			#endregion

			#region Benutzer
				def = new DBDefinition();

				def.Name = "Benutzer";

				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Benutzer\r\n";
				def.CommandCreate += "(\r\n";
				// Benutzer is created before Abschluss, Beleg and Position, whose Sig_Erfasser and
				// Sig_Signator columns reference this key.
				def.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
				def.CommandCreate += "    Titel NVARCHAR(50),\r\n";
				def.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
				def.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
                def.CommandCreate += "    Salt NVARCHAR(200),\r\n";
                def.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
				// The permission bits from IstSuperUser through GeschaeftsPartner have no default,
				// so every insert must state them. Signieren and istDeaktiviert fall back to 0.
				def.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
				def.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
				def.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
				def.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
				def.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
				def.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
				def.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";                 
				// The getdate() default applies only when the INSERT omits the column. Because the
				// column is nullable, an explicit NULL is stored as NULL.
				def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
				def.CommandCreate += "    LastChanged timestamp\r\n";


				// The closing parenthesis follows LastChanged directly, since the two blank lines
				// above add nothing to the statement.
				def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region Kunde
				def = new DBDefinition();

				def.Name = "Kunde";

				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Kunde\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
				// CHAR(10) is fixed-length, so a shorter value is padded with spaces up to 10
				// characters when stored.
				def.CommandCreate += "    SVNr CHAR(10),\r\n";
				def.CommandCreate += "    Titel NVARCHAR(100),\r\n";
				def.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
				def.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
				def.CommandCreate += "    Name NVARCHAR(100),\r\n";
				def.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
				def.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
				def.CommandCreate += "    Ort NVARCHAR(80),\r\n";
				def.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
				def.CommandCreate += "    Mail NVARCHAR(50),\r\n";
				def.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
				def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    AltbestandKey INT,\r\n";
                def.CommandCreate += "    LastChanged TimeStamp\r\n";
                def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

        #region Lieferant
            // Created before Beleg, whose LieferantNr references this key. Only Name and
            // ManuelleAnlage must be supplied on insert; DD_Eigenpflege defaults to 1 and the
            // other flags default to 0.
            def = new DBDefinition();

            def.Name = "Lieferant";

            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Lieferant\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            def.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            def.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            def.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
				lstCreates.Add(def);
			#endregion

			#region Parameter
				// Every NOT NULL column in this table has a default, and all the other columns are
				// nullable or set by the server. An INSERT ... DEFAULT VALUES can therefore create
				// a complete row.
				def = new DBDefinition();

				def.Name = "Parameter";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Parameter\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
				def.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
				def.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
				def.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
				// LieferantNr is a plain integer with a default of 0 and no REFERENCES clause, so
				// the database does not check it against Lieferant.
				def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
				// This column is commented out, and its \r\n ends the comment. SignaturAutomatisch
				// on the next line is therefore still defined.
				def.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
				def.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
				def.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
                // The import-directory and web-service columns are all nullable nvarchar with no
                // default, so they stay NULL until written.
                def.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
                def.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
                def.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
                def.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
                def.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
                def.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
                def.CommandCreate += "    StammURL nvarchar(500),\r\n";
                def.CommandCreate += "    LastChanged TimeStamp\r\n";
                def.CommandCreate += ")\r\n";
				lstCreates.Add(def);
			#endregion

			#region Abschluss
				def = new DBDefinition();

				def.Name = "Abschluss";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Abschluss\r\n";
				def.CommandCreate += "(\r\n";
				// Abschluss comes after Benutzer because of the two Sig_ references. It must also
				// come before DokumentZuordnung, which references AbschlussNr.
				def.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
				def.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
				def.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
				// JournalNummerVon and JournalNummerBis are nullable, whereas JournalNummer and
				// AbschlussNummer must always be given.
				def.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
				def.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
				def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
				def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
				def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
				def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
				def.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
				def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
				// NVARCHAR(MAX) removes the fixed length limit that the other text columns have.
				def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
				def.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
                def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "    AltbestandKey INT,\r\n";
				def.CommandCreate += "    LastChanged timestamp\r\n";

				def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region AbschlussCheck
				def = new DBDefinition();

				def.Name = "AbschlussCheck";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
				def.CommandCreate += "(\r\n";
				// The table has one nullable BIT and no key, so nothing stops it from holding
				// several rows or none.
				def.CommandCreate += "  CanDo BIT\r\n";
				def.CommandCreate += ")\r\n";
				lstCreates.Add(def);
			#endregion

			#region Beleg
				def = new DBDefinition();

				def.Name = "Beleg";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Beleg\r\n";
				def.CommandCreate += "(\r\n";
				// Beleg comes after Kunde, Lieferant and Benutzer, which it references. It comes
				// before Position, BelegConf and DokumentZuordnung, which reference it.
				def.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    Datum DATE NOT NULL,\r\n";
				def.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
				def.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
				def.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
				def.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
				def.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
				def.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
				def.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
				def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
				def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
				def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
				def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
				// Korrigiert, KorrigiertVon and AnbruchZu reference this same table's BelegNr,
				// which is allowed inside a single CREATE TABLE. A Beleg that other rows point to
				// through these columns cannot be deleted while those rows remain.
				def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
				def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
				def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
				def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "    AltbestandKey INT,\r\n";
                def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
                def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
                
                // Index steps have no Name and only a CommandIndex. They are appended after the
                // CREATE TABLE step for Beleg, so the table already exists when they run in list
                // order.
                def = new DBDefinition();
				def.CommandIndex = "";
				// Looking up Belege by their AnbruchZu value can seek in this index and read
				// BelegNr from it, without touching the table rows.
				def.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
				lstCreates.Add(def);

				def = new DBDefinition();
				def.CommandIndex = "";
				// The key starts with Jahr, so filters on Jahr alone, or on Jahr and IstEBBeleg
				// together, can seek. A filter on IstEBBeleg alone cannot use the key order.
				def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
				lstCreates.Add(def);

				def = new DBDefinition();
				def.CommandIndex = "";
				// The key order is IstEBBeleg, then Sig_Signator, then Jahr. Seeks need the
				// leading columns in that order, and BelegNr is returned from the index.
				def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
				lstCreates.Add(def);

                def = new DBDefinition();
                def.CommandIndex = "";
                // The key is Jahr, with BelegNr and LastChanged included, so listing each Beleg of
                // a year with its rowversion needs only this index.
                def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
                lstCreates.Add(def);

                def = new DBDefinition();
                def.CommandIndex = "";
                // This is the reverse layout of the previous index: the key is BelegNr and it
                // carries Jahr and LastChanged. Fetching a single Beleg's year and rowversion
                // stays within the index.
                def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
                lstCreates.Add(def);

            #endregion

            #region Position
            def = new DBDefinition();

                def.Name = "Position";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Position\r\n";
				def.CommandCreate += "(\r\n";
				// Position is created after Beleg, StaerkeStueck and Benutzer, which its
				// REFERENCES clauses need.
				def.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
				def.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
				def.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
				// Menge must always be present, while LagerstandSG3 is declared NULL explicitly.
				// Both use DECIMAL(10,3) with a limit of ±9999999.999.
				def.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
				def.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
				def.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
				def.CommandCreate += "    StueckVoll INTEGER,\r\n";
				def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
				def.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
				def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
				def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
				def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
				def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
				// A self-reference to another Position row's PositionNr. A Position that other
				// rows point to through this column cannot be deleted while they remain.
				def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
				def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
                def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
				def.CommandCreate += ")\r\n";

				lstCreates.Add(def);

                def = new DBDefinition();
                def.CommandIndex = "";
                // The key is BelegNr then PositionNr, so all positions of one Beleg can be read
                // from this index in PositionNr order.
                def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
                lstCreates.Add(def);

                def = new DBDefinition();
                def.CommandIndex = "";
                // Menge is part of the key. A query that filters or groups by StaerkeStueckNr and
                // BelegNr and totals Menge can therefore be answered from the index alone.
                def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
                lstCreates.Add(def);

                def = new DBDefinition();
                def.CommandIndex = "";
                // The key BelegNr, LastChanged lets each Beleg's positions be read together with
                // their rowversion values.
                def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
                lstCreates.Add(def);

                def = new DBDefinition();
                def.CommandIndex = "";
                // Supports seeks by JournalNummer, which has no other index.
                def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
                lstCreates.Add(def);

                def = new DBDefinition();
                lstCreates.Add(def);

            #endregion

			#region BelegConf
				def = new DBDefinition();

				// BelegConf is created after Beleg and before BelegOrigPosition and
				// BelegConfPosition, which reference BelegConfNr.
				def.Name = "BelegConf";

				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE BelegConf\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				// BelegNr is nullable, so a row may exist that is not tied to any Beleg. A
				// non-null value must exist in Beleg.
				def.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
				// A line holding only whitespace and the line break adds nothing to the statement.
				def.CommandCreate += "\t\r\n";
				// Leaving BuchungsDatum out stores the current server time. An explicit NULL fails
				// because the column is NOT NULL.
				def.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
				def.CommandCreate += "\tConfDatum datetime,\r\n";
				def.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
				def.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
				def.CommandCreate += "\tAllPositionsOk BIT,\r\n";
				// UploadSystemId has no REFERENCES clause, so the database does not check it
				// against UploadSystem, which is created later in this list.
				def.CommandCreate += "\tUploadSystemId bigint,\r\n";
				def.CommandCreate += "\tUploadTries int,\r\n";
				def.CommandCreate += "\tFirstTry datetime,\r\n";
				def.CommandCreate += "\tLastTry datetime,\r\n";
				def.CommandCreate += "\tLastChanged timestamp\r\n";
				def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region BelegOrigPosition
				def = new DBDefinition();

				// This table and BelegConfPosition below have the same columns except for the name
				// of the key. Both reference BelegConf.
				def.Name = "BelegOrigPosition";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
				def.CommandCreate += "\t\r\n";
				def.CommandCreate += "\tOrigPosNr INT,\r\n";
				def.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
				// Menge is the only NOT NULL column besides the key, so every insert must supply
				// it.
				def.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
				def.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
				def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region BelegConfPosition
				def = new DBDefinition();

				def.Name = "BelegConfPosition";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "\tBelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
				def.CommandCreate += "\t\r\n";
				def.CommandCreate += "\tOrigPosNr INT,\r\n";
				def.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
				def.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
				def.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
				def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region Protokoll
				def = new DBDefinition();

				def.Name = "Protokoll";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Protokoll\r\n";
				def.CommandCreate += "(\r\n";
				// Protokoll must precede DokumentZuordnung, which references ProtokollNr.
				def.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
				def.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
				def.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
				def.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
				def.CommandCreate += "    Buchungsjahr INT,\r\n";
				def.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
				def.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
				def.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
				def.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
                def.CommandCreate += "    Typ INTEGER\r\n";
                def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion
			
			#region DokumentZuordnung
				def = new DBDefinition();

				def.Name = "DokumentZuordnung";

				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
				def.CommandCreate += "(\r\n";
				// BelegNr, ProtokollNr and AbschlussNr are all nullable references. The schema
				// allows any combination of them, including none, and only checks the values that
				// are present.
				def.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
				def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
				
                def.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
				def.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
				def.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
				def.CommandCreate += ")\r\n";

				lstCreates.Add(def);
			#endregion

			#region DokumentDBInfo
				// DokumentDBInfo is created before Dokument, which references its key.
				def = new DBDefinition();
				def.Name = "DokumentDBInfo";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				def.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
                def.CommandCreate += "    Jahr int NOT NULL,\r\n";
                def.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
                def.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
                // When an insert omits this column, the default 100 is stored.
                def.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
			#endregion
			
			#region Dokument
				def = new DBDefinition();

				def.Name = "Dokument";
				
				def.CommandCreate = "";
				def.CommandCreate += "CREATE TABLE Dokument\r\n";
				def.CommandCreate += "(\r\n";
				def.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
				// Requires DokumentZuordnung to exist already. DokumentdatenId below is a NOT NULL
				// integer without REFERENCES, so the database does not check it.
				def.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
                def.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
				def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
				def.CommandCreate += "    Seiten int NOT NULL,\r\n";
				def.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
				def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                // This column is commented out, and its \r\n ends the comment, so DokumentDBInfoNr
                // on the next line is still defined.
                def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
				def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
				def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
				def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
				
				def = new DBDefinition();
				def.CommandIndex = "";
				// CREATE INDEX without a type keyword is nonclustered in SQL Server. The key
				// DokumentZuordnungNr, DokumentNr returns the documents of one assignment in
				// DokumentNr order.
				def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
				def.CommandIndex += "(\r\n";
				def.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
				def.CommandIndex += "  DokumentNr ASC\r\n";
				def.CommandIndex += ")\r\n";
				lstCreates.Add(def);

                def = new DBDefinition();
                lstCreates.Add(def);
			#endregion

			#region TemporaryScan
                def = new DBDefinition();
                def.Name = "TemporaryScan";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
                def.CommandCreate += "(\r\n";
                // Only Rotation is NOT NULL apart from the key, and it defaults to 0. The three
                // varbinary(max) image columns have no size limit beyond the server's maximum.
                def.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
                def.CommandCreate += "\tSortOrderId int,\r\n";
                def.CommandCreate += "\tQueueId int,\r\n";
                // ClientAliveSystemId has no REFERENCES clause, so the database does not check it
                // against ClientAliveSystem.
                def.CommandCreate += "\tClientAliveSystemId bigint,\r\n";
				def.CommandCreate += "\tTyp nvarchar(10),\r\n";
				def.CommandCreate += "\tSVNr nvarchar(50),\r\n";
				def.CommandCreate += "\tRezeptNr nvarchar(50),\r\n";
				def.CommandCreate += "\tSGVignetteNr nvarchar(50),\r\n";
				def.CommandCreate += "\tNAR nvarchar(50),\r\n";
				def.CommandCreate += "\tHERNAR nvarchar(50),\r\n";
                def.CommandCreate += "\tRotation int NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "\tLastChanged timestamp,\r\n";
                def.CommandCreate += "\tImageBytes varbinary(max),\r\n";
                def.CommandCreate += "\tImageBytesLowRes varbinary(max),\r\n";
                def.CommandCreate += "\tImageBytesHighRes varbinary(max),\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
			#endregion
			
			#region TemporaryScanChangeset
                def = new DBDefinition();
                def.Name = "TemporaryScanChangeset";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
                def.CommandCreate += "(\r\n";
                // The key column has the same name as the table, as in ChangesetInformation.
                def.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
                def.CommandCreate += "\tChangeset bigint,\r\n";
                def.CommandCreate += "\tZeilen int\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
			#endregion
			
			#region TemporaryCheckDisable
                def = new DBDefinition();
                def.Name = "TemporaryCheckDisable";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
                def.CommandCreate += "(\r\n";
                // A single nullable int column with no key, so the table can hold any number of
                // rows.
                def.CommandCreate += "\tValue int\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
			#endregion
			
			#region TempLockTable
                def = new DBDefinition();
                def.Name = "TempLockTable(Id";
				
				def.CommandCreate = "";
                // The whole definition, including its single column, is built from one fragment.
                def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
				
				lstCreates.Add(def);
			#endregion
			
			#region Umbuchungen
                def = new DBDefinition();
                def.Name = "UmbuchungTransaction";
				
				def.CommandCreate = "";
                // UmbuchungTransaction is created before the PosUmbuchungen tables. Their TransId
                // columns carry no REFERENCES clause, though, so the database does not enforce the
                // link.
                def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
                def.CommandCreate += "(\r\n";
                def.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                def.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
                // A new transaction row can be created from Beschreibung alone: Rueckgaengig
                // defaults to 0 and Datum to the current server time.
                def.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
				
                def = new DBDefinition();
                def.Name = "PosUmbuchungen";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
                def.CommandCreate += "(\r\n";
                def.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                def.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
                def.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
                def.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
                def.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
                def.CommandCreate += "\tPositionNr int NOT NULL,\r\n";
                def.CommandCreate += "\tIstEBBeleg bit NOT NULL,\r\n";
                def.CommandCreate += "\tMenge decimal(10,3),\r\n";
                def.CommandCreate += "\tTransId int NOT NULL\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
				
                def = new DBDefinition();
                def.Name = "PosUmbuchungenEB";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
                def.CommandCreate += "(\r\n";
                // Sum, old and new values sit side by side in each row. The position numbers and
                // quantities are nullable, while the Suchtmittel, StaerkeStueck and TransId
                // columns are required.
                def.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                def.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
                def.CommandCreate += "\tJahr int NOT NULL,\r\n";
                def.CommandCreate += "\tSumMenge decimal(10,3),\r\n";
                def.CommandCreate += "\tOldPosNr int,\r\n";
                def.CommandCreate += "\tOldMenge decimal(10,3),\r\n";
                def.CommandCreate += "\tNewPosNr int,\r\n";
                def.CommandCreate += "\tNewMenge decimal(10,3),\r\n";
                def.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
                def.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
                def.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
                def.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
                def.CommandCreate += "\tTransId int NOT NULL\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
				
                def = new DBDefinition();
                def.Name = "UmbuchungOrigData";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
                def.CommandCreate += "(\r\n";
                // XMLInformation is nvarchar(max) and nullable. DataType, OldId and TransId must
                // always be given.
                def.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                def.CommandCreate += "\tDataType int NOT NULL,\r\n";
                def.CommandCreate += "\tOldId int NOT NULL,\r\n";
                def.CommandCreate += "\tTransId int NOT NULL,\r\n";
                def.CommandCreate += "\tXMLInformationDDVersion int,\r\n";
                def.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
				
                def = new DBDefinition();
                def.Name = "PosUmbuchungenLieferant";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
                def.CommandCreate += "(\r\n";
                // The key has the same name as the key in PosUmbuchungen, but each table keeps its
                // own identity counter that starts at 1.
                def.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                def.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
                def.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
                def.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
                def.CommandCreate += "\tTransId int NOT NULL\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion
			
			#region PZNBarcode
                def = new DBDefinition();
                def.Name = "PZNBarcode";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
                def.CommandCreate += "(\r\n";
                def.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // PZN, EAN and LastChanged are all NOT NULL, so a barcode row needs both codes.
                // The rowversion column is filled by the server.
                def.CommandCreate += "\tPZN nvarchar(7) NOT NULL,\r\n";
                def.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
                def.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion
			
			#region DatendienstInfo
                def = new DBDefinition();
                def.Name = "DatendienstInfo";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
                def.CommandCreate += "(\r\n";
                def.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                def.CommandCreate += "\tTyp int NOT NULL,\r\n";
                def.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
                def.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
                // Einspieldatum defaults to the current server time. Typ, Datum, Quelle and
                // Success must be supplied.
                def.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
                def.CommandCreate += "\tQuelle int NOT NULL,\r\n";
                def.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
                def.CommandCreate += "\tStatus nvarchar(100)\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion
			
			#region UploadSystem
                def = new DBDefinition();
                def.Name = "UploadSystem";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
                def.CommandCreate += "(\r\n";
                // A bigint identity counts up from 1 like the int keys, but with a far larger
                // range before it overflows.
                def.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
                def.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
                def.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
                def.CommandCreate += "\tThreadId nvarchar(50),\r\n";
                def.CommandCreate += "\tNode nvarchar(25),\r\n";
                // DeleteFlag defaults to 0, so a new row only needs the two thread times.
                def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion
			
			#region ClientAliveSystem
                def = new DBDefinition();
                def.Name = "ClientAliveSystem";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
                def.CommandCreate += "(\r\n";
                // Has the same layout as UploadSystem, plus a Scan flag that defaults to 0.
                // TemporaryScan.ClientAliveSystemId holds these key values without a declared
                // link.
                def.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
                def.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
                def.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
                def.CommandCreate += "\tClientName nvarchar(50),\r\n";
                def.CommandCreate += "\tNode nvarchar(25),\r\n";
                def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion
			
			#region UpdateInfo
                def = new DBDefinition();
                def.Name = "UpdateInfo";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
                def.CommandCreate += "(\r\n";
                def.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                def.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
                def.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
                // char(1) is fixed-length, so Typ always holds exactly one character, padded with
                // a space if empty text is stored.
                def.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
                def.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
                def.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion
			
			#region LoginInfo
                def = new DBDefinition();
                def.Name = "LoginInfo";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
                def.CommandCreate += "(\r\n";
                def.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // UserId is nullable and has no REFERENCES clause, so a value here is not checked
                // against Benutzer.
                def.CommandCreate += "\tUserId int,\r\n";
                def.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion

			#region DownloadInfo
                def = new DBDefinition();
                def.Name = "DownloadInfo";
				
				def.CommandCreate = "";
                def.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
                def.CommandCreate += "(\r\n";
                def.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // Apart from ResultText, every column here is required. CheckedTime has no
                // default, so each insert must supply it.
                def.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
                def.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
                def.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
                def.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
                def.CommandCreate += "\tResultText nvarchar(255)\r\n";
                def.CommandCreate += ")\r\n";
				
				lstCreates.Add(def);
            #endregion					
        }
    }

}
