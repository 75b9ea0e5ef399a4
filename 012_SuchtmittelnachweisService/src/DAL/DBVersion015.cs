/*
 * Assembles, for database version 15, the ordered list of schema steps: table creations, a reset
 * of the version table to the single value 15, and nonclustered indexes. InitTables builds one
 * DBDefinition per step. It fills CommandCreate, CommandUpdate or CommandIndex with SQL text, sets
 * Name for most tables, and appends the entry to the shared lstCreates list. No SQL runs in this
 * method; the list is its only output. The order matters because every REFERENCES clause names a
 * table appended earlier, and every index follows the table it covers.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion015:DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends every entry with lstCreates.Add and never clears or inspects the list first.
        /// Calling it twice on the same instance therefore calls Add a second time for every
        /// definition.
        /// </summary>
        public void InitTables()
        {
            // One variable is reused for all entries. Each block assigns a fresh DBDefinition
            // before appending text, so no entry carries SQL left over from the previous one.
            DBDefinition def = null;

            def = new DBDefinition();
            def.Name = "DBVersion";
            // Every fragment ends in \r\n, which keeps one column per line in the assembled
            // statement. This matters where a fragment carries a trailing -- SQL comment: the
            // comment ends at that line break instead of swallowing the rest of the statement.
            def.CommandCreate += "CREATE TABLE DBVersion\r\n";
            def.CommandCreate += "(\r\n";
            // IDENTITY(1,1) starts at 1 and steps by 1, so the first three inserted rows get
            // DBVersionId 1, 2 and 3. Deleted rows do not give their numbers back.
            def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // The version marker is written through CommandUpdate, not CommandCreate, and the
            // entry has no Name. The DELETE is appended before the INSERT below, so running the
            // list in order leaves exactly one row. Swapping the two entries would delete the
            // value just written.
            def.CommandUpdate += "DELETE FROM DBVersion\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // The integer 15 goes into a VARCHAR column, which SQL Server converts implicitly, so
            // the stored value is the text '15'. The same number appears in the class name
            // DBVersion015.
            def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(15)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "ChangesetInformation";
            def.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            def.CommandCreate += "(\r\n";
            // The key column carries the table's own name. Every other column lacks NOT NULL, so a
            // row may hold NULL for Jahr and all three counters.
            def.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "    Jahr INT,\r\n";
            def.CommandCreate += "    PosLastChanged bigint,\r\n";
            def.CommandCreate += "    BelegLastChanged bigint,\r\n";
            def.CommandCreate += "    PositionsCount int\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UebungsInfo";
            def.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Both flags are NOT NULL with DEFAULT 0. An INSERT that names no columns therefore
            // produces a row with a new UebungsInfoNr and both flags at 0.
            def.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Suchtmittel";
            def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            def.CommandCreate += "(\r\n";
            // Suchtmittel is appended before StaerkeStueck and SubstanzUmrechnung, whose
            // REFERENCES Suchtmittel clauses point at this primary key. SQL Server rejects a
            // foreign key to a table that does not exist yet.
            def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // Typ, SG2_Kz, Einheit and ManuelleAnlage are NOT NULL without a default, so every
            // insert must supply them. Flunitrazepam and the later flags fall back to their
            // defaults when omitted.
            def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            def.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            def.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // The defaults differ on purpose in the SQL: a row inserted without these two columns
            // gets DD_Eigenpflege = 1 and DD_Exportiert = 0.
            def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // TimeStamp is SQL Server's rowversion type, not a date. The server fills it
            // automatically on every insert and update with a database-wide increasing value. A
            // table may hold only one such column, and each table here declares at most one.
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "StaerkeStueck";
            def.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES without a column list binds to the referenced table's primary key, here
            // SuchtmittelNr. Combined with NOT NULL, every StaerkeStueck row must point to an
            // existing Suchtmittel row.
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The text after -- is a SQL comment inside the statement. It follows the comma and
            // stops at \r\n, so the column list continues normally with HatStueckZahl.
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    StueckZahl INTEGER,\r\n";
            def.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            // Same pattern as above: the comma comes before the -- comment, so the next column is
            // still parsed.
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            def.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            def.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "SubstanzUmrechnung";
            def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) allows ten digits in total, three of them after the point. The largest
            // value is 9999999.999, and 12.5 is stored as 12.500.
            def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Benutzer";
            def.CommandCreate += "CREATE TABLE Benutzer\r\n";
            def.CommandCreate += "(\r\n";
            // Benutzer is appended before Abschluss, Beleg and Position, each of which references
            // it twice through Sig_Erfasser and Sig_Signator.
            def.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            def.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            def.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            def.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            def.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            def.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // These permission bits are NOT NULL with no default, so an insert that omits any of
            // them fails. Signieren and istDeaktiviert fall back to 0 instead.
            def.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            def.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            def.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            def.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            def.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            def.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            def.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // If AngelegtAm is omitted, the default getdate() stores the server's current date and
            // time. The column stays nullable, so an explicit NULL is still accepted.
            def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            def.CommandCreate += "    LastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Kunde";
            def.CommandCreate += "CREATE TABLE Kunde\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed-length: a shorter value is padded with trailing spaces to ten
            // characters.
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
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Lieferant";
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
            // ManuelleAnlage is NOT NULL without a default, as in Suchtmittel, so inserts must set
            // it explicitly.
            def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            def.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    LastChanged TimeStamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Parameter";
            def.CommandCreate += "CREATE TABLE Parameter\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Every column up to Anbruch is NOT NULL with a default, so an INSERT naming no
            // columns still yields a complete row. The later text columns default to NULL.
            def.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            def.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The whole line is a SQL comment, so the table gets no Signatur column.
            // SignaturAutomatisch follows directly after Lizenz.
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
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Abschluss";
            def.CommandCreate += "CREATE TABLE Abschluss\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            // DatumStichtag and DatumErfassung are required datetimes. JournalNummerVon and
            // JournalNummerBis may stay NULL while JournalNummer may not.
            def.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            def.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // Both signature columns are nullable, so a row can exist with neither user set. When
            // a value is set, it must match an existing BenutzerNr.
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

            def = new DBDefinition();
            def.Name = "AbschlussCheck";
            def.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            def.CommandCreate += "(\r\n";
            // The only column is a nullable BIT, and there is no primary key, so the database
            // allows any number of rows, including duplicates.
            def.CommandCreate += "  CanDo BIT\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Beleg";
            def.CommandCreate += "CREATE TABLE Beleg\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE and keep no time of day. The Sig_*_Datum columns
            // are datetime and do keep one.
            def.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            def.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            def.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable foreign keys. The schema neither requires
            // one of them nor forbids setting both.
            def.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            def.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            def.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            def.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu reference Beleg itself, which a CREATE TABLE
            // allows for the table it defines. No ON DELETE action is declared, so deleting a
            // Beleg fails while another row still points to it.
            def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    AltbestandKey INT,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // Index entries set only CommandIndex and no Name. They are appended after the table
            // they index. The key on AnbruchZu lets a search for all Belege pointing at one given
            // Beleg seek directly.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // Columns listed in INCLUDE are stored in the index leaf rows. A query that filters on
            // Jahr and IstEBBeleg and reads BelegNr and Datum can therefore be answered from this
            // index alone. A filter on IstEBBeleg without Jahr cannot seek, because Jahr is the
            // leading key.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // Key order is IstEBBeleg, then Sig_Signator, then Jahr. Seeks work for filters on
            // IstEBBeleg alone, on the first two columns, or on all three, but not on Jahr alone.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // This index and the next cover the same three columns from two sides. One is keyed by
            // Jahr for per-year scans, the other by BelegNr for single-row lookups, and both
            // return LastChanged without touching the table.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Position";
            def.CommandCreate += "CREATE TABLE Position\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // Position is appended after Beleg, StaerkeStueck and Benutzer, all of which it
            // references.
            def.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            def.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            def.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            // Menge is required, while LagerstandSG3 is explicitly nullable. Both use
            // DECIMAL(10,3), so both top out at 9999999.999.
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
            // AnbruchZu points to another row of Position itself and may be NULL.
            def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // With the key (BelegNr, PositionNr), the positions of one Beleg sit next to each
            // other in PositionNr order. Listing them in that order needs no extra sort.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // Keying on StaerkeStueckNr and carrying BelegNr and Menge in the key lets a sum of
            // Menge per StaerkeStueckNr be computed from the index without reading the table.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // A plain single-column index for lookups by JournalNummer.
            def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "BelegConf";
            def.CommandCreate += "CREATE TABLE BelegConf\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegNr is a nullable reference to Beleg. BuchungsDatum is filled by getdate() when
            // omitted, and ConfStatus starts at 0.
            def.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            // This fragment adds only whitespace, which SQL Server ignores inside the column list.
            def.CommandCreate += "\t\r\n";
            def.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            def.CommandCreate += "\tConfDatum datetime,\r\n";
            def.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            def.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            def.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId has the bigint type of UploadSystem's key but no REFERENCES clause,
            // so the database does not check its values. UploadSystem is appended later, after
            // this table.
            def.CommandCreate += "\tUploadSystemId bigint,\r\n";
            def.CommandCreate += "\tUploadTries int,\r\n";
            def.CommandCreate += "\tFirstTry datetime,\r\n";
            def.CommandCreate += "\tLastTry datetime,\r\n";
            def.CommandCreate += "\tLastChanged timestamp\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "BelegOrigPosition";
            def.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegOrigPosition and the next table, BelegConfPosition, have identical column
            // layouts, and both hang off BelegConf through a nullable BelegConfNr.
            def.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            def.CommandCreate += "\t\r\n";
            def.CommandCreate += "\tOrigPosNr INT,\r\n";
            def.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            def.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            def.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "BelegConfPosition";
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
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Protokoll";
            def.CommandCreate += "CREATE TABLE Protokoll\r\n";
            def.CommandCreate += "(\r\n";
            // Protokoll declares no foreign keys. It is appended before DokumentZuordnung, which
            // references it.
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
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "DokumentZuordnung";
            def.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue is required, while the three links to Beleg, Protokoll and Abschluss are
            // each nullable. The schema does not restrict how many of them are set.
            def.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            def.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            def.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "DokumentDBInfo";
            def.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Jahr int NOT NULL,\r\n";
            def.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            def.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            // A row inserted without DBVersion gets the default 100. DBGuid and Name have no
            // default and must be supplied.
            def.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "Dokument";
            def.CommandCreate += "CREATE TABLE Dokument\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Both DokumentZuordnungNr and DokumentDBInfoNr are required foreign keys, so their
            // tables must hold the target rows before a Dokument insert.
            def.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            def.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            def.CommandCreate += "    Seiten int NOT NULL,\r\n";
            def.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // The commented-out line leaves no Daten column. The table keeps DokumentdatenId, a
            // required integer without a REFERENCES clause.
            def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            // A multi-fragment CommandIndex built the same way as the table scripts. With the key
            // (DokumentZuordnungNr, DokumentNr), the documents of one assignment can be read in
            // DokumentNr order.
            def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            def.CommandIndex += "(\r\n";
            def.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            def.CommandIndex += "  DokumentNr ASC\r\n";
            def.CommandIndex += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryScan";
            def.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            def.CommandCreate += "(\r\n";
            // Every column except the key and Rotation is nullable. Rotation defaults to 0, and
            // the three varbinary(max) columns may each hold large binary data or NULL.
            def.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            def.CommandCreate += "\tSortOrderId int,\r\n";
            def.CommandCreate += "\tQueueId int,\r\n";
            // ClientAliveSystemId matches the bigint key of ClientAliveSystem but has no
            // REFERENCES clause, so the database does not check the value.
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
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryScanChangeset";
            def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            // Changeset is a bigint and Zeilen an int, both nullable. The identity key carries the
            // table's own name, as in ChangesetInformation.
            def.CommandCreate += "\tChangeset bigint,\r\n";
            def.CommandCreate += "\tZeilen int\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TemporaryCheckDisable";
            def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            def.CommandCreate += "(\r\n";
            // A single nullable int column with no key, so the table can hold any number of rows.
            def.CommandCreate += "\tValue int\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "TempLockTable(Id";
            // This whole statement fits in a single fragment.
            def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UmbuchungTransaction";
            def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
            // Rueckgaengig starts at 0 and Datum is filled by getdate() when omitted.
            def.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "PosUmbuchungen";
            def.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            // TransId and the old and new ids are plain NOT NULL integers without REFERENCES
            // clauses. The database does not check them against UmbuchungTransaction or any other
            // table.
            def.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            def.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            def.CommandCreate += "\tPositionNr int NOT NULL,\r\n";
            def.CommandCreate += "\tIstEBBeleg bit NOT NULL,\r\n";
            def.CommandCreate += "\tMenge decimal(10,3),\r\n";
            def.CommandCreate += "\tTransId int NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "PosUmbuchungenEB";
            def.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            def.CommandCreate += "\tJahr int NOT NULL,\r\n";
            // Besides the required ids, this table holds an old and a new position number with
            // their quantities, all nullable, plus a nullable SumMenge. Every quantity uses
            // DECIMAL(10,3).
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
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UmbuchungOrigData";
            def.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "\tDataType int NOT NULL,\r\n";
            def.CommandCreate += "\tOldId int NOT NULL,\r\n";
            def.CommandCreate += "\tTransId int NOT NULL,\r\n";
            // XMLInformation holds unlimited text, and XMLInformationDDVersion is a separate
            // nullable integer stored beside it. DataType, OldId and TransId are required.
            def.CommandCreate += "\tXMLInformationDDVersion int,\r\n";
            def.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "PosUmbuchungenLieferant";
            def.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            def.CommandCreate += "(\r\n";
            // The key column is named PosUmbuchungId here as well as in PosUmbuchungen. The two
            // live in separate tables, so the names do not clash.
            def.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            def.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
            def.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            def.CommandCreate += "\tTransId int NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "PZNBarcode";
            def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // Both code columns are required text: PZN here allows up to 7 characters and EAN up
            // to 13. The rowversion column is filled by the server, so NOT NULL never blocks an
            // insert.
            def.CommandCreate += "\tPZN nvarchar(7) NOT NULL,\r\n";
            def.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
            def.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "DatendienstInfo";
            def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tTyp int NOT NULL,\r\n";
            def.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            def.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            // Einspieldatum falls back to getdate(). Typ, Datum, Quelle and Success have no
            // default and must be supplied.
            def.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            def.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            def.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            def.CommandCreate += "\tStatus nvarchar(100)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UploadSystem";
            def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            def.CommandCreate += "(\r\n";
            // A bigint identity runs from 1 up to 9223372036854775807. ThreadStart and
            // ThreadLastAlive are required with no default, so every insert must give both.
            def.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            def.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            def.CommandCreate += "\tNode nvarchar(25),\r\n";
            def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "ClientAliveSystem";
            def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            def.CommandCreate += "(\r\n";
            // The layout mirrors UploadSystem with Client in place of Thread, plus a Scan flag
            // defaulting to 0. DeleteFlag also starts at 0.
            def.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            def.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            def.CommandCreate += "\tClientName nvarchar(50),\r\n";
            def.CommandCreate += "\tNode nvarchar(25),\r\n";
            def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "UpdateInfo";
            def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            def.CommandCreate += "(\r\n";
            def.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            def.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            def.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            // char(1) is fixed-length, so Typ always holds exactly one character. An empty string
            // is padded to a single space.
            def.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            def.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            def.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            def.CommandCreate += ")\r\n";
            this.lstCreates.Add(def);

            def = new DBDefinition();
            def.Name = "trgDebug";
            def.CommandCreate += "CREATE TABLE trgDebug\r\n";
            def.CommandCreate += "(\r\n";
            // Apart from the identity key, every column is nullable, so a row can be inserted with
            // any subset of its values.
            def.CommandCreate += "\ttrgDebugId INT IDENTITY(1,1) PRIMARY KEY NOT NULL,\r\n";
            def.CommandCreate += "\tCallId int,\r\n";
            def.CommandCreate += "\tQueueId int,\r\n";
            def.CommandCreate += "\tBefore bit,\r\n";
            def.CommandCreate += "\tTemporaryScanId int,\r\n";
            def.CommandCreate += "\tSortOrderId int\r\n";
            def.CommandCreate += ") \r\n";
            this.lstCreates.Add(def);
            
        }
    }
}
