/*
 * Builds a full SQL Server schema as data and runs none of it. Blocks create a DBDefinition, set
 * one command string on it (CommandCreate for a table, CommandIndex for an index, CommandUpdate
 * for a data statement) and append it to lstCreates, a collection this method shares with the rest
 * of the class. The order of appends is the only ordering the definitions carry. Every table named
 * in a REFERENCES clause is appended before the tables that point at it, so running the list front
 * to back never meets a missing foreign-key target, apart from a table referencing itself. Only
 * table entries get a Name; index and update entries leave it unset.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion025 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Fills lstCreates in a single pass and returns nothing. No position or dependency field
        /// is set on any entry, so moving a block changes the order consumers see and can put a
        /// table ahead of a table it references.
        /// </summary>
        public void InitTables()
        {
            // The variable is reused for every block. Each block assigns a new DBDefinition before
            // setting properties, so a later assignment never changes an entry already passed to
            // lstCreates.
            DBDefinition item = null;

            # region "DBVersion"

            // The version table stores the version number as text in a single VARCHAR column. The
            // two entries that follow rewrite its content.
            item = new DBDefinition();
            item.Name = @"DBVersion";
            item.CommandCreate = "";
            // Every fragment ends with CR LF, so the concatenated script has one column per line.
            // This matters wherever a fragment carries a -- SQL comment, because that comment then
            // ends at the line break instead of swallowing the rest of the statement.
            item.CommandCreate += "CREATE TABLE DBVersion\r\n";
            item.CommandCreate += "(\r\n";
            // IDENTITY(1,1) starts at 1 and adds 1 per insert, so the first row gets 1 and the
            // next gets 2. Identity values freed by deletes are not handed out again.
            item.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // This DELETE and the INSERT after it are separate entries without a Name. Run in this
            // order, they leave exactly one row in DBVersion. DELETE does not reset the identity,
            // so if a row with id 1 existed, the new row gets id 2.
            item = new DBDefinition();
            item.CommandUpdate = "";
            item.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            item.CommandUpdate = "";
            // The literal 25 is an integer. SQL Server converts it implicitly for the VARCHAR
            // column, so the stored value is the text '25'.
            item.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (25) \r\n";
            lstCreates.Add(item);

            #endregion

            #region "ChangesetInformation"

            // The primary key column has the same name as the table. The three counter columns and
            // Jahr are nullable, so a row inserted without them holds NULL, not 0.
            item = new DBDefinition();
            item.Name = "ChangesetInformation";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "    Jahr INT,\r\n";
            // bigint is eight bytes wide, the same width as a SQL Server timestamp value, so such
            // a value fits here after conversion.
            item.CommandCreate += "    PosLastChanged bigint,\r\n";
            item.CommandCreate += "    BelegLastChanged bigint,\r\n";
            item.CommandCreate += "    PositionsCount int\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "UebungsInfo"

            // Both flags are NOT NULL DEFAULT 0, so an INSERT that names neither column stores 0
            // in both. Only the identity key constrains the rows, so the table can hold more than
            // one row.
            item = new DBDefinition();
            item.Name = "UebungsInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion


            #region "Suchtmittel"

            // StaerkeStueck and SubstanzUmrechnung reference this table, so its entry has to stay
            // ahead of theirs in the list.
            item = new DBDefinition();
            item.Name = "Suchtmittel";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Bezeichnung, Typ, SG2_Kz, Einheit and ManuelleAnlage are NOT NULL without a default,
            // so every INSERT must supply them. The other BIT flags fall back to their defaults,
            // and DD_Eigenpflege is the only one that defaults to 1.
            item.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            item.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT accepts 0 to 255. A value such as 256 or -1 makes the statement fail instead
            // of wrapping.
            item.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            item.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            item.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            item.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            item.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            item.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            item.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // TimeStamp is SQL Server's rowversion: the server sets it from a database-wide
            // counter on every insert and update, and it cannot be written directly. A table may
            // have only one such column. Comparing a value read earlier with the current one tells
            // whether the row changed in between.
            item.CommandCreate += "    LastChanged TimeStamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Staerke Stueck"

            // Each row belongs to exactly one Suchtmittel. REFERENCES names no column, so it
            // resolves to the primary key of Suchtmittel, SuchtmittelNr, and a deleted or unknown
            // number is rejected.
            item = new DBDefinition();
            item.Name = "StaerkeStueck";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The -- starts a SQL comment inside the script. Only the CR LF at the end of this
            // fragment stops it at this line; without it, everything appended afterwards,
            // including the closing parenthesis, would be commented out. The same holds for the
            // two -- comments below.
            item.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            item.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    StueckZahl INTEGER,\r\n";
            item.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL without a default and has no REFERENCES clause, so every
            // INSERT must give it and the database checks nothing else about its value.
            item.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // NVARCHAR(8) holds at most eight characters. Under SQL Server's default settings, a
            // longer value makes the INSERT or UPDATE fail rather than being cut off.
            item.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            item.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            item.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            item.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            item.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            item.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            item.CommandCreate += "    LastChanged TimeStamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "SubstanzUmrechnung"

            // This table follows the same pattern as StaerkeStueck: a NOT NULL reference to
            // Suchtmittel, so its entry must come after Suchtmittel.
            item = new DBDefinition();
            item.Name = "SubstanzUmrechnung";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            item.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) has ten digits in total, three of them after the point, so the largest
            // value is 9999999.999. A value such as 12.3456 is rounded to 12.346 when stored.
            item.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            item.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            item.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            item.CommandCreate += "    LastChanged TimeStamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Benutzer"

            // Abschluss, Beleg, Position and DokumentZuordnung reference this table, so it is
            // created before all of them.
            item = new DBDefinition();
            item.Name = "Benutzer";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Benutzer\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName is non-Unicode VARCHAR, unlike the NVARCHAR name columns next to it.
            // The table has no UNIQUE constraint, so the schema itself accepts two rows with the
            // same BenutzerName.
            item.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            item.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            item.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            item.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            item.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            item.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // The flags from IstSuperUser through GeschaeftsPartner are NOT NULL with no default,
            // so each INSERT must set all of them. Only Signieren and istDeaktiviert fall back to
            // 0.
            item.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            item.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            item.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            item.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            item.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            item.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            item.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() supplies the server's local date and time, but only when the INSERT omits
            // the column. The column is nullable, so an explicit NULL is stored as given.
            item.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            item.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            item.CommandCreate += "    LastChanged timestamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Kunde"

            // Apart from the key and istDeaktiviert, every column here is nullable, so a customer
            // row can be inserted with nothing but defaults.
            item = new DBDefinition();
            item.Name = "Kunde";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Kunde\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed width: '12345' is stored padded with five spaces to ten
            // characters. SQL Server ignores trailing spaces when comparing with =, so a lookup
            // for '12345' still matches.
            item.CommandCreate += "    SVNr CHAR(10),\r\n";
            item.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            item.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            item.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            item.CommandCreate += "    Name NVARCHAR(100),\r\n";
            item.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            item.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            item.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            item.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            item.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            item.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            item.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    AltbestandKey INT,\r\n";
            item.CommandCreate += "    LastChanged TimeStamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Lieferant"

            // Name and ManuelleAnlage are the only NOT NULL columns without a default, so every
            // INSERT must supply both. DD_Eigenpflege defaults to 1, as it does in Suchtmittel.
            item = new DBDefinition();
            item.Name = "Lieferant";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Lieferant\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            item.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            item.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            item.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            item.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            item.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            item.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            item.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            item.CommandCreate += "    AltbestandKey INT,\r\n";
            item.CommandCreate += "    LastChanged TimeStamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Parameter"

            // Every NOT NULL column in this table has a default, so INSERT INTO Parameter DEFAULT
            // VALUES succeeds. It yields empty strings for Name, Strasse and Ort, 0 for most flags
            // and numbers, and 1 for SignaturAutomatisch.
            item = new DBDefinition();
            item.Name = "Parameter";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Parameter\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            item.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            item.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            item.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            // LieferantNr here is a plain integer with no REFERENCES clause, so its default 0 can
            // be stored even though Lieferant identities start at 1.
            item.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The leading -- keeps this column out of the created table. The CR LF ending limits
            // that comment to this one line.
            item.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            item.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            item.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            item.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";

            // The web service columns are all nullable, so a Parameter row can exist with none of
            // them set.
            item.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            item.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            item.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            item.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            item.CommandCreate += "    StammURL nvarchar(500),\r\n";

            item.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            // DRAMEVANMandantId defaults to -1 rather than 0 like the integer columns around it,
            // so a row created without it holds -1.
            item.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
            // AVSTNS is the only text column here whose default is a non-empty literal. A row
            // created without this column gets that literal, not an empty string.
            item.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            item.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";

            // SicherungsstreckeAktiv defaults to 0. The path and credential columns that follow
            // are nullable NVARCHAR(500), so they may stay empty while the flag is off.
            item.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            item.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            item.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";

            item.CommandCreate += "    LastChanged TimeStamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "SicherungsstreckeHistory"

            // Every column besides the key is NOT NULL without a default, so an insert must
            // provide DBName, FromPath, ToPath, CopyWhen and CopyStatus. Unlike most tables here,
            // it has no timestamp column.
            item = new DBDefinition();
            item.Name = "SicherungsstreckeHistory";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            item.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            item.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            item.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            item.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Abschluss"

            // The two Sig_ columns reference Benutzer, so this entry has to follow the Benutzer
            // entry.
            item = new DBDefinition();
            item.Name = "Abschluss";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Abschluss\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            item.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            item.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            item.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            item.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            item.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            item.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // Both signature references are nullable, so a row can exist unsigned. Once set, a
            // value must match an existing BenutzerNr, and that Benutzer row cannot be deleted
            // while it is referenced, because a REFERENCES clause with no action given means NO
            // ACTION.
            item.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            item.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            item.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            item.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            item.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            item.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) stores text up to about 2 GB, so the two remarks have no practical
            // length limit, unlike the sized text columns elsewhere.
            item.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            item.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            item.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    AltbestandKey INT,\r\n";
            item.CommandCreate += "    LastChanged timestamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "AbschlussCheck"

            // This table has a single nullable BIT column and no key, so it accepts any number of
            // rows, including duplicates and NULLs.
            item = new DBDefinition();
            item.Name = "AbschlussCheck";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "  CanDo BIT\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Beleg"

            // Beleg references Kunde, Lieferant and Benutzer, so it must come after all three. It
            // also references itself.
            item = new DBDefinition();
            item.Name = "Beleg";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Beleg\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            item.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            item.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE and hold no time of day, unlike the datetime
            // signature columns further down.
            item.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            item.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            item.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            item.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            item.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            item.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            item.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            item.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            item.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n"; //EB oder Normalbeleg
            item.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            item.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            item.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            item.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu point back into Beleg itself, which SQL
            // Server allows within one CREATE TABLE. All three are nullable, so a standalone row
            // is valid. A Beleg that another row points at cannot be deleted until those links are
            // cleared.
            item.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            item.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            item.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            item.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    AltbestandKey INT,\r\n";
            item.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // Each index entry indexes a table created earlier in the list, so it has to stay
            // after that table's entry. This one lets a search for rows whose AnbruchZu equals a
            // given BelegNr return their BelegNr from the index alone.
            item = new DBDefinition();
            item.CommandIndex = "";
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(item);

            // The bracketed [dbo].[Beleg] names the dbo schema explicitly, while the CREATE TABLE
            // uses the connection's default schema. Both name the same table only when that
            // default is dbo. The key order (Jahr, IstEBBeleg) supports filters on Jahr alone or
            // on Jahr plus IstEBBeleg, and Datum is included.
            item = new DBDefinition();
            item.CommandIndex = "";
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(item);

            // The key leads with IstEBBeleg, so a filter on Jahr alone cannot seek on this index.
            // It can seek on indBeleg_Jahr_EBBeleg above.
            item = new DBDefinition();
            item.CommandIndex = "";
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(item);

            // Reading BelegNr and LastChanged for all rows of one year can be served from this
            // index without touching the table rows.
            item = new DBDefinition();
            item.CommandIndex = "";
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(item);

            // Keyed by BelegNr, this index is a narrow copy that carries only Jahr and LastChanged
            // besides the key.
            item = new DBDefinition();
            item.CommandIndex = "";
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Position"

            // Position references Beleg, StaerkeStueck, Benutzer and itself, so it has to come
            // after the first three tables.
            item = new DBDefinition();
            item.Name = "Position";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Position\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            item.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            item.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            item.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            // Menge is required and uses the same DECIMAL(10,3) range as other quantities.
            // LagerstandSG3 is explicitly NULL-able and may stay empty.
            item.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            item.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            item.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            item.CommandCreate += "    StueckVoll INTEGER,\r\n";
            item.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL with no default, so every INSERT must state it.
            item.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            item.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            item.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            item.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            item.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // AnbruchZu links one Position to another row of the same table, mirroring the
            // self-reference in Beleg.
            item.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            item.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            item.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            item.CommandIndex = "";
            // With PositionNr as the second key column, the rows of one Beleg come out of this
            // index already ordered by PositionNr.
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            item.CommandIndex = "";
            // All three columns are key columns, so summing Menge per StaerkeStueckNr, optionally
            // limited to certain BelegNr values, can be read entirely from this index.
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            item.CommandIndex = @"";
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            item.CommandIndex = @"";
            // A lookup by JournalNummer can seek on this index. The column has no UNIQUE
            // constraint, so several rows may share a number.
            item.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            lstCreates.Add(item);

            #endregion

            #region "BelegConf"

            // BelegConf references Beleg through a nullable column, so a row may exist without a
            // Beleg. BuchungsDatum is filled by getdate() when omitted, and ConfStatus defaults to
            // 0.
            item = new DBDefinition();
            item.Name = "BelegConf";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE BelegConf\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
            item.CommandCreate += "	\r\n";
            item.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
            item.CommandCreate += "	ConfDatum datetime,\r\n";
            item.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
            item.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
            item.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
            item.CommandCreate += "	AllPositionsOk BIT,\r\n";
            // UploadSystemId has the same bigint type as the UploadSystem key but no REFERENCES
            // clause. UploadSystem is created later in the list.
            item.CommandCreate += "	UploadSystemId bigint,\r\n";
            item.CommandCreate += "	UploadTries int,\r\n";
            item.CommandCreate += "	FirstTry datetime,\r\n";
            item.CommandCreate += "	LastTry datetime,\r\n";
            item.CommandCreate += "	LastChanged timestamp\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "BelegOrigPosition"

            // BelegOrigPosition and BelegConfPosition have identical column layouts. Both hang off
            // BelegConf through a nullable reference, so both must follow BelegConf.
            item = new DBDefinition();
            item.Name = "BelegOrigPosition";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            item.CommandCreate += "	\r\n";
            item.CommandCreate += "	OrigPosNr INT,\r\n";
            item.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            // Menge is the only required column besides the key. PZN shares the eight-character
            // limit of the other PZN columns.
            item.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            item.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "BelegConfPosition"

            item = new DBDefinition();
            item.Name = "BelegConfPosition";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            item.CommandCreate += "	\r\n";
            item.CommandCreate += "	OrigPosNr INT,\r\n";
            item.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            item.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            item.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Protokoll"

            // Protokoll has no foreign keys. BenutzerName is stored as text, so rows keep the name
            // as written even if the Benutzer row changes or is removed.
            item = new DBDefinition();
            item.Name = "Protokoll";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Protokoll\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            item.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            item.CommandCreate += "    Node NVARCHAR(16),\r\n";
            item.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            item.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            item.CommandCreate += "    Buchungsjahr INT,\r\n";
            item.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            item.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            item.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            item.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            item.CommandCreate += "    Typ INTEGER\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "DokumentZuordnung"

            // All four references are nullable, and nothing in the schema requires that any one of
            // them be set. The entry must follow Beleg, Protokoll, Abschluss and Benutzer.
            item = new DBDefinition();
            item.Name = "DokumentZuordnung";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            item.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            item.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            item.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
            item.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "DokumentDBInfo"

            // Dokument references this table, so its entry comes first. DBVersion defaults to 100
            // when an insert omits it.
            item = new DBDefinition();
            item.Name = "DokumentDBInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            item.CommandCreate += "    Jahr int NOT NULL,\r\n";
            item.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            item.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            item.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion

            #region "Dokument"

            // Both references here are NOT NULL, so a Dokument row needs an existing
            // DokumentZuordnung and an existing DokumentDBInfo.
            item = new DBDefinition();
            item.Name = "Dokument";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE Dokument\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            item.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            item.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            item.CommandCreate += "    Seiten int NOT NULL,\r\n";
            item.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // The -- keeps the Daten column out of the table. DokumentdatenId is a plain required
            // integer with no REFERENCES clause.
            item.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            item.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            item.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            item.CommandIndex = "";
            // The index lists documents of one DokumentZuordnungNr in ascending DokumentNr order,
            // matching the sequence in which identity values were handed out.
            item.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            item.CommandIndex += "(\r\n";
            item.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            item.CommandIndex += "  DokumentNr ASC\r\n";
            item.CommandIndex += ")\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            lstCreates.Add(item);

            #endregion

            #region "TemporaryScan"

            // TemporaryScan has no foreign keys. Its three varbinary(max) columns each hold up to
            // about 2 GB of bytes, and Rotation defaults to 0.
            item = new DBDefinition();
            item.Name = "TemporaryScan";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            item.CommandCreate += "	SortOrderId int,\r\n";
            item.CommandCreate += "	QueueId int,\r\n";
            // ClientAliveSystemId matches the bigint key type of ClientAliveSystem but has no
            // REFERENCES clause. ClientAliveSystem is created later in the list.
            item.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
            item.CommandCreate += "	Typ nvarchar(10),\r\n";
            item.CommandCreate += "	SVNr nvarchar(50),\r\n";
            item.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
            item.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
            item.CommandCreate += "	NAR nvarchar(50),\r\n";
            item.CommandCreate += "	HERNAR nvarchar(50),\r\n";
            item.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "	LastChanged timestamp,\r\n";
            item.CommandCreate += "	ImageBytes varbinary(max),\r\n";
            item.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
            item.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // As in ChangesetInformation, the identity key column has the same name as its table.
            item = new DBDefinition();
            item.Name = "TemporaryScanChangeset";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	Changeset bigint,\r\n";
            item.CommandCreate += "	Zeilen int\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // This table has a single nullable int column and no key, so rows are neither unique
            // nor required to have a value.
            item = new DBDefinition();
            item.Name = "TemporaryCheckDisable";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	Value int\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            item = new DBDefinition();
            item.Name = "TempLockTable(Id";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(item);

            // Rueckgaengig defaults to 0, and Datum is filled with the server's current time when
            // an INSERT omits it.
            item = new DBDefinition();
            item.Name = "UmbuchungTransaction";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            item.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
            item.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // All identifiers here, including TransId, are plain int columns without REFERENCES,
            // so the database checks no link for any of them. Menge is the only nullable column.
            item = new DBDefinition();
            item.Name = "PosUmbuchungen";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            item.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            item.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            item.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            item.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            item.CommandCreate += "	PositionNr int NOT NULL,\r\n";
            item.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
            item.CommandCreate += "	Menge decimal(10,3),\r\n";
            item.CommandCreate += "	TransId int NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // Like PosUmbuchungen, this table has no foreign keys. Only the Old/New position and
            // quantity columns and SumMenge may be NULL.
            item = new DBDefinition();
            item.Name = "PosUmbuchungenEB";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            item.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            item.CommandCreate += "	Jahr int NOT NULL,\r\n";
            item.CommandCreate += "	SumMenge decimal(10,3),\r\n";
            item.CommandCreate += "	OldPosNr int,\r\n";
            item.CommandCreate += "	OldMenge decimal(10,3),\r\n";
            item.CommandCreate += "	NewPosNr int,\r\n";
            item.CommandCreate += "	NewMenge decimal(10,3),\r\n";
            item.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            item.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            item.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            item.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            item.CommandCreate += "	TransId int NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // DataType, OldId and TransId are required. XMLInformation is nvarchar(max) and may be
            // left NULL together with XMLInformationDDVersion.
            item = new DBDefinition();
            item.Name = "UmbuchungOrigData";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            item.CommandCreate += "	DataType int NOT NULL,\r\n";
            item.CommandCreate += "	OldId int NOT NULL,\r\n";
            item.CommandCreate += "	TransId int NOT NULL,\r\n";
            item.CommandCreate += "	XMLInformationDDVersion int,\r\n";
            item.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // The key column is named PosUmbuchungId, as in PosUmbuchungen, but the two tables
            // keep separate identity sequences, so equal numbers in both tables are unrelated.
            item = new DBDefinition();
            item.Name = "PosUmbuchungenLieferant";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            item.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
            item.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
            item.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            item.CommandCreate += "	TransId int NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // PZN and EAN are both required. Declaring the timestamp NOT NULL changes nothing in
            // practice, since the server fills that column on every insert.
            item = new DBDefinition();
            item.Name = "PZNBarcode";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	PZN nvarchar(7) NOT NULL,\r\n";
            item.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
            item.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // Typ, Datum, Quelle and Success must be supplied, while Einspieldatum falls back to
            // getdate().
            item = new DBDefinition();
            item.Name = "DatendienstInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	Typ int NOT NULL,\r\n";
            item.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            item.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            item.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            item.CommandCreate += "	Quelle int NOT NULL,\r\n";
            item.CommandCreate += "	Success bit NOT NULL,\r\n";
            item.CommandCreate += "	Status nvarchar(100)\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // The bigint identity allows far more rows than the int keys elsewhere. ThreadStart
            // and ThreadLastAlive are required with no default.
            item = new DBDefinition();
            item.Name = "UploadSystem";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
            item.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
            item.CommandCreate += "	ThreadId nvarchar(50),\r\n";
            item.CommandCreate += "	Node nvarchar(25),\r\n";
            item.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // ClientStart and ClientLastAlive are required. DeleteFlag and Scan default to 0.
            item = new DBDefinition();
            item.Name = "ClientAliveSystem";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
            item.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
            item.CommandCreate += "	ClientName nvarchar(50),\r\n";
            item.CommandCreate += "	Node nvarchar(25),\r\n";
            item.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // Typ is CHAR(1), so any value is stored as exactly one character. FileSize,
            // LastModifiedDate, Typ and FileId are required.
            item = new DBDefinition();
            item.Name = "UpdateInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            item.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            item.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            item.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
            item.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // UserId is nullable and has no REFERENCES clause, so a row may name no user or a
            // number absent from Benutzer.
            item = new DBDefinition();
            item.Name = "LoginInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	UserId int,\r\n";
            item.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            // Every column except ResultText is required, and no column has a default, so each
            // insert must give Typ, FileSize, LastModifiedDate and CheckedTime.
            item = new DBDefinition();
            item.Name = "DownloadInfo";
            item.CommandCreate = "";
            item.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            item.CommandCreate += "(\r\n";
            item.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            item.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            item.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            item.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            item.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
            item.CommandCreate += "	ResultText nvarchar(255)\r\n";
            item.CommandCreate += ")\r\n";
            lstCreates.Add(item);

            #endregion
        }
    }
}
