/*
 * Builds the database schema for version 19 as an ordered list of SQL Server command texts held in
 * lstCreates. InitTables creates a DBDefinition for each step and sets a Name and a command on
 * most of them: CommandCreate for a CREATE TABLE, CommandIndex for a CREATE INDEX, or
 * CommandUpdate for the DELETE and INSERT on DBVersion. It then appends each entry to the list. No
 * SQL runs here; the method only assembles the text. The list order matters: referenced tables
 * come before the tables whose REFERENCES clauses name them, and each index follows the table it
 * is built on.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion019 : DBVersionBase ,IDBVersionInit 
    {

        #region IDBVersionInit Member

        /// <summary>
        /// Fills lstCreates in a fixed order: first the version table and its two row statements,
        /// then each table followed by its indexes. A table is always added before any table whose
        /// REFERENCES clause names it, because SQL Server rejects a foreign key to a table that
        /// does not exist yet. For example, Suchtmittel precedes StaerkeStueck, and Beleg,
        /// StaerkeStueck and Benutzer precede Position. Nothing here clears the list, so a second
        /// call appends a second full set of entries.
        /// </summary>
        public void InitTables()
        {
            // One variable is reused for every entry. DBDefinition is a reference type (it can
            // start as null) and Add stores that reference. Each block must therefore begin with
            // new DBDefinition(); otherwise setting fields would overwrite the entry already in
            // the list.
            DBDefinition def=null;
           


            // The version table is added first so that the DELETE and INSERT entries right after
            // it find the table in place.
            def = new DBDefinition();
            def.Name = "DBVersion";
            // Each command is built line by line with CRLF endings, so the SQL text keeps one
            // column per line. Starting from an empty string makes every += append to a non-null
            // value.
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DBVersion\r\n";
            def.CommandCreate += "(\r\n";
            // IDENTITY(1,1) numbers rows from 1 in steps of 1. A DELETE does not reset the
            // counter, so a row inserted after the table held row 1 and was emptied gets
            // DBVersionId 2.
            def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += ")\r\n";
            // Add appends, so the list keeps the order in which the blocks appear in this method.
            lstCreates.Add(def);

            def = new DBDefinition();
            // This entry carries only CommandUpdate and no Name. It empties DBVersion so that the
            // INSERT after it leaves exactly one row.
            def.CommandUpdate = "";
            def.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandUpdate = "";
            // The value 19 matches this class's version. It is an integer literal going into a
            // VARCHAR column, so SQL Server converts it implicitly and stores the text 19.
            def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (19)\r\n";
            lstCreates.Add(def);

          
            def = new DBDefinition();
            def.Name = "ChangesetInformation";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            def.CommandCreate += "(\r\n";
            // The key column has the same name as the table. PosLastChanged and BelegLastChanged
            // are bigint, an 8-byte type the same size as the timestamp values in
            // Beleg.LastChanged and Position.LastChanged, so such a value converts into them
            // without loss.
            def.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "    Jahr INT,\r\n";
            def.CommandCreate += "    PosLastChanged bigint,\r\n";
            def.CommandCreate += "    BelegLastChanged bigint,\r\n";
            def.CommandCreate += "    PositionsCount int\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UebungsInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Both flags are NOT NULL with DEFAULT 0, so an INSERT that omits them stores false
            // instead of failing.
            def.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Suchtmittel";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // Typ, SG2_Kz, Einheit, ManuelleAnlage and Bezeichnung are NOT NULL without a default,
            // so every INSERT into Suchtmittel must supply them. The DD_ and Ist flags fall back
            // to their defaults. TINYINT limits Typ to the range 0 through 255.
            def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            def.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            def.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // A timestamp column is SQL Server's rowversion. The server sets it on every insert
            // and update, it cannot be written directly, and a table may hold only one such
            // column. Every LastChanged column in this list uses this type.
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

          
            

            def = new DBDefinition();
            def.Name = "StaerkeStueck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES without a column list points at the named table's primary key, here
            // Suchtmittel.SuchtmittelNr. An insert with a SuchtmittelNr that has no matching row
            // fails, and a Suchtmittel row that is still referenced cannot be deleted.
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The text after -- is an SQL comment that ends at the \r\n appended on the same line.
            // Without that line break, the comment would swallow the rest of the statement. The
            // same holds for the comments on IstAktiv and IstNurAnbruch below.
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    StueckZahl INTEGER,\r\n";
            def.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL with no default while Staerke is nullable, so every insert
            // must give StaerkeNr even when Staerke stays empty.
            def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            def.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            def.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "SubstanzUmrechnung";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) holds 10 digits, 3 of them after the decimal point, so values reach
            // 9999999.999. A value of 2.5 is stored as 2.500, and a fourth decimal place is
            // rounded away.
            def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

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
            // IstSuperUser and the five flags from Buchen to GeschaeftsPartner are NOT NULL with
            // no default, so every INSERT must set them. Only Signieren and istDeaktiviert fall
            // back to 0.
            def.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            def.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            def.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            def.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            def.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            def.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            def.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() fills AngelegtAm with the database server's local date and time only when
            // the INSERT omits the column. An explicit NULL is stored as NULL, because the column
            // allows it.
            def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            def.CommandCreate += "    LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Kunde";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Kunde\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed length: shorter values are padded with trailing spaces, so a
            // 9-character value comes back with one space appended.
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


            def = new DBDefinition();
            def.Name = "Lieferant";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Lieferant\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Name and ManuelleAnlage are the only NOT NULL columns here without a default, so an
            // INSERT into Lieferant must supply both. The DD_ flags and istDeaktiviert fall back
            // to their defaults.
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

            def = new DBDefinition();
            def.Name = "Parameter";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Parameter\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Every column from Name to BemerkungAktiv, plus the signature, archive and Anbruch
            // columns, is NOT NULL with a default, and the rest are nullable. An INSERT with
            // DEFAULT VALUES therefore succeeds.
            def.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The leading -- turns this whole line into an SQL comment, so Parameter gets no
            // Signatur column. The comment ends at \r\n, so SignaturAutomatisch on the next line
            // is still created.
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
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Abschluss";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Abschluss\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Jahr, both dates, AbschlussNummer, JournalNummer, Status and Typ are required on
            // every insert. JournalNummerVon and JournalNummerBis may stay NULL.
            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            def.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // Both signature columns reference Benutzer.BenutzerNr and are nullable, so an
            // Abschluss row can exist before any user is stored in them. A Benutzer row named in
            // either column cannot be deleted.
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            def.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) holds text up to 2 GB per value, so these remarks have no practical
            // length limit, unlike the fixed NVARCHAR sizes elsewhere.
            def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "AbschlussCheck";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            def.CommandCreate += "(\r\n";
            // AbschlussCheck has one nullable BIT column and no key, so it can hold any number of
            // rows, including duplicates and NULLs.
            def.CommandCreate += "  CanDo BIT\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);


            def = new DBDefinition();
            def.Name = "Beleg";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Beleg\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE and keep no time of day, while the Sig_ date
            // columns are datetime and do.
            def.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            def.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable foreign keys, so a row may name a Kunde, a
            // Lieferant, both or neither. The database does not require exactly one.
            def.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            def.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            def.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            def.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu point back at Beleg itself. A self-reference
            // is allowed inside the same CREATE TABLE, and any BelegNr stored in these columns
            // must already exist in Beleg.
            def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // The key is AnbruchZu, so finding the rows whose AnbruchZu equals a given BelegNr can
            // seek instead of scanning Beleg. Because BelegNr is in the INCLUDE list, a query
            // returning only BelegNr reads the index alone.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // With the key (Jahr, IstEBBeleg), a filter on Jahr alone or on both columns can seek.
            // A filter on IstEBBeleg alone cannot use the key order, because Jahr leads. BelegNr
            // and Datum ride along in the leaf rows.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(def);

          

            def = new DBDefinition();
            def.CommandIndex = "";
            // With the key order IstEBBeleg, Sig_Signator, Jahr, a filter such as IstEBBeleg = 1
            // AND Sig_Signator = 3 seeks straight to the matching rows and reads their Jahr in
            // sorted order.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on Jahr with BelegNr and LastChanged included, so listing BelegNr and
            // LastChanged for every row of one Jahr needs only this index.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on BelegNr alone, so a lookup by BelegNr that needs only Jahr and LastChanged
            // stays in this narrow index instead of reading the full Beleg row.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Position";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Position\r\n";
            def.CommandCreate += "(\r\n";
            // JournalNummer, BelegNr, PositionsNummer, StaerkeStueckNr, Menge and Storniert are
            // NOT NULL without defaults and must be given on every insert. BelegNr and
            // StaerkeStueckNr must also match existing rows in Beleg and StaerkeStueck.
            def.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            def.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            def.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            // LagerstandSG3 shares the DECIMAL(10,3) range of Menge. Writing NULL explicitly has
            // the same effect as leaving it out.
            def.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            def.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            def.CommandCreate += "    StueckVoll INTEGER,\r\n";
            def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            def.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // AnbruchZu refers to another Position row of this same table, like the AnbruchZu
            // column on Beleg does for Beleg rows.
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on (BelegNr, PositionNr), so the positions of one Beleg can be read in
            // PositionNr order through a seek on BelegNr.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(def);   

            def = new DBDefinition();
            def.CommandIndex = "";
            // Menge is part of the key, so a query that filters or groups by StaerkeStueckNr and
            // BelegNr and sums Menge can be answered from this index without touching the table
            // rows.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(def);

         

            def = new DBDefinition();
            def.CommandIndex = "";
            // Keyed on (BelegNr, LastChanged): rows of one Beleg come out ordered by LastChanged,
            // and a range on LastChanged within one BelegNr can seek.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // Single-column index so that lookups by JournalNummer avoid scanning Position.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "BelegConf";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegConf\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegNr is nullable, so a BelegConf row can be stored without a Beleg. The lines
            // holding only \t\r\n add blank lines to the SQL text and change nothing.
            def.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            def.CommandCreate += "\t\r\n";
            // BuchungsDatum defaults to getdate() and ConfStatus to 0, so a minimal insert needs
            // neither. UploadTries, FirstTry and LastTry start as NULL, not 0.
            def.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";

            
            def.CommandCreate += "\tConfDatum datetime,\r\n";
            def.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            def.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            def.CommandCreate += "\tAllPositionsOk BIT,\r\n";

            // UploadSystemId is bigint, the same type as UploadSystem.UploadSystemId. Unlike
            // BelegNr it has no REFERENCES clause, so the database does not check its value.
            def.CommandCreate += "\tUploadSystemId bigint,\r\n";
            def.CommandCreate += "\tUploadTries int,\r\n";
            def.CommandCreate += "\tFirstTry datetime,\r\n";
            def.CommandCreate += "\tLastTry datetime,\r\n";

            def.CommandCreate += "\tLastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "BelegOrigPosition";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegOrigPosition and BelegConfPosition have identical columns, and both refer to
            // BelegConf through a nullable BelegConfNr. This is why BelegConf is added to the list
            // before them.
            def.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            def.CommandCreate += "\t\r\n";
            def.CommandCreate += "\tOrigPosNr INT,\r\n";
            def.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            // Menge is the only required value besides the identity key. PZN, OrigPosNr and
            // Bezeichnung may stay NULL.
            def.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            def.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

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

            def = new DBDefinition();
            def.Name = "Protokoll";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Protokoll\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Zeitpunkt is the only required value. The year and maximum-number columns are
            // nullable ints, so an entry may leave them empty.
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


            def = new DBDefinition();
            def.Name = "DokumentZuordnung";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue is the only value an insert must supply. The links to Beleg, Protokoll and
            // Abschluss are all nullable, so a row may point at any of them or none. Protokoll and
            // Abschluss appear earlier in the list, as these references require.
            def.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            def.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            def.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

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
            // DBVersion defaults to 100 when an insert omits it. It is an integer column on each
            // row and is separate from the DBVersion table created at the top.
            def.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Dokument";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE Dokument\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // DokumentZuordnungNr and DokumentDBInfoNr are both NOT NULL foreign keys, so every
            // Dokument row needs existing DokumentZuordnung and DokumentDBInfo rows. Both tables
            // are added to the list just before this one.
            def.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            def.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Seiten int NOT NULL,\r\n";
            def.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // This whole line is an SQL comment, so no Daten column is created. Dokument keeps
            // DokumentDBInfoNr and DokumentdatenId.
            def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex = "";
            // CREATE INDEX without a type is nonclustered in SQL Server. The key
            // (DokumentZuordnungNr, DokumentNr) lets the Dokument rows of one DokumentZuordnung be
            // read in DokumentNr order.
            def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            def.CommandIndex += "(\r\n";
            def.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            def.CommandIndex += "  DokumentNr ASC\r\n";
            def.CommandIndex += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryScan";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            def.CommandCreate += "(\r\n";
            // Every column other than TemporaryScanId, Rotation and LastChanged is nullable, and
            // Rotation defaults to 0.
            def.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";

            def.CommandCreate += "\tSortOrderId int,\r\n";
            def.CommandCreate += "\tQueueId int,\r\n";
            // ClientAliveSystemId is bigint, matching ClientAliveSystem.ClientAliveSystemId, and
            // carries no REFERENCES clause.
            def.CommandCreate += "\tClientAliveSystemId bigint,\r\n";

            def.CommandCreate += "\tTyp nvarchar(10),\r\n";
            def.CommandCreate += "\tSVNr nvarchar(50),\r\n";
            def.CommandCreate += "\tRezeptNr nvarchar(50),\r\n";
            def.CommandCreate += "\tSGVignetteNr nvarchar(50),\r\n";
            def.CommandCreate += "\tNAR nvarchar(50),\r\n";
            def.CommandCreate += "\tHERNAR nvarchar(50),\r\n";
            def.CommandCreate += "\tRotation int NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "\tLastChanged timestamp,\r\n";

            // The three image columns are varbinary(max), so each can hold up to 2 GB of bytes per
            // row.
            def.CommandCreate += "\tImageBytes varbinary(max),\r\n";
            def.CommandCreate += "\tImageBytesLowRes varbinary(max),\r\n";
            def.CommandCreate += "\tImageBytesHighRes varbinary(max),\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryScanChangeset";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            def.CommandCreate += "(\r\n";
            // The key column has the same name as the table. Changeset (bigint) and Zeilen (int)
            // are both nullable.
            def.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tChangeset bigint,\r\n";
            def.CommandCreate += "\tZeilen int\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryCheckDisable";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            def.CommandCreate += "(\r\n";
            // TemporaryCheckDisable has a single nullable int column and no key, so it accepts
            // duplicate and NULL rows.
            def.CommandCreate += "\tValue int\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TempLockTable(Id";
            def.CommandCreate = "";
            // The whole statement fits on one line: a table with a single nullable INT column and
            // no key.
            def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(def);


            def = new DBDefinition();
            def.Name = "UmbuchungTransaction";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            def.CommandCreate += "(\r\n";
            // Rueckgaengig defaults to 0 and Datum to getdate(), so an insert that gives only
            // Beschreibung, or nothing at all, succeeds.
            def.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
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
            // Every column except Menge is NOT NULL. TransId is a plain int with no REFERENCES
            // clause, so the database neither checks it against UmbuchungTransaction nor blocks
            // deleting an UmbuchungTransaction row whose id still appears here.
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
            def.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            def.CommandCreate += "\tJahr int NOT NULL,\r\n";
            def.CommandCreate += "\tSumMenge decimal(10,3),\r\n";

            // The old and new position and quantity pairs are nullable. BelegNr, Jahr, both
            // Suchtmittel ids, both StaerkeStueckNr values and TransId are required.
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
            def.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            // DataType, OldId and TransId are required. XMLInformation is nvarchar(max) text, and
            // XMLInformationDDVersion is an optional int stored next to it.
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
            // This key column has the same name as the one in PosUmbuchungen, but each table keeps
            // its own IDENTITY counter. Both start at 1, so the same number can appear in both
            // tables.
            def.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            def.CommandCreate += "\tTransId int NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "PZNBarcode";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // PZN here is nvarchar(7), one character shorter than the NVARCHAR(8) PZN columns in
            // StaerkeStueck, SubstanzUmrechnung and the two BelegConf position tables. An
            // 8-character value fits there but raises a truncation error here under SQL Server's
            // default settings.
            def.CommandCreate += "\tPZN nvarchar(7) NOT NULL,\r\n";
            def.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
            def.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "DatendienstInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tTyp int NOT NULL,\r\n";
            def.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            def.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            // Einspieldatum defaults to getdate(). Typ, Datum, Quelle and Success have no defaults
            // and must be given on every insert.
            def.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            def.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            def.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            def.CommandCreate += "\tStatus nvarchar(100)\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UploadSystem";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            def.CommandCreate += "(\r\n";
            // A bigint identity counts from 1 and can grow beyond the int limit of 2147483647.
            // ThreadStart and ThreadLastAlive are required, and DeleteFlag defaults to 0.
            def.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            def.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            def.CommandCreate += "\tNode nvarchar(25),\r\n";
            def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "ClientAliveSystem";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            // ClientStart and ClientLastAlive are required, while DeleteFlag and Scan default to
            // 0, so an insert needs only the two times.
            def.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            def.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "\tClientName nvarchar(50),\r\n";
            def.CommandCreate += "\tNode nvarchar(25),\r\n";
            def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UpdateInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            def.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            // Typ is char(1), a single fixed character. FileSize, LastModifiedDate, Typ and FileId
            // are required, while FileInfoVersion may be NULL.
            def.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            def.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            def.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "LoginInfo";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // UserId is a nullable int with no REFERENCES clause. Only LastLoginTime is required.
            def.CommandCreate += "\tUserId int,\r\n";
            def.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "trgDebug";
            def.CommandCreate = "";
            def.CommandCreate += "CREATE TABLE trgDebug\r\n";
            def.CommandCreate += "(\r\n";
            // Only the identity key is NOT NULL. The other five columns are nullable ints or bits
            // that an insert may leave empty.
            def.CommandCreate += "\ttrgDebugId INT IDENTITY(1,1) PRIMARY KEY NOT NULL,\r\n";
            def.CommandCreate += "\tCallId int,\r\n";
            def.CommandCreate += "\tQueueId int,\r\n";
            def.CommandCreate += "\tBefore bit,\r\n";
            def.CommandCreate += "\tTemporaryScanId int,\r\n";
            def.CommandCreate += "\tSortOrderId int\r\n";
            def.CommandCreate += ") \r\n";
            lstCreates.Add(def);
        }
        #endregion

    }
}
