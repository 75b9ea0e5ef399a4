/*
 * Builds the schema for database version 26 as an ordered list of DBDefinition entries instead of
 * running any SQL itself. InitTables appends to the inherited lstCreates list. Each entry carries
 * a table name with a CREATE TABLE script, an index script, or an update statement. The version
 * table comes first, followed by a delete and an insert that reset its contents to 26. The
 * remaining entries are ordered so that every table named in a REFERENCES clause is added before
 * the table that refers to it, and each index comes after its table, because SQL Server rejects a
 * foreign key or index on a table that does not exist yet.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion026 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members

        /// <summary>
        /// Fills lstCreates and returns nothing. Each block creates a new DBDefinition, sets a Name
        /// together with CommandCreate, or else sets only CommandIndex or CommandUpdate, and adds
        /// the entry. The scripts are built by concatenating pieces that each end in \r\n, so every
        /// column lands on its own line of the final statement. Nothing here clears lstCreates or
        /// checks it for entries that are already there.
        /// </summary>
        public void InitTables()
        {
            // One variable is reused for every entry. Each block assigns a new DBDefinition before
            // setting fields, so a later block never changes an entry that was already added.
            DBDefinition def = null;
            #region std tables
            // Holds the schema version. IDENTITY(1,1) numbers rows from 1 upward. Versionsnummer
            // is NOT NULL, so an insert that leaves it out fails.
            def = new DBDefinition();
            def.Name = "DBVersion";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DBVersion\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // This entry sets only CommandUpdate and no Name, so it is a plain statement rather
            // than a table. Removing every DBVersion row first means that, when run in list order,
            // the following insert leaves exactly one row.
            def = new DBDefinition();
            def.CommandUpdate = "";
            def.CommandUpdate += "DELETE FROM DBVersion\r\n";
            this.lstCreates.Add(def);

            // The literal 26 is an integer in SQL. SQL Server converts it implicitly for the
            // VARCHAR column, so the stored Versionsnummer is the text 26. The number is a
            // separate string literal joined into the statement, so a new version means editing
            // this line and the class together.
            def = new DBDefinition();
            def.CommandUpdate = "";
            def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (" + "26" + ") \r\n";
            this.lstCreates.Add(def);


            // The identity column has the same name as the table. All other columns are nullable.
            // The two bigint columns have the same 8-byte width as the timestamp columns used in
            // the tables below.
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
            this.lstCreates.Add(def);


            // Both flags are NOT NULL with DEFAULT 0, so a row inserted with defaults only has
            // both flags cleared.
            def = new DBDefinition();
            def.Name = "UebungsInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // StaerkeStueck and SubstanzUmrechnung reference this table, so it is added before
            // them. Bezeichnung, Typ, SG2_Kz, Einheit and ManuelleAnlage are NOT NULL without a
            // default and must be given on every insert. Among the other flags, DD_Eigenpflege
            // defaults to 1 and the rest default to 0.
            def = new DBDefinition();
            def.Name = "Suchtmittel";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n"; //ZusammenGesetzterName
            def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";  //TXT_STAERKE
            def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";//TXT_TYP  if Zubereitung, dan Saft oder Tropfen oder Zäpfchen, sonst SchTm
            def.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n"; //SG2=Nein, SG3=Ja
            def.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";  //für Flunitrazepam; Sonderstatus;
            def.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";  //TXT_EINHEIT
            def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // In SQL Server, timestamp is a rowversion. The server sets it on every insert and
            // update, it cannot be written directly, and a table can have only one. Comparing the
            // stored value with a fresh read shows whether a row changed in between.
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);


            // REFERENCES Suchtmittel has no column list, so it binds to that table's primary key,
            // SuchtmittelNr. StaerkeNr is NOT NULL without a default. HatStueckZahl, IstAktiv,
            // IstNurAnbruch and IstBestellbar all default to 0.
            def = new DBDefinition();
            def.Name = "StaerkeStueck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // Text after -- inside the script is an SQL comment that runs to the end of the line.
            // The \r\n closing this piece ends that comment, so the next column is still parsed.
            // Without the line break, the rest of the statement would be commented out.
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n"; //TXT_NAME
            def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n"; //IstStueck
            def.CommandCreate += "    StueckZahl INTEGER,\r\n";  //BenStaerke
            def.CommandCreate += "    Staerke NVARCHAR(50),\r\n"; //BenStaerkeProStueck
            def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n"; //UNR2_STAERKE
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            def.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            def.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);


            // Also tied to Suchtmittel through its primary key. Mengeninhalt is DECIMAL(10,3): ten
            // digits in total with three after the point. The largest value is therefore
            // 9999999.999, and a value such as 1.2345 is rounded to 1.235 on storage.
            def = new DBDefinition();
            def.Name = "SubstanzUmrechnung";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n"; //UPD durch SP + TXT_Name
            def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Abschluss, Beleg, Position and DokumentZuordnung all reference this table, so it
            // comes before all of them. BenutzerName is VARCHAR, not NVARCHAR, so it stores
            // non-Unicode text in the column's code page. The permission flags from IstSuperUser
            // through GeschaeftsPartner have no default and must be set on insert. AngelegtAm
            // defaults to getdate(), the server's local time at insert.
            def = new DBDefinition();
            def.Name = "Benutzer";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Benutzer\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            def.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            def.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            def.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            def.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            def.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            def.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            def.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            def.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            def.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            def.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            def.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            def.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            def.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            def.CommandCreate += "    LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Beleg.KundeNr references this table. SVNr is CHAR(10), a fixed-length column that
            // SQL Server pads with spaces to ten characters, unlike the NVARCHAR columns around
            // it. Only istDeaktiviert is NOT NULL, with default 0. Every other data column may be
            // null.
            def = new DBDefinition();
            def.Name = "Kunde";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Kunde\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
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
            this.lstCreates.Add(def);

            // Beleg.LieferantNr references this table. Name and ManuelleAnlage are required.
            // DD_Eigenpflege defaults to 1 and DD_Exportiert to 0, the same pair of flags as in
            // Suchtmittel.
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
            this.lstCreates.Add(def);

            // Almost every column is NOT NULL with a default, so an insert can leave those columns
            // out. The nullable ones are the free-text settings: Lizenz, the import paths, the web
            // service values, StammURL and the Sicherungsstrecke path and credentials. LieferantNr
            // has no REFERENCES clause, so its default 0 does not have to match any Lieferant row.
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
            def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            def.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            def.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            def.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            def.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            def.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            def.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            def.CommandCreate += "    StammURL nvarchar(500),\r\n";
            def.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
            def.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            def.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            def.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            def.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            def.CommandCreate += "    LagerstandsAnzeigeAuswahl INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    SuchtmittelauswahlSortierung INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    SuchtmittelauswahlDeaktivierte INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Every column except the key is NOT NULL and none has a default, so each row must
            // supply DBName, both paths, CopyWhen and CopyStatus. The table has no LastChanged
            // column and no foreign keys.
            def = new DBDefinition();
            def.Name = "SicherungsstreckeHistory";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            def.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            def.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            def.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            def.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Sig_Erfasser and Sig_Signator both reference Benutzer and are nullable, like their
            // _Datum columns, so a row may have no signer recorded. JournalNummer is required,
            // while JournalNummerVon and JournalNummerBis may be null.
            def = new DBDefinition();
            def.Name = "Abschluss";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Abschluss\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            def.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            def.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);





            // A single nullable BIT column with no key, so nothing limits the table to one row.
            def = new DBDefinition();
            def.Name = "AbschlussCheck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  CanDo BIT\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Must follow Kunde, Lieferant and Benutzer, because its foreign keys name them.
            // Korrigiert, KorrigiertVon and AnbruchZu reference Beleg itself. SQL Server accepts a
            // self-reference inside the same CREATE TABLE, and each of these columns may be null
            // when no link exists. Datum and ErfassungsDatum are DATE and hold no time of day,
            // unlike the DATETIME signature columns.
            def = new DBDefinition();
            def.Name = "Beleg";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Beleg\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            def.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            def.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            def.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            def.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n"; //* redundant
            def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n"; //redundant
            def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);


            // Index entries set only CommandIndex and no Name. They come after the Beleg
            // definition because CREATE INDEX fails on a table that does not exist yet. INCLUDE
            // stores BelegNr at the leaf level, so a lookup by AnbruchZu that needs only BelegNr
            // is answered from the index alone.
            def = new DBDefinition();
            def.CommandIndex = "";
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // The keys are Jahr and then IstEBBeleg. A seek therefore works on Jahr alone or on
            // both columns, but not on IstEBBeleg alone. BelegNr and Datum are carried as included
            // columns.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // IstEBBeleg is the leading key, followed by Sig_Signator and then Jahr. The index
            // serves filters that start with IstEBBeleg, but a query on Jahr alone cannot seek it.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on Jahr only, and it covers BelegNr and LastChanged. Reading the rowversions
            // of one year's documents therefore needs no lookup into the table.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Covers the same three columns as the previous index but is keyed on BelegNr. Going
            // from a document number to its Jahr and rowversion is answered from this index.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            this.lstCreates.Add(def);




            // Requires Beleg, StaerkeStueck and Benutzer to exist first. BelegNr is NOT NULL, so
            // every position belongs to a Beleg, while StaerkeStueckNr may be null. AnbruchZu
            // points back into Position itself. Menge and LagerstandSG3 are DECIMAL(10,3), so 12.5
            // is stored as 12.500 and the range ends at 9999999.999. Storniert has no default and
            // must be given on insert.
            def = new DBDefinition();
            def.Name = "Position";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Position\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            def.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER REFERENCES StaerkeStueck,\r\n";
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
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on BelegNr and then PositionNr, so the positions of one Beleg are found by a
            // seek and come back in PositionNr order.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // All three columns are keys, so a query that filters on StaerkeStueckNr and reads
            // BelegNr and Menge is covered without touching the table.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Pairs BelegNr with LastChanged, so the rowversions of one Beleg's positions can be
            // read from the index.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Supports lookups by JournalNummer. No constraint in this schema makes that column
            // unique.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            this.lstCreates.Add(def);



            // References Beleg and is itself referenced by BelegOrigPosition and
            // BelegConfPosition, which follow it. BuchungsDatum defaults to getdate() and
            // ConfStatus to 0. UploadSystemId is a bigint, like the key of UploadSystem, but has
            // no REFERENCES clause, so the database does not check its value.
            def = new DBDefinition();
            def.Name = "BelegConf";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegConf\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
            def.CommandCreate += "	\r\n";
            def.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
            def.CommandCreate += "	ConfDatum datetime,\r\n";
            def.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
            def.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
            def.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
            def.CommandCreate += "	AllPositionsOk BIT,\r\n";
            def.CommandCreate += "	UploadSystemId bigint,\r\n";
            def.CommandCreate += "	UploadTries int,\r\n";
            def.CommandCreate += "	FirstTry datetime,\r\n";
            def.CommandCreate += "	LastTry datetime,\r\n";
            def.CommandCreate += "	LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);


            // Hangs off BelegConf through a nullable foreign key. Menge is required and uses
            // DECIMAL(10,3), the same as in Position.
            def = new DBDefinition();
            def.Name = "BelegOrigPosition";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            def.CommandCreate += "	\r\n";
            def.CommandCreate += "	OrigPosNr INT,\r\n";
            def.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            def.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Has exactly the same column layout as BelegOrigPosition. A change made to one
            // table's script does not carry over to the other.
            def = new DBDefinition();
            def.Name = "BelegConfPosition";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            def.CommandCreate += "	\r\n";
            def.CommandCreate += "	OrigPosNr INT,\r\n";
            def.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            def.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);


            // DokumentZuordnung.ProtokollNr references this table, so it is created before it.
            // Only Zeitpunkt is required. The year and Max columns are nullable INTs, and the
            // table has no LastChanged column.
            def = new DBDefinition();
            def.Name = "Protokoll";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Protokoll\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    Node NVARCHAR(16),\r\n";
            def.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            def.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            def.CommandCreate += "    Buchungsjahr INT,\r\n";
            def.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            def.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            def.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            def.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            def.CommandCreate += "    Typ INTEGER\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // BelegNr, ProtokollNr, AbschlussNr and BenutzerNr are all nullable foreign keys. No
            // constraint requires exactly one of them to be set. The table must come after Beleg,
            // Protokoll, Abschluss and Benutzer, and before Dokument, which references it.
            def = new DBDefinition();
            def.Name = "DokumentZuordnung";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            def.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            def.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
            def.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Dokument.DokumentDBInfoNr references this table. DBGuid is a required
            // uniqueidentifier without a uniqueness constraint. DBVersion is set to 100 when an
            // insert leaves it out.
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
            def.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // DokumentZuordnungNr and DokumentDBInfoNr are both NOT NULL foreign keys, so a
            // Dokument row cannot be stored until its DokumentZuordnung and DokumentDBInfo rows
            // exist. DokumentdatenId is a required INT without a REFERENCES clause. Rotation,
            // SortIndex and the flags default to 0.
            def = new DBDefinition();
            def.Name = "Dokument";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Dokument\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            def.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n"; //PDF, BMP, JPG, TIF
            def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Seiten int NOT NULL,\r\n";
            def.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);


            // Written over several lines like a table script. CREATE INDEX without NONCLUSTERED
            // still builds a nonclustered index, because the primary key already holds the
            // clustered one. Keying on DokumentZuordnungNr and then DokumentNr returns one
            // DokumentZuordnung's documents in DokumentNr order.
            def = new DBDefinition();
            def.CommandIndex = "";
            def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            def.CommandIndex += "(\r\n";
            def.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            def.CommandIndex += "  DokumentNr ASC\r\n";
            def.CommandIndex += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            this.lstCreates.Add(def);




            // Stores image data directly in three varbinary(max) columns, each of which can hold
            // up to 2 GB. QueueId and ClientAliveSystemId have no REFERENCES clause, so no
            // constraint ties the rows to ClientAliveSystem. Rotation defaults to 0, and every
            // other data column is nullable.
            def = new DBDefinition();
            def.Name = "TemporaryScan";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "	SortOrderId int,\r\n";
            def.CommandCreate += "	QueueId int,\r\n";
            def.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
            def.CommandCreate += "	Typ nvarchar(10),\r\n";
            def.CommandCreate += "	SVNr nvarchar(50),\r\n";
            def.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
            def.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
            def.CommandCreate += "	NAR nvarchar(50),\r\n";
            def.CommandCreate += "	HERNAR nvarchar(50),\r\n";
            def.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	LastChanged timestamp,\r\n";
            def.CommandCreate += "	ImageBytes varbinary(max),\r\n";
            def.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
            def.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Like ChangesetInformation, the identity column has the table's name. Changeset is a
            // bigint and Zeilen an int, and both are nullable.
            def = new DBDefinition();
            def.Name = "TemporaryScanChangeset";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	Changeset bigint,\r\n";
            def.CommandCreate += "	Zeilen int\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // One nullable int column with no key.
            def = new DBDefinition();
            def.Name = "TemporaryCheckDisable";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	Value int\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TempLockTable(Id";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            this.lstCreates.Add(def);


            // Datum defaults to getdate() and Rueckgaengig to 0, and Beschreibung is nullable, so
            // a row can be inserted with default values only.
            def = new DBDefinition();
            def.Name = "UmbuchungTransaction";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
            def.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // TransId, PositionNr and the old and new Suchtmittel and StaerkeStueck numbers are
            // plain ints without REFERENCES. The rows are linked to UmbuchungTransaction and to
            // the master tables by value only, so deleting one of those rows is not blocked here.
            def = new DBDefinition();
            def.Name = "PosUmbuchungen";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	PositionNr int NOT NULL,\r\n";
            def.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
            def.CommandCreate += "	Menge decimal(10,3),\r\n";
            def.CommandCreate += "	TransId int NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // As in PosUmbuchungen, every link is an unchecked int. The old and new position
            // numbers and quantities are nullable, while the Suchtmittel and StaerkeStueck pairs
            // and TransId are required. The quantities use DECIMAL(10,3), the same type as
            // Position.Menge.
            def = new DBDefinition();
            def.Name = "PosUmbuchungenEB";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            def.CommandCreate += "	Jahr int NOT NULL,\r\n";
            def.CommandCreate += "	SumMenge decimal(10,3),\r\n";
            def.CommandCreate += "	OldPosNr int,\r\n";
            def.CommandCreate += "	OldMenge decimal(10,3),\r\n";
            def.CommandCreate += "	NewPosNr int,\r\n";
            def.CommandCreate += "	NewMenge decimal(10,3),\r\n";
            def.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "	TransId int NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);


            // XMLInformation is nvarchar(max), not the xml type, so SQL Server stores it as text
            // without checking that it is well-formed. DataType, OldId and TransId are required
            // ints with no foreign keys.
            def = new DBDefinition();
            def.Name = "UmbuchungOrigData";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	DataType int NOT NULL,\r\n";
            def.CommandCreate += "	OldId int NOT NULL,\r\n";
            def.CommandCreate += "	TransId int NOT NULL,\r\n";
            def.CommandCreate += "	XMLInformationDDVersion int,\r\n";
            def.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Its identity column has the name PosUmbuchungId, the same as the key of
            // PosUmbuchungen, but the two tables number their rows independently. OldLieferantId
            // and NewLieferantId are not checked against Lieferant.
            def = new DBDefinition();
            def.Name = "PosUmbuchungenLieferant";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            def.CommandCreate += "	TransId int NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // PZN and EAN are required, but no unique constraint stops the same PZN or EAN from
            // appearing twice. Declaring the timestamp NOT NULL changes nothing, because the
            // server always fills that column.
            def = new DBDefinition();
            def.Name = "PZNBarcode";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	PZN nvarchar(7) NOT NULL,\r\n";
            def.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
            def.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Einspieldatum defaults to getdate(). Typ, Datum, Quelle and Success are required and
            // have no defaults.
            def = new DBDefinition();
            def.Name = "DatendienstInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	Typ int NOT NULL,\r\n";
            def.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            def.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            def.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            def.CommandCreate += "	Quelle int NOT NULL,\r\n";
            def.CommandCreate += "	Success bit NOT NULL,\r\n";
            def.CommandCreate += "	Status nvarchar(100)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // UploadSystemId is a bigint identity, the same type stored in
            // BelegConf.UploadSystemId. ThreadStart and ThreadLastAlive are required, and
            // DeleteFlag defaults to 0.
            def = new DBDefinition();
            def.Name = "UploadSystem";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
            def.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "	ThreadId nvarchar(50),\r\n";
            def.CommandCreate += "	Node nvarchar(25),\r\n";
            def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Has the same shape as UploadSystem, with Client columns and an added Scan flag that
            // defaults to 0. Its bigint key matches the type of TemporaryScan.ClientAliveSystemId.
            def = new DBDefinition();
            def.Name = "ClientAliveSystem";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
            def.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "	ClientName nvarchar(50),\r\n";
            def.CommandCreate += "	Node nvarchar(25),\r\n";
            def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Typ is char(1), a single fixed character. FileSize is bigint, so sizes above the int
            // range of about 2 GB fit.
            def = new DBDefinition();
            def.Name = "UpdateInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            def.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            def.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            def.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
            def.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // UserId is a nullable int with no REFERENCES clause to Benutzer. LastLoginTime is
            // required.
            def = new DBDefinition();
            def.Name = "LoginInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	UserId int,\r\n";
            def.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // Repeats the Typ, FileSize and LastModifiedDate columns of UpdateInfo and adds the
            // required CheckedTime and an optional ResultText.
            def = new DBDefinition();
            def.Name = "DownloadInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            def.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            def.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            def.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
            def.CommandCreate += "	ResultText nvarchar(255)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            // FromNr and ToNr are required bigints. No constraint checks that FromNr is not
            // greater than ToNr.
            def = new DBDefinition();
            def.Name = "GestohlenInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "	GestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "	FromNr bigint NOT NULL,\r\n";
            def.CommandCreate += "	ToNr bigint NOT NULL,\r\n";
            def.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);
            #endregion
        }
        #endregion
    }
}
