/*
 * Collects the SQL Server statements of one database schema version in a fixed order, without
 * running any of them. Each block creates a fresh DBDefinition, fills one command string line by
 * line with CRLF endings, and appends it to the inherited lstCreates list. Tables use
 * CommandCreate, indexes use CommandIndex, and the version row uses CommandUpdate. Every table is
 * appended after the tables its REFERENCES clauses name, and every index after its table, so
 * running the list front to back meets each foreign key. The version table comes first and is
 * refilled with the value 20.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion020 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Nothing here clears lstCreates, so these entries are appended after whatever the list
        /// already holds. Callers read the result from lstCreates, since the method returns
        /// nothing.
        /// </summary>
        public void InitTables()
        {
            // One local variable serves every entry, and each block points it at a new object
            // before filling it.
            DBDefinition dBDefinition = null;
            // A new instance per entry matters because the list keeps a reference to the added
            // object. Refilling one shared instance would make every list slot show the last
            // statement written.
            dBDefinition = new DBDefinition();
            // Name carries the table name. The entries below that hold only CommandUpdate or
            // CommandIndex leave it unset.
            dBDefinition.Name = "DBVersion";
            // Each SQL line is appended with a CRLF ending, which SQL Server treats as ordinary
            // whitespace, so the layout does not change the statement.
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE DBVersion\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // IDENTITY(1,1) starts at 1 and adds 1 per insert. DELETE does not reset that counter,
            // so the row written below gets 1 only on a fresh table, and a second
            // delete-and-insert would give it 2.
            dBDefinition.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Versionsnummer is text. The insert below passes the integer literal 20, which SQL
            // Server converts implicitly, so the stored value is the string '20'.
            dBDefinition.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            // This entry and the next carry only CommandUpdate and no Name. They change data
            // rather than create a schema object.
            dBDefinition = new DBDefinition();
            dBDefinition.CommandUpdate = "";
            // The DELETE has no WHERE clause and clears every row. Run before the INSERT, it
            // leaves exactly one version row; run after it, it would remove the row just written.
            dBDefinition.CommandUpdate += "DELETE FROM DBVersion\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandUpdate = "";
            // Only the version column is given, and DBVersionId comes from IDENTITY.
            dBDefinition.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (20)\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // The primary key column has the same name as the table. No UNIQUE constraint exists,
            // so several rows may share a Jahr.
            dBDefinition.Name = "ChangesetInformation";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            dBDefinition.CommandCreate += "    Jahr INT,\r\n";
            dBDefinition.CommandCreate += "    PosLastChanged bigint,\r\n";
            dBDefinition.CommandCreate += "    BelegLastChanged bigint,\r\n";
            dBDefinition.CommandCreate += "    PositionsCount int\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Both flags default to 0, so a row inserted with no column values has neither set.
            dBDefinition.Name = "UebungsInfo";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Suchtmittel has to exist before StaerkeStueck and SubstanzUmrechnung, whose
            // SuchtmittelNr columns reference it.
            dBDefinition.Name = "Suchtmittel";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT holds 0 to 255, and values outside that range fail on insert.
            dBDefinition.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // SG2_Kz and ManuelleAnlage are NOT NULL with no default, as are Bezeichnung, Typ and
            // Einheit, so every insert must supply them. The other BIT flags fall back to their
            // defaults.
            dBDefinition.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // DD_Eigenpflege defaults to 1, so a row inserted without it gets 1, while the other
            // defaulted flags in this table get 0.
            dBDefinition.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dBDefinition.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // A timestamp (rowversion) column is set by SQL Server to a new, database-wide
            // increasing 8-byte value on every insert and update, and it cannot be written
            // directly. A table may have only one such column; every LastChanged timestamp below
            // works the same way.
            dBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "StaerkeStueck";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES without a column list points at the target's primary key, here
            // SuchtmittelNr. Because the column is NOT NULL, every row must belong to an existing
            // Suchtmittel, and that Suchtmittel cannot be deleted while rows here refer to it.
            dBDefinition.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            dBDefinition.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            dBDefinition.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            // StueckZahl is nullable and HatStueckZahl is a separate flag defaulting to 0. No
            // constraint ties the two together.
            dBDefinition.CommandCreate += "    StueckZahl INTEGER,\r\n";
            dBDefinition.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is a required integer with no foreign key, so its values are not checked
            // against any table.
            dBDefinition.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // PZN holds at most eight characters. Under SQL Server's default ANSI_WARNINGS
            // setting, longer values raise a truncation error rather than being cut.
            dBDefinition.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dBDefinition.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            dBDefinition.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            dBDefinition.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dBDefinition.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            // AltbestandKey is a plain nullable integer with no foreign key. The same column also
            // appears on Kunde, Lieferant, Abschluss, Beleg and Position.
            dBDefinition.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Like StaerkeStueck, this table hangs off Suchtmittel by a required SuchtmittelNr. It
            // carries a decimal Mengeninhalt instead of strength and piece columns.
            dBDefinition.Name = "SubstanzUmrechnung";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            dBDefinition.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) keeps ten digits, three of them after the point. The largest value is
            // 9999999.999, 12.5 is stored as 12.500, and 0.0004 rounds to 0.000.
            dBDefinition.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            dBDefinition.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dBDefinition.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Benutzer has to exist before Abschluss, Beleg and Position, whose Sig_Erfasser and
            // Sig_Signator columns reference it.
            dBDefinition.Name = "Benutzer";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Benutzer\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName is VARCHAR rather than NVARCHAR, so characters outside the column's
            // code page are not kept as entered. No UNIQUE constraint is declared on it.
            dBDefinition.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            dBDefinition.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            dBDefinition.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            dBDefinition.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            dBDefinition.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // The permission flags from IstSuperUser through GeschaeftsPartner have no default, so
            // every insert must name each of them. Signieren and istDeaktiviert default to 0.
            dBDefinition.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // AngelegtAm is filled from the server's local getdate() when an insert omits it.
            // Because it is nullable, an explicit NULL is still accepted.
            dBDefinition.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            dBDefinition.CommandCreate += "    LastChanged timestamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Kunde is referenced by Beleg.KundeNr, so it is appended before Beleg.
            dBDefinition.Name = "Kunde";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Kunde\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed-width and non-Unicode, so shorter values are padded with trailing
            // spaces; '123' is stored as '123' followed by seven spaces.
            dBDefinition.CommandCreate += "    SVNr CHAR(10),\r\n";
            dBDefinition.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            dBDefinition.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            dBDefinition.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            // Name, Vorname and Nachname are all nullable, so no single name column is required.
            dBDefinition.CommandCreate += "    Name NVARCHAR(100),\r\n";
            dBDefinition.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            dBDefinition.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            dBDefinition.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            dBDefinition.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dBDefinition.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dBDefinition.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            dBDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
            dBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Lieferant is referenced by Beleg.LieferantNr, so it is appended before Beleg.
            dBDefinition.Name = "Lieferant";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Lieferant\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Name is the only required text column here. ManuelleAnlage is the only flag without
            // a default, so inserts must supply both.
            dBDefinition.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            dBDefinition.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dBDefinition.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dBDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dBDefinition.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dBDefinition.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // No UNIQUE constraint or index is declared on UniqueSearchKey, so the database itself
            // accepts duplicate values.
            dBDefinition.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
            dBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Every NOT NULL column of Parameter has a default, so a row can be created with
            // INSERT ... DEFAULT VALUES.
            dBDefinition.Name = "Parameter";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Parameter\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            dBDefinition.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            dBDefinition.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            // The three BelegDatum columns are integers defaulting to 0, not date columns.
            dBDefinition.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            // This LieferantNr has no REFERENCES clause. Its default 0 is therefore accepted, even
            // though Lieferant's IDENTITY(1,1) keys start at 1.
            dBDefinition.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            dBDefinition.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            // In a default row SignaturAutomatisch is 1, while SignaturNachJederBuchung,
            // DokumentenArchiv and DokumentenArchivPflicht are 0.
            dBDefinition.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            dBDefinition.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            dBDefinition.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            // The web service settings are plain nvarchar text. WebserviceURL and StammURL allow
            // 500 characters; user, password and IDF allow 50.
            dBDefinition.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            dBDefinition.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "    StammURL nvarchar(500),\r\n";
            dBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Abschluss follows Benutzer, which both signature columns reference. It precedes
            // DokumentZuordnung, which references it.
            dBDefinition.Name = "Abschluss";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Abschluss\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            // AbschlussNummer and JournalNummer are required, while the
            // JournalNummerVon/JournalNummerBis range is nullable. No CHECK keeps Von at or below
            // Bis.
            dBDefinition.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            dBDefinition.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // The signature columns are nullable foreign keys to Benutzer.BenutzerNr. An unsigned
            // row stores NULL, and any non-NULL value must match an existing user; Beleg and
            // Position repeat this pattern.
            dBDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dBDefinition.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dBDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dBDefinition.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Status and Typ are required TINYINT values in the range 0 to 255.
            dBDefinition.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) stores up to 2 GB, so Bemerkung and BemerkungAufgehoben have no
            // practical length limit.
            dBDefinition.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            dBDefinition.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            dBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
            dBDefinition.CommandCreate += "    LastChanged timestamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // This is a one-column table with no key. Nothing here limits it to a single row or
            // keeps CanDo from being NULL.
            dBDefinition.Name = "AbschlussCheck";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "  CanDo BIT\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Beleg needs Kunde, Lieferant and Benutzer to exist first. It must exist before its
            // indexes, Position, BelegConf and DokumentZuordnung.
            dBDefinition.Name = "Beleg";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Beleg\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            // Jahr, BelegArt and BelegNummer are required integers. No UNIQUE constraint spans
            // them, so two rows may hold the same three values.
            dBDefinition.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum use DATE, which keeps no time of day, unlike the datetime
            // signature columns.
            dBDefinition.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            dBDefinition.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            dBDefinition.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable, and no CHECK requires exactly one of
            // them, so a row may carry either, both or neither.
            dBDefinition.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            dBDefinition.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            dBDefinition.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dBDefinition.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dBDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dBDefinition.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu point back into Beleg itself, which is
            // allowed inside the table's own CREATE. Each must be NULL or the BelegNr of an
            // existing row, and a row that others point at cannot be deleted while they do.
            dBDefinition.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            dBDefinition.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            dBDefinition.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            dBDefinition.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
            dBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            // The index entries below set only CommandIndex and no Name. They sit after the Beleg
            // create they depend on.
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // The index is keyed on AnbruchZu and includes BelegNr, so finding the rows whose
            // AnbruchZu equals a given BelegNr can be answered from the index alone.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // The keys run Jahr, then IstEBBeleg. A seek works for Jahr alone or for Jahr plus
            // IstEBBeleg, but not for IstEBBeleg alone; BelegNr and Datum come from the leaf level
            // without a table lookup.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // IstEBBeleg and Sig_Signator lead, so a query such as all rows of one year with a
            // given IstEBBeleg value and Sig_Signator IS NULL can seek on all three keys.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // A filter on Jahr that needs only BelegNr and LastChanged is covered entirely by this
            // index, without reading the table rows.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // Lookups by BelegNr that need only Jahr and LastChanged can read this narrower index
            // instead of the full row.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Position references Beleg, StaerkeStueck and Benutzer, all appended earlier. Its own
            // AnbruchZu references Position.
            dBDefinition.Name = "Position";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Position\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // JournalNummer is required and indexed below, but no constraint makes it unique.
            dBDefinition.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            dBDefinition.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            // Menge is required, while LagerstandSG3 is explicitly nullable with the same
            // DECIMAL(10,3) precision.
            dBDefinition.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            dBDefinition.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            dBDefinition.CommandCreate += "    StueckVoll INTEGER,\r\n";
            dBDefinition.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL with no default, so each insert must state it.
            dBDefinition.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dBDefinition.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dBDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dBDefinition.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // AnbruchZu links a position to another Position row, as Beleg.AnbruchZu does between
            // documents.
            dBDefinition.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            dBDefinition.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // The keys run BelegNr, then PositionNr, so one document's positions come back already
            // ordered by PositionNr.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // StaerkeStueckNr leads and Menge is a key column. Summing Menge per strength entry,
            // optionally narrowed by BelegNr, can therefore be read from the index alone.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // Reading the LastChanged values of one document's positions needs only this index.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // Lookups by JournalNummer seek here instead of scanning Position.
            dBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // BelegConf references Beleg. It must come before BelegOrigPosition and
            // BelegConfPosition, which both reference it.
            dBDefinition.Name = "BelegConf";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE BelegConf\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegNr is nullable, so a BelegConf row can exist without a document. The tab-only
            // line after it is just whitespace in the SQL.
            dBDefinition.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            dBDefinition.CommandCreate += "\t\r\n";
            // BuchungsDatum cannot be NULL, but it is filled from getdate() when an insert omits
            // it.
            dBDefinition.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            dBDefinition.CommandCreate += "\tConfDatum datetime,\r\n";
            // ConfStatus defaults to 0.
            dBDefinition.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            dBDefinition.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            dBDefinition.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId matches UploadSystem's bigint key but has no REFERENCES clause, so
            // the later position of UploadSystem in the list does not matter here.
            dBDefinition.CommandCreate += "\tUploadSystemId bigint,\r\n";
            // UploadTries, FirstTry and LastTry are all nullable and have no defaults.
            dBDefinition.CommandCreate += "\tUploadTries int,\r\n";
            dBDefinition.CommandCreate += "\tFirstTry datetime,\r\n";
            dBDefinition.CommandCreate += "\tLastTry datetime,\r\n";
            dBDefinition.CommandCreate += "\tLastChanged timestamp\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // BelegOrigPosition and BelegConfPosition declare the same columns apart from their
            // key names. Each hangs off BelegConf by a nullable BelegConfNr.
            dBDefinition.Name = "BelegOrigPosition";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dBDefinition.CommandCreate += "\t\r\n";
            dBDefinition.CommandCreate += "\tOrigPosNr INT,\r\n";
            dBDefinition.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            // Menge is required even though every other column besides the key is nullable.
            dBDefinition.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // This table has the same shape as BelegOrigPosition, so a change to one layout
            // usually has to be made in both.
            dBDefinition.Name = "BelegConfPosition";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tBelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dBDefinition.CommandCreate += "\t\r\n";
            dBDefinition.CommandCreate += "\tOrigPosNr INT,\r\n";
            dBDefinition.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            dBDefinition.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Protokoll is appended before DokumentZuordnung, whose ProtokollNr references it. It
            // has no foreign keys itself, so BenutzerName is stored as NVARCHAR(50) text, not as a
            // link to Benutzer.
            dBDefinition.Name = "Protokoll";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Protokoll\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            dBDefinition.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            // The year and maximum-number columns are nullable integers.
            dBDefinition.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            dBDefinition.CommandCreate += "    Buchungsjahr INT,\r\n";
            dBDefinition.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            dBDefinition.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            dBDefinition.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            dBDefinition.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            dBDefinition.CommandCreate += "    Typ INTEGER\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Each row may point at a Beleg, a Protokoll entry and an Abschluss. All three links
            // are nullable, and no CHECK requires exactly one of them.
            dBDefinition.Name = "DokumentZuordnung";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue is NOT NULL with no default, so every insert must give it.
            dBDefinition.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            dBDefinition.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            dBDefinition.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // DokumentDBInfo is created before Dokument, whose DokumentDBInfoNr references it.
            dBDefinition.Name = "DokumentDBInfo";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Jahr int NOT NULL,\r\n";
            // DBGuid is required and has no NEWID() default, so inserts must supply the value.
            dBDefinition.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            // DBVersion defaults to 100 when an insert omits it.
            dBDefinition.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // Dokument needs DokumentZuordnung and DokumentDBInfo to exist first. Both of its
            // references are NOT NULL, so each row must name one of each.
            dBDefinition.Name = "Dokument";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE Dokument\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            dBDefinition.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            // Typ is required and holds at most five characters.
            dBDefinition.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    Seiten int NOT NULL,\r\n";
            // Rotation is an integer defaulting to 0, and no CHECK limits its range.
            dBDefinition.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            // DokumentdatenId is a required integer with no foreign key.
            dBDefinition.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.CommandIndex = "";
            // CREATE INDEX without CLUSTERED makes a nonclustered index. Its keys return the
            // documents of one DokumentZuordnungNr in DokumentNr order.
            dBDefinition.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            dBDefinition.CommandIndex += "(\r\n";
            dBDefinition.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            dBDefinition.CommandIndex += "  DokumentNr ASC\r\n";
            dBDefinition.CommandIndex += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // None of the remaining tables declares a foreign key, so their order in the list does
            // not depend on the others.
            dBDefinition.Name = "TemporaryScan";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            dBDefinition.CommandCreate += "\tSortOrderId int,\r\n";
            dBDefinition.CommandCreate += "\tQueueId int,\r\n";
            // ClientAliveSystemId matches ClientAliveSystem's bigint key but has no REFERENCES
            // clause. ClientAliveSystem is appended later in the list.
            dBDefinition.CommandCreate += "\tClientAliveSystemId bigint,\r\n";
            dBDefinition.CommandCreate += "\tTyp nvarchar(10),\r\n";
            // SVNr here is nvarchar(50), wider and Unicode compared with Kunde's CHAR(10).
            dBDefinition.CommandCreate += "\tSVNr nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "\tRezeptNr nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "\tSGVignetteNr nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "\tNAR nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "\tHERNAR nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "\tRotation int NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "\tLastChanged timestamp,\r\n";
            // The three image columns are nullable varbinary(max), each holding up to 2 GB.
            dBDefinition.CommandCreate += "\tImageBytes varbinary(max),\r\n";
            dBDefinition.CommandCreate += "\tImageBytesLowRes varbinary(max),\r\n";
            dBDefinition.CommandCreate += "\tImageBytesHighRes varbinary(max),\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // As in ChangesetInformation, the key column carries the table's own name.
            dBDefinition.Name = "TemporaryScanChangeset";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            dBDefinition.CommandCreate += "\tChangeset bigint,\r\n";
            dBDefinition.CommandCreate += "\tZeilen int\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // This is a single nullable int column with no key, so any number of rows may exist.
            dBDefinition.Name = "TemporaryCheckDisable";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tValue int\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "TempLockTable(Id";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            // The Umbuchung tables below each have a required TransId with no REFERENCES clause,
            // so the database does not check it against UmbuchungTransactionId.
            dBDefinition.Name = "UmbuchungTransaction";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
            // Rueckgaengig defaults to 0 and Datum to the server's getdate(), so an insert may
            // give only Beschreibung.
            dBDefinition.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "PosUmbuchungen";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // Each old/new pair of Suchtmittel and StaerkeStueck numbers is required, together
            // with PositionNr and IstEBBeleg.
            dBDefinition.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tPositionNr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tIstEBBeleg bit NOT NULL,\r\n";
            // Menge is nullable here, unlike Position.Menge.
            dBDefinition.CommandCreate += "\tMenge decimal(10,3),\r\n";
            dBDefinition.CommandCreate += "\tTransId int NOT NULL\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "PosUmbuchungenEB";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // BelegNr and Jahr are required, while the old/new position numbers and quantities are
            // nullable.
            dBDefinition.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tJahr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tSumMenge decimal(10,3),\r\n";
            dBDefinition.CommandCreate += "\tOldPosNr int,\r\n";
            dBDefinition.CommandCreate += "\tOldMenge decimal(10,3),\r\n";
            dBDefinition.CommandCreate += "\tNewPosNr int,\r\n";
            dBDefinition.CommandCreate += "\tNewMenge decimal(10,3),\r\n";
            dBDefinition.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tTransId int NOT NULL\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "UmbuchungOrigData";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            // DataType, OldId and TransId are required. The XML text goes into nvarchar(max)
            // alongside a nullable integer version.
            dBDefinition.CommandCreate += "\tDataType int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tOldId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tTransId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tXMLInformationDDVersion int,\r\n";
            dBDefinition.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "PosUmbuchungenLieferant";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // This key has the same name as the one in PosUmbuchungen, which is allowed because
            // column names need only be unique within one table.
            dBDefinition.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tTransId int NOT NULL\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "PZNBarcode";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // PZN allows seven characters and EAN thirteen, and both are required.
            dBDefinition.CommandCreate += "\tPZN nvarchar(7) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "DatendienstInfo";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            dBDefinition.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // Typ, Quelle and Success must be given. Einspieldatum is filled from getdate() when
            // omitted.
            dBDefinition.CommandCreate += "\tTyp int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            dBDefinition.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            dBDefinition.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tStatus nvarchar(100)\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "UploadSystem";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // The key is a bigint IDENTITY. ThreadStart and ThreadLastAlive are required with no
            // default, while DeleteFlag defaults to 0.
            dBDefinition.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dBDefinition.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "\tNode nvarchar(25),\r\n";
            dBDefinition.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "ClientAliveSystem";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // The layout matches UploadSystem, plus a Scan flag that also defaults to 0.
            dBDefinition.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dBDefinition.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tClientName nvarchar(50),\r\n";
            dBDefinition.CommandCreate += "\tNode nvarchar(25),\r\n";
            dBDefinition.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "UpdateInfo";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // Typ is CHAR(1), exactly one character. FileSize is bigint, so sizes beyond the
            // 2,147,483,647 limit of int fit.
            dBDefinition.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dBDefinition.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "LoginInfo";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // UserId is a nullable int with no REFERENCES clause, so it is not checked against
            // Benutzer.
            dBDefinition.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dBDefinition.CommandCreate += "\tUserId int,\r\n";
            dBDefinition.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            this.lstCreates.Add(dBDefinition);
            dBDefinition = new DBDefinition();
            dBDefinition.Name = "DownloadInfo";
            dBDefinition.CommandCreate = "";
            dBDefinition.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            dBDefinition.CommandCreate += "(\r\n";
            // Every column except ResultText is required, and none has a default.
            dBDefinition.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dBDefinition.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
            dBDefinition.CommandCreate += "\tResultText nvarchar(255)\r\n";
            dBDefinition.CommandCreate += ")\r\n";
            // This Add ends the list with DownloadInfo, the last table of this version.
            this.lstCreates.Add(dBDefinition);
        }
    }
}
