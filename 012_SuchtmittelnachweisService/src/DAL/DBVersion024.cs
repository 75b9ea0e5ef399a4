/*
 * Builds the full schema for database version 24 as an ordered list of DBDefinition entries in
 * lstCreates, which comes from DBVersionBase. InitTables runs no SQL itself; it only fills that
 * list. Table entries set Name and a CREATE TABLE text in CommandCreate, index entries set only
 * CommandIndex, and the version row is written through two CommandUpdate entries, a DELETE
 * followed by an INSERT. Every table named in a REFERENCES clause is added before the table that
 * refers to it, and each index comes after its table, which matters if the entries are executed in
 * list order.
 */
using BLL;
using DAL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion024 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Adds every entry in a fixed sequence and returns nothing. Nothing here clears
        /// lstCreates, so each call appends the whole set again.
        /// </summary>
        public void InitTables()
        {
            // One variable is reused for every entry, but each entry gets its own new DBDefinition
            // before it is filled. DBDefinition is a reference type, because it is initialised
            // with null. Refilling a single instance would therefore leave every list slot
            // pointing at the same object, with the last values written.
            DBDefinition lDBDef = null;

            #region ===== DBVersion =====
            // A fresh instance per entry keeps Name and CommandCreate from carrying over into the
            // next definition.
            lDBDef = new DBDefinition();
            lDBDef.Name = "DBVersion";
            lDBDef.CommandCreate = "";
            // Each fragment ends with \r\n, so the finished statement has one column per line.
            // This also ends any SQL line comment placed inside a fragment.
            lDBDef.CommandCreate += "CREATE TABLE DBVersion\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // IDENTITY(1,1) numbers rows 1, 2, 3 and so on. The version itself is stored as text,
            // not as a number.
            lDBDef.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            lDBDef.CommandCreate += ")\r\n";
            // The table entry is added before the two CommandUpdate entries below, so the table
            // exists before rows are deleted from or inserted into it.
            lstCreates.Add(lDBDef);
            lDBDef = new DBDefinition();
            // A data entry has no Name and no CommandCreate; only CommandUpdate is set.
            lDBDef.CommandUpdate = "";
            // Removing every existing row first means the table holds exactly one row after the
            // following INSERT. With the order reversed, the new row would be deleted too.
            lDBDef.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(lDBDef);
            lDBDef = new DBDefinition();
            lDBDef.CommandUpdate = "";
            // The integer literal 24 goes into a VARCHAR column. SQL Server converts it
            // implicitly, so the stored value is the text '24'.
            lDBDef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (24)\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            // The key column carries the same name as the table. The other columns are a year, two
            // bigint values and a count, and none of them has a REFERENCES clause.
            lDBDef.Name = "ChangesetInformation";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            lDBDef.CommandCreate += "    Jahr INT,\r\n";
            lDBDef.CommandCreate += "    PosLastChanged bigint,\r\n";
            lDBDef.CommandCreate += "    BelegLastChanged bigint,\r\n";
            lDBDef.CommandCreate += "    PositionsCount int\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            #endregion ===== DBVersion =====

            #region ==== UebungsInfo ====
            // Each of the two BIT flags defaults to 0, so an INSERT that names neither column
            // stores two zeros.
            lDBDef = new DBDefinition();
            lDBDef.Name = "UebungsInfo";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // The key starts at 1 and increases by 1 per inserted row, as in every IDENTITY(1,1)
            // column in this method.
            lDBDef.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== UebungsInfo ====

            #region ===== Suchtmittel =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Suchtmittel";
            lDBDef.CommandCreate = "";
            // StaerkeStueck and SubstanzUmrechnung both reference this table, so its entry must
            // stay ahead of theirs.
            lDBDef.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            lDBDef.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT accepts 0 to 255. A value such as 300 is rejected with an overflow error.
            lDBDef.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // SG2_Kz, Einheit and ManuelleAnlage are NOT NULL without a default, so every INSERT
            // must supply them. The other BIT flags here fall back to their defaults when they are
            // omitted.
            lDBDef.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            lDBDef.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // The uniqueidentifier column is nullable, so rows entered without a GUID are allowed.
            lDBDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            lDBDef.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            lDBDef.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // TimeStamp is SQL Server's rowversion. The server sets it on every insert and update,
            // it cannot be written directly, and a table may have only one such column.
            lDBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== Suchtmittel =====

            #region ===== StaerkeStueck =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "StaerkeStueck";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES without a column list points at the primary key, here SuchtmittelNr.
            // Because it is NOT NULL, every row needs an existing Suchtmittel row.
            lDBDef.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The text after -- is a SQL comment that ends at the \r\n. Removing that line break
            // would turn the next column definitions into comment text.
            lDBDef.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            lDBDef.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    StueckZahl INTEGER,\r\n";
            lDBDef.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL with no default, while StueckZahl and Staerke may stay empty.
            lDBDef.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // PZN holds at most 8 characters. Longer values raise a truncation error on insert.
            lDBDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            // Both trailing -- notes are ignored by SQL Server, and both flags default to 0.
            lDBDef.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            lDBDef.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            lDBDef.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            lDBDef.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            lDBDef.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            lDBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== StaerkeStueck =====

            #region ===== SubstanzUmrechnung =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "SubstanzUmrechnung";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The same implicit primary-key reference as in StaerkeStueck, so SubstanzUmrechnung
            // also depends on Suchtmittel being created first.
            lDBDef.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            lDBDef.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) keeps 10 digits, 3 of them after the point. The largest value is
            // 9999999.999, and 1.2345 is stored rounded to 1.235.
            lDBDef.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            lDBDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            lDBDef.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            lDBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== SubstanzUmrechnung =====

            #region ===== Benutzer =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Benutzer";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Benutzer\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName is VARCHAR(20), non-Unicode and NOT NULL, unlike the NVARCHAR name
            // columns in this table.
            lDBDef.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            // Passwort is required while Salt may be NULL. Both allow up to 200 characters.
            lDBDef.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // These permission flags are NOT NULL without defaults, so an INSERT must give each
            // one a value. Signieren and istDeaktiviert default to 0.
            lDBDef.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // When AngelegtAm is omitted, getdate() fills in the server's local time. The column
            // stays nullable, so an explicit NULL is still accepted.
            lDBDef.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            lDBDef.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            lDBDef.CommandCreate += "    LastChanged timestamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== Benutzer =====

            #region ===== Kunde =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Kunde";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Kunde\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // Every column except the key and istDeaktiviert is nullable, so a row can be created
            // with no name or address data.
            lDBDef.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed width. A shorter value such as 'abc' is stored padded with 7
            // trailing spaces.
            lDBDef.CommandCreate += "    SVNr CHAR(10),\r\n";
            lDBDef.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            lDBDef.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            lDBDef.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            lDBDef.CommandCreate += "    Name NVARCHAR(100),\r\n";
            lDBDef.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            lDBDef.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            lDBDef.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            lDBDef.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            lDBDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    AltbestandKey INT,\r\n";
            lDBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== Kunde =====

            #region ===== Lieferant =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Lieferant";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Lieferant\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Name and ManuelleAnlage are the only columns without a default that must be supplied
            // on insert.
            lDBDef.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            lDBDef.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            lDBDef.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            lDBDef.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // UniqueSearchKey has no UNIQUE constraint, so duplicate values are accepted at the
            // database level.
            lDBDef.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            lDBDef.CommandCreate += "    AltbestandKey INT,\r\n";
            lDBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== Lieferant =====

            #region ===== Parameter =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Parameter";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Parameter\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // Every NOT NULL column in this table has a default and all the others are nullable.
            // As a result, INSERT INTO Parameter DEFAULT VALUES succeeds and yields empty strings,
            // zeros and the listed defaults.
            lDBDef.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            lDBDef.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            lDBDef.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            // The three date settings and LieferantNr are plain integers defaulting to 0.
            // LieferantNr has no REFERENCES clause, so 0 is accepted even though no Lieferant key
            // is 0.
            lDBDef.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // This line is a SQL comment, so no Signatur column is created. Its \r\n ending keeps
            // the next column definition active.
            lDBDef.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            lDBDef.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            lDBDef.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            lDBDef.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            lDBDef.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            lDBDef.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            lDBDef.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            lDBDef.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            lDBDef.CommandCreate += "    StammURL nvarchar(500),\r\n";
            lDBDef.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            // This column defaults to -1 instead of 0, unlike the other integer settings in this
            // table.
            lDBDef.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
            lDBDef.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            lDBDef.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== Parameter =====

            #region ===== Abschluss =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Abschluss";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Abschluss\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // Jahr, both dates, both numbers, Status and Typ are required on every insert.
            lDBDef.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            lDBDef.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            lDBDef.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            lDBDef.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            lDBDef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            lDBDef.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            lDBDef.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // Both signature columns reference Benutzer's primary key and are nullable. Benutzer
            // is added earlier, so the constraint can be created.
            lDBDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            lDBDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            lDBDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            lDBDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            lDBDef.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) removes the fixed length limit of the other text columns.
            lDBDef.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            lDBDef.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            lDBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    AltbestandKey INT,\r\n";
            lDBDef.CommandCreate += "    LastChanged timestamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            lDBDef = new DBDefinition();
            // The single column is a nullable BIT and there is no primary key, so the table can
            // hold any number of identical rows.
            lDBDef.Name = "AbschlussCheck";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "  CanDo BIT\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== Abschluss =====

            #region ==== Beleg ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Beleg";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Beleg\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // Beleg has the most incoming references in this method: Position, BelegConf and
            // DokumentZuordnung all point at it.
            lDBDef.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            lDBDef.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            lDBDef.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE and keep no time of day, while the Sig_ date
            // columns are datetime.
            lDBDef.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            lDBDef.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            lDBDef.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            lDBDef.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            lDBDef.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            // Both partner references are nullable, so one row may name a Kunde, a Lieferant, both
            // or neither.
            lDBDef.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            lDBDef.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            lDBDef.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            lDBDef.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            lDBDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            lDBDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            lDBDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // These three columns reference Beleg itself, which SQL Server allows inside the same
            // CREATE TABLE. They are nullable, so the first row can be inserted without pointing
            // at another.
            lDBDef.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            lDBDef.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            lDBDef.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            lDBDef.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    AltbestandKey INT,\r\n";
            lDBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            // Index entries set only CommandIndex and no Name, and they follow the Beleg table
            // entry.
            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // The index is keyed on AnbruchZu and also stores BelegNr. A query filtering on
            // AnbruchZu and reading only BelegNr can therefore be answered from the index alone.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // Key order is Jahr then IstEBBeleg. Seeks work on Jahr alone or on both columns, but
            // not on IstEBBeleg alone.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // This index leads with IstEBBeleg, then Sig_Signator and Jahr, so it supports filters
            // that start with those columns in that order.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // Keyed on Jahr only, with BelegNr and LastChanged stored as included columns.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // This reverses the previous index: BelegNr is the key and Jahr and LastChanged are
            // included.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== Beleg ====

            #region ===== Position =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Position";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Position\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // BelegNr and StaerkeStueckNr are NOT NULL foreign keys, so both the Beleg and the
            // StaerkeStueck row must exist before a Position row is inserted.
            lDBDef.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            lDBDef.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            lDBDef.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            lDBDef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            // NULL is written out explicitly. It has the same effect as leaving it off, as with
            // the other nullable columns.
            lDBDef.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            lDBDef.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            lDBDef.CommandCreate += "    StueckVoll INTEGER,\r\n";
            lDBDef.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL without a default, so every insert must state it.
            lDBDef.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            lDBDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            lDBDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            lDBDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // The self-reference is nullable, so a row may point to another Position or to none.
            lDBDef.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            lDBDef.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            lDBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // The composite key on BelegNr and PositionNr lets a query filtering on BelegNr read
            // those rows in PositionNr order from the index.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // StaerkeStueckNr leads the key, followed by BelegNr and Menge, so all three values
            // can be read from the index without touching the table.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // The key is BelegNr then LastChanged.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = "";
            // A single-column index on JournalNummer, which is NOT NULL in Position.
            lDBDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lstCreates.Add(lDBDef);

            #endregion ===== Position =====

            #region ==== BelegConf ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "BelegConf";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE BelegConf\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // The tab characters inside these strings are whitespace only and do not change the
            // statement.
            lDBDef.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
            // This fragment adds a tab followed by a line break, and SQL Server treats it as
            // whitespace.
            lDBDef.CommandCreate += "	\r\n";
            // BuchungsDatum is required but defaults to getdate(), so omitting it stores the
            // insert time.
            lDBDef.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
            lDBDef.CommandCreate += "	ConfDatum datetime,\r\n";
            // ConfStatus is NOT NULL with default 0, so new rows start at status 0.
            lDBDef.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
            lDBDef.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
            lDBDef.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
            lDBDef.CommandCreate += "	AllPositionsOk BIT,\r\n";
            // UploadSystemId matches the bigint key type of UploadSystem but has no REFERENCES
            // clause. UploadSystem is also only added further down.
            lDBDef.CommandCreate += "	UploadSystemId bigint,\r\n";
            lDBDef.CommandCreate += "	UploadTries int,\r\n";
            lDBDef.CommandCreate += "	FirstTry datetime,\r\n";
            lDBDef.CommandCreate += "	LastTry datetime,\r\n";
            lDBDef.CommandCreate += "	LastChanged timestamp\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            // BelegOrigPosition and BelegConfPosition have identical column layouts and both
            // reference BelegConf, which is added just before them.
            lDBDef.Name = "BelegOrigPosition";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            lDBDef.CommandCreate += "	\r\n";
            lDBDef.CommandCreate += "	OrigPosNr INT,\r\n";
            lDBDef.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            // Menge is the only NOT NULL column besides the key, using the same DECIMAL(10,3)
            // range as Position.
            lDBDef.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.Name = "BelegConfPosition";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            lDBDef.CommandCreate += "	\r\n";
            lDBDef.CommandCreate += "	OrigPosNr INT,\r\n";
            lDBDef.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            lDBDef.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== BelegConf ====

            #region ===== Protokoll =====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Protokoll";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Protokoll\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // Protokoll has no foreign keys. DokumentZuordnung references it, so it must be added
            // before that table.
            lDBDef.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            lDBDef.CommandCreate += "    Node NVARCHAR(16),\r\n";
            lDBDef.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            lDBDef.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            lDBDef.CommandCreate += "    Buchungsjahr INT,\r\n";
            lDBDef.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            lDBDef.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            lDBDef.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            lDBDef.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            lDBDef.CommandCreate += "    Typ INTEGER\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ===== Protokoll =====

            #region ==== DokumentZuordnung ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "DokumentZuordnung";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue must be supplied on every insert, while ReorgFlag defaults to 0.
            lDBDef.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            lDBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // All four references are nullable and their tables are added earlier. The table does
            // not force any particular one, or any number of them, to be set.
            lDBDef.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            lDBDef.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            lDBDef.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
            lDBDef.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== DokumentZuordnung ====

            #region ==== DokumentDBInfo ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "DokumentDBInfo";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Jahr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            // DBVersion defaults to 100 when omitted, and the other four columns must be supplied.
            lDBDef.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== DokumentDBInfo ====

            #region ==== Dokument ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "Dokument";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE Dokument\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Both DokumentZuordnungNr and DokumentDBInfoNr are NOT NULL foreign keys, so a
            // Dokument row needs both parents to exist.
            lDBDef.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            lDBDef.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            // Typ is NVARCHAR(5) and NOT NULL, so each row needs a type text of at most five
            // characters.
            lDBDef.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Seiten int NOT NULL,\r\n";
            lDBDef.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // This line is a SQL comment, so no Daten column is created.
            lDBDef.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            lDBDef.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            // DokumentdatenId is required but has no REFERENCES clause, so its value is not
            // checked against any table.
            lDBDef.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            // Here the index text is built in a local string and then assigned. The result is the
            // same as appending to CommandIndex directly.
            string strIndexCommand = "";
            strIndexCommand = "";
            // CREATE INDEX without CLUSTERED builds a nonclustered index. Its keys are
            // DokumentZuordnungNr then DokumentNr, both ascending.
            strIndexCommand += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            strIndexCommand += "(\r\n";
            strIndexCommand += "  DokumentZuordnungNr ASC,\r\n";
            strIndexCommand += "  DokumentNr ASC\r\n";
            strIndexCommand += ")\r\n";
            lDBDef = new DBDefinition();
            lDBDef.CommandIndex = strIndexCommand;
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lstCreates.Add(lDBDef);




            #endregion ==== Dokument ====

            #region ==== TemporaryScan ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "TemporaryScan";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // TemporaryScan holds image data next to several nullable text fields, and only the
            // key and Rotation are NOT NULL.
            lDBDef.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            lDBDef.CommandCreate += "	SortOrderId int,\r\n";
            lDBDef.CommandCreate += "	QueueId int,\r\n";
            // ClientAliveSystemId is a bigint like the ClientAliveSystem key but has no REFERENCES
            // clause.
            lDBDef.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
            lDBDef.CommandCreate += "	Typ nvarchar(10),\r\n";
            lDBDef.CommandCreate += "	SVNr nvarchar(50),\r\n";
            lDBDef.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
            lDBDef.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
            lDBDef.CommandCreate += "	NAR nvarchar(50),\r\n";
            lDBDef.CommandCreate += "	HERNAR nvarchar(50),\r\n";
            // Rotation is required and defaults to 0, the same as in Dokument.
            lDBDef.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "	LastChanged timestamp,\r\n";
            // Each varbinary(max) column can store up to 2 GB, and all three may be NULL.
            lDBDef.CommandCreate += "	ImageBytes varbinary(max),\r\n";
            lDBDef.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
            lDBDef.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== TemporaryScan ====

            #region ==== TemporaryScanChangeset ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "TemporaryScanChangeset";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // The key column has the same name as its table. Changeset is a bigint and Zeilen an
            // int, both nullable.
            lDBDef.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            lDBDef.CommandCreate += "	Changeset bigint,\r\n";
            lDBDef.CommandCreate += "	Zeilen int\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== TemporaryScanChangeset ====

            #region ==== TemporaryCheckDisable ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "TemporaryCheckDisable";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // The single nullable int column has no key, so repeated values and multiple rows are
            // allowed.
            lDBDef.CommandCreate += "	Value int\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== TemporaryCheckDisable ====

            #region ==== CREATE TABLE TempLockTable(Id INT) ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "TempLockTable(Id";
            lDBDef.CommandCreate = "";
            // The whole statement sits on one line and is added under the Name shown above.
            lDBDef.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== CREATE TABLE TempLockTable(Id INT) ====

            #region ==== UmbuchungTransaction ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "UmbuchungTransaction";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // Besides the key, only Beschreibung may be NULL. Rueckgaengig defaults to 0 and Datum
            // to the insert time.
            lDBDef.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
            lDBDef.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.Name = "PosUmbuchungen";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // Every column except Menge is NOT NULL. TransId has no REFERENCES clause, so it is
            // not checked against UmbuchungTransaction.
            lDBDef.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	PositionNr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Menge decimal(10,3),\r\n";
            lDBDef.CommandCreate += "	TransId int NOT NULL\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.Name = "PosUmbuchungenEB";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // The Old/New pairs for position number and quantity are nullable, while the
            // Suchtmittel and StaerkeStueck pairs and TransId are required.
            lDBDef.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Jahr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	SumMenge decimal(10,3),\r\n";
            lDBDef.CommandCreate += "	OldPosNr int,\r\n";
            lDBDef.CommandCreate += "	OldMenge decimal(10,3),\r\n";
            lDBDef.CommandCreate += "	NewPosNr int,\r\n";
            lDBDef.CommandCreate += "	NewMenge decimal(10,3),\r\n";
            lDBDef.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	TransId int NOT NULL\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.Name = "UmbuchungOrigData";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            // DataType, OldId and TransId are required. The XML text and its version number may be
            // NULL.
            lDBDef.CommandCreate += "	DataType int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	OldId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	TransId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	XMLInformationDDVersion int,\r\n";
            lDBDef.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);

            lDBDef = new DBDefinition();
            lDBDef.Name = "PosUmbuchungenLieferant";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // The key column is named like the one in PosUmbuchungen, but each table has its own
            // IDENTITY sequence starting at 1.
            lDBDef.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	TransId int NOT NULL\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== UmbuchungTransaction ====

            #region ==== PZNBarcode ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "PZNBarcode";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // PZN is limited to 7 characters here, while the other PZN columns in this method
            // allow 8. EAN allows up to 13.
            lDBDef.CommandCreate += "	PZN nvarchar(7) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
            // A rowversion column is always filled by the server, so the NOT NULL never needs a
            // value from the insert.
            lDBDef.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== PZNBarcode ====

            #region ==== DatendienstInfo ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "DatendienstInfo";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // Typ, Datum, Quelle and Success must be supplied. Einspieldatum defaults to the
            // insert time.
            lDBDef.CommandCreate += "	Typ int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            lDBDef.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            lDBDef.CommandCreate += "	Quelle int NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Success bit NOT NULL,\r\n";
            lDBDef.CommandCreate += "	Status nvarchar(100)\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== DatendienstInfo ====

            #region ==== UploadSystem ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "UploadSystem";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            lDBDef.CommandCreate += "(\r\n";
            // The key is a bigint identity, like ClientAliveSystem's, and BelegConf.UploadSystemId
            // has the same type.
            lDBDef.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            lDBDef.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
            lDBDef.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
            lDBDef.CommandCreate += "	ThreadId nvarchar(50),\r\n";
            lDBDef.CommandCreate += "	Node nvarchar(25),\r\n";
            // DeleteFlag defaults to 0, so new rows start unmarked.
            lDBDef.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== UploadSystem ====

            #region ==== ClientAliveSystem ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "ClientAliveSystem";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            lDBDef.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
            lDBDef.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
            lDBDef.CommandCreate += "	ClientName nvarchar(50),\r\n";
            lDBDef.CommandCreate += "	Node nvarchar(25),\r\n";
            lDBDef.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            // Both BIT flags default to 0.
            lDBDef.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== ClientAliveSystem ====

            #region ==== UpdateInfo ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "UpdateInfo";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            lDBDef.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            lDBDef.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            // Typ is CHAR(1), exactly one character. An empty string is stored as a single space.
            lDBDef.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== UpdateInfo ====

            #region ==== LoginInfo ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "LoginInfo";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // UserId is nullable and has no REFERENCES clause, so it is not checked against
            // Benutzer.
            lDBDef.CommandCreate += "	UserId int,\r\n";
            lDBDef.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== LoginInfo ====

            #region ==== DownloadInfo ====
            lDBDef = new DBDefinition();
            lDBDef.Name = "DownloadInfo";
            lDBDef.CommandCreate = "";
            lDBDef.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            lDBDef.CommandCreate += "(\r\n";
            lDBDef.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            lDBDef.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            lDBDef.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            lDBDef.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            // CheckedTime and LastModifiedDate are both required, and ResultText is optional up to
            // 255 characters.
            lDBDef.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
            lDBDef.CommandCreate += "	ResultText nvarchar(255)\r\n";
            lDBDef.CommandCreate += ")\r\n";
            lstCreates.Add(lDBDef);
            #endregion ==== DownloadInfo ====




        }
    }
}
