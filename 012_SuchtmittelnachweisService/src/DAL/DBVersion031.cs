/*
 * Builds the schema for database version 31 as an ordered list of DBDefinition entries in
 * lstCreates. InitTables only appends entries; it runs no SQL itself. Most entries carry a table
 * Name plus a CREATE TABLE statement in CommandCreate. Others carry only an index statement in
 * CommandIndex, or only a data statement in CommandUpdate, which the DBVersion block uses to clear
 * the version table and record 31. Every table that a REFERENCES clause names is added before the
 * table that names it, and each index comes after its table. The SQL uses SQL Server syntax:
 * IDENTITY, TIMESTAMP (rowversion), NVARCHAR(MAX) and INCLUDE indexes.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion031 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// The order of the Add calls is the order of entries in lstCreates. If the entries run in
        /// that order, moving a region above the table it references makes its REFERENCES clause
        /// name a table that does not exist yet. Nothing checks for entries already in the list, so
        /// a second call appends every entry again.
        /// </summary>
        public void InitTables()
        {
            #region DBVersion
            // The one variable dbd is reused for every entry. Each block assigns a fresh
            // DBDefinition before setting fields, so values set for one entry never carry into the
            // next.
            DBDefinition dbd;
            dbd = new DBDefinition();
            // Table entries set Name to the table their CREATE statement builds, here DBVersion.
            // The data and index entries further down leave Name unset.
            dbd.Name = "DBVersion";
            dbd.CommandCreate = "";
            // Each fragment ends with \r\n, so the command keeps one SQL line per fragment. After
            // the five fragments in this block, CommandCreate holds five lines, from CREATE TABLE
            // down to the closing parenthesis.
            dbd.CommandCreate += "CREATE TABLE DBVersion\r\n";
            dbd.CommandCreate += "(\r\n";
            // IDENTITY(1,1) numbers rows from 1 upward in steps of 1. An INTEGER column stops at
            // 2147483647, and inserts fail once that value is used.
            dbd.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The version is stored as text in a VARCHAR column and is NOT NULL, so every version
            // row must carry a value.
            dbd.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);

            // This entry has no Name and no CommandCreate. It only carries a data statement in
            // CommandUpdate, which works on the table created by the entry before it.
            dbd = new DBDefinition();
            dbd.CommandUpdate = "";
            // With no WHERE clause, this DELETE removes every row. Only the INSERT that follows is
            // left in the table.
            dbd.CommandUpdate += "DELETE FROM DBVersion\r\n";

            lstCreates.Add(dbd);

            // The DELETE entry must stay before this one. If they were swapped, the DELETE would
            // remove the row just inserted and leave DBVersion empty.
            dbd = new DBDefinition();
            dbd.CommandUpdate = "";
            // The integer literal 31 goes into the VARCHAR version column, and SQL Server converts
            // it implicitly to the text '31'. This value matches the 031 in the class name.
            dbd.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (31) \r\n";

            lstCreates.Add(dbd);
            #endregion

            #region ChangesetInformation
            // Creates a table with no REFERENCES clause. It is neither referenced by nor
            // references any table created here, so its place in the list has no effect on foreign
            // keys.
            dbd = new DBDefinition();
            dbd.Name = "ChangesetInformation";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            dbd.CommandCreate += "(\r\n";
            // The identity key column has the same name as its table. Queries must qualify or
            // alias it wherever both names could be confused.
            dbd.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "    Jahr INT,\r\n";
            // These two bigint columns and PositionsCount are nullable and have no default, so a
            // row can be inserted with only Jahr or even with nothing at all.
            dbd.CommandCreate += "    PosLastChanged bigint,\r\n";
            dbd.CommandCreate += "    BelegLastChanged bigint,\r\n";
            dbd.CommandCreate += "    PositionsCount int\r\n";
            dbd.CommandCreate += ")\r\n";

            lstCreates.Add(dbd);
            #endregion

            #region UebungsInfo
            // Every NOT NULL column here has a default, so INSERT INTO UebungsInfo DEFAULT VALUES
            // succeeds and yields a row with UebungsDatenbank 0 and Dirty 0.
            dbd = new DBDefinition();
            dbd.Name = "UebungsInfo";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Suchtmittel
            // StaerkeStueck and SubstanzUmrechnung both reference this table, so it must be
            // created before them. The list keeps that order.
            dbd = new DBDefinition();
            dbd.Name = "Suchtmittel";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Bezeichnung, Typ, SG2_Kz, Einheit and ManuelleAnlage are NOT NULL without a default.
            // Every insert must supply all five, or SQL Server rejects the row.
            dbd.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            dbd.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT holds 0 to 255. A Typ value of 256 or below 0 fails on insert.
            dbd.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            dbd.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            dbd.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // DD_Eigenpflege is the only bit in this table that defaults to 1. A row inserted
            // without it counts as 1, while DD_Exportiert, IstDeaktiviert and IstAnbruchZulaessig
            // start at 0.
            dbd.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dbd.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // In SQL Server, TimeStamp is a rowversion. The server fills it with a new,
            // database-wide increasing 8-byte value on every insert and update, so callers never
            // write it, and a changed value shows that the row was modified. A table may have only
            // one such column.
            dbd.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbd.CommandCreate += ")\r\n";

            lstCreates.Add(dbd);
            #endregion

            #region StaerkeStueck
            dbd = new DBDefinition();
            dbd.Name = "StaerkeStueck";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES with only a table name binds to that table's primary key, here
            // SuchtmittelNr. Without an ON DELETE clause the action is NO ACTION, so deleting a
            // Suchtmittel row that still has StaerkeStueck rows fails.
            dbd.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The text after -- is a SQL comment inside the command. It ends at the \r\n, so the
            // next column is still parsed. Without the line break, every column after this one
            // would become part of the comment.
            dbd.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            dbd.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    StueckZahl INTEGER,\r\n";
            dbd.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL with no default, so an insert must always give it, unlike the
            // bit flags around it that default to 0.
            dbd.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // PZN is nullable and holds up to eight characters. Nothing here makes it unique
            // across rows.
            dbd.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dbd.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            dbd.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            dbd.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbd.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            dbd.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dbd.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region SubstanzUmrechnung
            // Second table that references Suchtmittel. It must follow Suchtmittel in the list for
            // its REFERENCES clause to resolve.
            dbd = new DBDefinition();
            dbd.Name = "SubstanzUmrechnung";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            dbd.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) keeps 10 digits, 3 of them after the point. The largest value is
            // 9999999.999, and 12.5 is stored as 12.500.
            dbd.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            dbd.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dbd.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbd.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Benutzer
            // Abschluss, Beleg, Position and DokumentZuordnung all reference Benutzer, so it is
            // created before every one of them.
            dbd = new DBDefinition();
            dbd.Name = "Benutzer";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Benutzer\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName is NOT NULL but has no UNIQUE constraint, so the schema itself accepts
            // two users with the same name.
            dbd.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            dbd.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            dbd.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // IstSuperUser through GeschaeftsPartner are NOT NULL with no default, so an insert
            // must name each of them. Signieren and istDeaktiviert can be left out and become 0.
            dbd.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // When an insert omits AngelegtAm, getdate() fills it with the server's local date and
            // time at insert time. An explicit NULL still stores NULL, because the column allows
            // it.
            dbd.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            dbd.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            dbd.CommandCreate += "    LastChanged timestamp\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Kunde
            // Kunde is referenced by Beleg.KundeNr and is added before Beleg.
            dbd = new DBDefinition();
            dbd.Name = "Kunde";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Kunde\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed length, so shorter values are padded with trailing spaces. A
            // 9-character value comes back as 10 characters unless callers trim it.
            dbd.CommandCreate += "    SVNr CHAR(10),\r\n";
            dbd.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            dbd.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            dbd.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            dbd.CommandCreate += "    Name NVARCHAR(100),\r\n";
            dbd.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            dbd.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            dbd.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            dbd.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            dbd.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    AltbestandKey INT,\r\n";
            dbd.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbd.CommandCreate += ")\r\n";

            lstCreates.Add(dbd);
            #endregion

            #region Lieferant
            // Lieferant is referenced by Beleg.LieferantNr and is added before Beleg.
            dbd = new DBDefinition();
            dbd.Name = "Lieferant";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Lieferant\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            dbd.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            dbd.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // As in Suchtmittel, DD_Eigenpflege defaults to 1 and DD_Exportiert to 0.
            dbd.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dbd.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            // ManuelleAnlage has no default, unlike the other bits here, so every insert into
            // Lieferant must supply it along with Name.
            dbd.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // UniqueSearchKey is a plain nullable column. No UNIQUE constraint or index is
            // declared on it.
            dbd.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            dbd.CommandCreate += "    AltbestandKey INT,\r\n";
            dbd.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Parameter
            // Every NOT NULL column in Parameter has a default, so INSERT INTO Parameter DEFAULT
            // VALUES produces a complete row. The nullable columns start as NULL.
            dbd = new DBDefinition();
            dbd.Name = "Parameter";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Parameter\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            dbd.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            dbd.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            dbd.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            // LieferantNr has no REFERENCES clause. Lieferant identities start at 1, so the
            // default 0 matches no supplier row, and the schema does not check that a value
            // matches one.
            dbd.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The whole line is a SQL comment inside the command, so no Signatur column is
            // created. Its \r\n ends the comment, which keeps SignaturAutomatisch on the next line
            // as a real column.
            dbd.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            dbd.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            dbd.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            dbd.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            dbd.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            dbd.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            dbd.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            dbd.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            dbd.CommandCreate += "    StammURL nvarchar(500),\r\n";
            dbd.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            // DRAMEVANMandantId defaults to -1 rather than 0. Code that reads the column must
            // treat -1 as the value of a row that never set it.
            dbd.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
            dbd.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            dbd.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            dbd.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            dbd.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            dbd.CommandCreate += "    LagerstandsAnzeigeAuswahl INT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    SuchtmittelauswahlSortierung INT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    SuchtmittelauswahlDeaktivierte INT NOT NULL DEFAULT 0,\r\n";


            // Declaring NULL explicitly makes these columns nullable whatever the session's
            // ANSI_NULL_DFLT setting is. Columns with no NULL or NOT NULL follow that setting.
            dbd.CommandCreate += "    SGERezeptNr int NULL,\r\n";
            dbd.CommandCreate += "    SGERezConn nvarchar(200) NULL,\r\n";
            dbd.CommandCreate += "    DisableSGERez bit NOT NULL DEFAULT 0,\r\n";


            // LastChanged is the last column, and the text before the closing parenthesis has no
            // trailing comma.
            dbd.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbd.CommandCreate += ")\r\n";

            lstCreates.Add(dbd);
            #endregion

            #region SicherungsstreckeHistory
            // Apart from the identity, all five columns are NOT NULL with no default. A history
            // row can only be written with its database name, both paths, the copy time and a
            // status.
            dbd = new DBDefinition();
            dbd.Name = "SicherungsstreckeHistory";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            dbd.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            dbd.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            // CopyWhen is datetime, so both date and time of the copy are kept, while CopyStatus
            // is a plain integer with no range enforced.
            dbd.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            dbd.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Abschluss
            // Abschluss references Benutzer twice and is itself referenced by DokumentZuordnung,
            // so it sits between those two in the list.
            dbd = new DBDefinition();
            dbd.Name = "Abschluss";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Abschluss\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbd.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            dbd.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            dbd.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            dbd.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // JournalNummerVon and JournalNummerBis are nullable. No CHECK constraint ties them to
            // each other or to JournalNummer.
            dbd.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            dbd.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // Both signature columns are nullable foreign keys. A NULL is not checked against
            // Benutzer, so a record can exist before anyone signs it, but any non-NULL value must
            // match an existing BenutzerNr.
            dbd.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbd.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbd.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbd.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            dbd.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            dbd.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) removes the length limit of the other text columns. Values can grow up
            // to about 2 GB.
            dbd.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            dbd.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            dbd.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    AltbestandKey INT,\r\n";
            dbd.CommandCreate += "    LastChanged timestamp\r\n";
            dbd.CommandCreate += ")\r\n";

            lstCreates.Add(dbd);
            #endregion

            #region AbschlussCheck
            // One nullable BIT column with no key or identity. Nothing limits the table to one
            // row, and any row may hold 0, 1 or NULL.
            dbd = new DBDefinition();
            dbd.Name = "AbschlussCheck";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "  CanDo BIT\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Beleg
            // Beleg references Kunde, Lieferant and Benutzer, which are all added earlier.
            // Position, BelegConf and DokumentZuordnung reference Beleg, so they come later.
            dbd = new DBDefinition();
            dbd.Name = "Beleg";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Beleg\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbd.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            dbd.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE and keep no time of day, while the signature
            // columns are datetime and keep both.
            dbd.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            dbd.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            dbd.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            dbd.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            dbd.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable foreign keys. The schema allows a row with
            // either, both or neither, so the business rule for which one applies lives outside
            // these constraints.
            dbd.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            dbd.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            dbd.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            dbd.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbd.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbd.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbd.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu reference Beleg itself. A self-reference may
            // be declared in the same CREATE TABLE. While another row points at a Beleg row
            // through any of them, that row cannot be deleted.
            dbd.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            dbd.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            dbd.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            dbd.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    AltbestandKey INT,\r\n";
            dbd.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);

            // Index entries set only CommandIndex and no Name. Each one is added after the CREATE
            // TABLE entry of its table, because the index needs the table to exist.
            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // INCLUDE stores BelegNr in the index leaf pages without making it part of the key.
            // Lookups by AnbruchZu that only need BelegNr can be answered from this index alone.
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // Brackets delimit the schema and column names. [dbo].[Beleg] names the same table as
            // plain Beleg when dbo is the default schema.
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // Key column order decides which searches can seek. This index serves filters on
            // IstEBBeleg, or IstEBBeleg with Sig_Signator, or all three columns. A filter on Jahr
            // alone cannot seek on it.
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // Keyed on Jahr only, with BelegNr and the rowversion included, so the rows of one
            // year and their change markers can be read from the index without touching the table.
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // CREATE INDEX without CLUSTERED or NONCLUSTERED creates a nonclustered index, so it
            // matches the explicit NONCLUSTERED indexes above.
            dbd.CommandIndex += "CREATE INDEX indBeleg_BelegNr_AnbruchZu ON Beleg(BelegNr, AnbruchZu)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // This and the next five indexes each pair BelegNr with one reference column:
            // Korrigiert, KorrigiertVon, LieferantNr, Sig_Signator, Sig_Erfasser and KundeNr.
            dbd.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Korrigiert ON Beleg(BelegNr, Korrigiert)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KorrigiertVon ON Beleg(BelegNr, KorrigiertVon)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE INDEX indBeleg_BelegNr_LieferantNr ON Beleg(BelegNr, LieferantNr)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Signator ON Beleg(BelegNr, Sig_Signator)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Erfasser ON Beleg(BelegNr, Sig_Erfasser)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KundeNr ON Beleg(BelegNr, KundeNr)\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Position
            // Position references Beleg, StaerkeStueck and Benutzer, all created earlier, and is
            // referenced by nothing except its own AnbruchZu column.
            dbd = new DBDefinition();
            dbd.Name = "Position";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Position\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // BelegNr is a NOT NULL foreign key, so every position must belong to an existing
            // Beleg, and a Beleg with positions cannot be deleted.
            dbd.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            dbd.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            // StaerkeStueckNr is nullable, so a position may exist without a StaerkeStueck
            // reference. A non-NULL value must match an existing row.
            dbd.CommandCreate += "    StaerkeStueckNr INTEGER REFERENCES StaerkeStueck,\r\n";
            // Menge is required and limited to 9999999.999, while LagerstandSG3 uses the same
            // precision but may be NULL.
            dbd.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            dbd.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            dbd.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            dbd.CommandCreate += "    StueckVoll INTEGER,\r\n";
            dbd.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            dbd.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbd.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbd.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbd.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // A self-reference like Beleg.AnbruchZu, so one position can point to another position
            // row.
            dbd.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            dbd.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dbd.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // Keyed on BelegNr, then PositionNr, so the positions of one Beleg can be found and
            // read in PositionNr order.
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // With StaerkeStueckNr first, the index supports seeks per StaerkeStueck. BelegNr and
            // Menge are key columns too, so summing Menge per StaerkeStueck needs no table access.
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(dbd);
            
            dbd = new DBDefinition();

            lstCreates.Add(dbd);
            #endregion

            #region BelegConf
            // BelegConf references Beleg and is referenced by BelegOrigPosition and
            // BelegConfPosition, so it sits between them in the list.
            dbd = new DBDefinition();
            dbd.Name = "BelegConf";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE BelegConf\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            dbd.CommandCreate += "\t\r\n";
            // BuchungsDatum is NOT NULL with a getdate() default, so an insert may omit it and
            // gets the server time of the insert.
            dbd.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            dbd.CommandCreate += "\tConfDatum datetime,\r\n";
            dbd.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            dbd.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            dbd.CommandCreate += "\tWarehouseJobNumber NVARCHAR(20),\r\n";
            dbd.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId is bigint to match UploadSystem.UploadSystemId but has no REFERENCES
            // clause. The later position of UploadSystem in the list therefore causes no error,
            // and the value is not checked against that table.
            dbd.CommandCreate += "\tUploadSystemId bigint,\r\n";
            dbd.CommandCreate += "\tUploadTries int,\r\n";
            dbd.CommandCreate += "\tFirstTry datetime,\r\n";
            dbd.CommandCreate += "\tLastTry datetime,\r\n";
            dbd.CommandCreate += "\tLastChanged timestamp\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // Keyed on BuchungsDatum, then BelegNr, so rows can be read in booking time order,
            // with BelegNr available without a table lookup.
            dbd.CommandIndex += "CREATE INDEX indBelegConf_Buchungsdatum ON BelegConf(Buchungsdatum, BelegNr)\r\n";            
            lstCreates.Add(dbd);
            #endregion

            #region BelegOrigPosition
            // Same column layout as BelegConfPosition below. Both reference BelegConf, and in both
            // the BelegConfNr link is nullable while Menge is required.
            dbd = new DBDefinition();
            dbd.Name = "BelegOrigPosition";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dbd.CommandCreate += "\t\r\n";
            dbd.CommandCreate += "\tOrigPosNr INT,\r\n";
            dbd.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            dbd.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dbd.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region BelegConfPosition
            dbd = new DBDefinition();
            dbd.Name = "BelegConfPosition";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tBelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dbd.CommandCreate += "\t\r\n";
            dbd.CommandCreate += "\tOrigPosNr INT,\r\n";
            dbd.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            dbd.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dbd.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Protokoll
            // Protokoll has no foreign keys of its own and is added before DokumentZuordnung,
            // which references it.
            dbd = new DBDefinition();
            dbd.Name = "Protokoll";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Protokoll\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbd.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            dbd.CommandCreate += "    Node NVARCHAR(16),\r\n";
            dbd.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            dbd.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            dbd.CommandCreate += "    Buchungsjahr INT,\r\n";
            dbd.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            dbd.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            dbd.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            dbd.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            dbd.CommandCreate += "    Typ INTEGER\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region DokumentZuordnung
            // All four links are nullable foreign keys. One assignment row can point to a Beleg, a
            // Protokoll, an Abschluss, a Benutzer or any mix of them, and only IstQueue must be
            // given.
            dbd = new DBDefinition();
            dbd.Name = "DokumentZuordnung";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            dbd.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            dbd.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            dbd.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
            dbd.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            dbd.CommandIndex += "CREATE INDEX indDokumentzuordnung_BelegNr ON DokumentZuordnung (BelegNr)\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region DokumentDBInfo
            // Created, Jahr, DBGuid and Name are NOT NULL with no default. DBVersion may be left
            // out and then takes the default 100.
            dbd = new DBDefinition();
            dbd.Name = "DokumentDBInfo";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            dbd.CommandCreate += "    Jahr int NOT NULL,\r\n";
            dbd.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            dbd.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            dbd.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region Dokument
            // Both DokumentZuordnungNr and DokumentDBInfoNr are NOT NULL foreign keys. A document
            // row needs both parent rows to exist first, which is why both tables are added
            // earlier.
            dbd = new DBDefinition();
            dbd.Name = "Dokument";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE Dokument\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            dbd.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            dbd.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbd.CommandCreate += "    Seiten int NOT NULL,\r\n";
            dbd.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // This line is only a SQL comment, so no Daten column is created. DokumentdatenId is a
            // plain NOT NULL integer with no REFERENCES clause.
            dbd.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            dbd.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            dbd.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            dbd.CommandIndex = "";
            // The index statement spans several fragments. Like the CREATE TABLE commands, it
            // relies on the \r\n endings to keep the lines apart.
            dbd.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            dbd.CommandIndex += "(\r\n";
            dbd.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            dbd.CommandIndex += "  DokumentNr ASC\r\n";
            dbd.CommandIndex += ")\r\n";
            lstCreates.Add(dbd);

            dbd = new DBDefinition();
            lstCreates.Add(dbd);
            #endregion

            #region TemporaryScan
            // ClientAliveSystemId is bigint to match ClientAliveSystem but carries no foreign key.
            // The three varbinary(max) columns hold binary data of up to about 2 GB each.
            dbd = new DBDefinition();
            dbd.Name = "TemporaryScan";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            dbd.CommandCreate += "\tSortOrderId int,\r\n";
            dbd.CommandCreate += "\tQueueId int,\r\n";
            dbd.CommandCreate += "\tClientAliveSystemId bigint,\r\n";
            dbd.CommandCreate += "\tTyp nvarchar(10),\r\n";
            dbd.CommandCreate += "\tSVNr nvarchar(50),\r\n";
            dbd.CommandCreate += "\tRezeptNr nvarchar(50),\r\n";
            dbd.CommandCreate += "\tSGVignetteNr nvarchar(50),\r\n";
            dbd.CommandCreate += "\tNAR nvarchar(50),\r\n";
            dbd.CommandCreate += "\tHERNAR nvarchar(50),\r\n";
            dbd.CommandCreate += "\tRotation int NOT NULL DEFAULT 0,\r\n";
            // The rowversion column need not be last. SQL Server maintains it wherever it is
            // declared.
            dbd.CommandCreate += "\tLastChanged timestamp,\r\n";
            dbd.CommandCreate += "\tImageBytes varbinary(max),\r\n";
            dbd.CommandCreate += "\tImageBytesLowRes varbinary(max),\r\n";
            dbd.CommandCreate += "\tImageBytesHighRes varbinary(max),\r\n";
            dbd.CommandCreate += "\tMetadataText nvarchar(100)\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region TemporaryScanChangeset
            // As in ChangesetInformation, the identity key column has the same name as its table.
            dbd = new DBDefinition();
            dbd.Name = "TemporaryScanChangeset";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tChangeset bigint,\r\n";
            dbd.CommandCreate += "\tZeilen int\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region TemporaryCheckDisable
            // One nullable int column with no key. The schema does not limit how many rows it
            // holds.
            dbd = new DBDefinition();
            dbd.Name = "TemporaryCheckDisable";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tValue int\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region TemporaryLockTable
            dbd = new DBDefinition();
            dbd.Name = "TempLockTable(Id";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region UmbuchungTransaction
            // Rueckgaengig defaults to 0 and Datum to the insert time, so a row can be created
            // with only Beschreibung.
            dbd = new DBDefinition();
            dbd.Name = "UmbuchungTransaction";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbd.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
            dbd.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region PosUmbuchungen
            // TransId, PositionNr and the suchtmittel and StaerkeStueck id columns are plain NOT
            // NULL integers with no REFERENCES. Values are not checked against
            // UmbuchungTransaction, Position or the master tables.
            dbd = new DBDefinition();
            dbd.Name = "PosUmbuchungen";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbd.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dbd.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dbd.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tPositionNr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tIstEBBeleg bit NOT NULL,\r\n";
            dbd.CommandCreate += "\tMenge decimal(10,3),\r\n";
            dbd.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region PosUmbuchungenEB
            // Like PosUmbuchungen, this table links to a transaction only through TransId, with no
            // foreign key. The Old and New position and quantity columns are nullable, while the
            // ids and BelegNr are required.
            dbd = new DBDefinition();
            dbd.Name = "PosUmbuchungenEB";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbd.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tJahr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tSumMenge decimal(10,3),\r\n"; ;
            dbd.CommandCreate += "\tOldPosNr int,\r\n"; ;
            dbd.CommandCreate += "\tOldMenge decimal(10,3),\r\n";
            dbd.CommandCreate += "\tNewPosNr int,\r\n"; ;
            dbd.CommandCreate += "\tNewMenge decimal(10,3),\r\n";
            dbd.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dbd.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dbd.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region UmbuchungOrigData
            // XMLInformation is nvarchar(max), and XMLInformationDDVersion is a nullable integer
            // stored beside it. OldId and TransId are required but not enforced as foreign keys.
            dbd = new DBDefinition();
            dbd.Name = "UmbuchungOrigData";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbd.CommandCreate += "\tDataType int NOT NULL,\r\n";
            dbd.CommandCreate += "\tOldId int NOT NULL,\r\n";
            dbd.CommandCreate += "\tTransId int NOT NULL,\r\n";
            dbd.CommandCreate += "\tXMLInformationDDVersion int,\r\n"; ;
            dbd.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region PosUmbuchungenLieferant
            // Records supplier reassignment per Beleg. All ids are NOT NULL, and none is a foreign
            // key.
            dbd = new DBDefinition();
            dbd.Name = "PosUmbuchungenLieferant";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbd.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";            
            dbd.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
            dbd.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dbd.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region PZNBarcode
            // PZN holds up to 8 and EAN up to 13 characters, both required. No uniqueness is
            // declared, so the same pair can be stored more than once.
            dbd = new DBDefinition();
            dbd.Name = "PZNBarcode";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tPZN nvarchar(8) NOT NULL,\r\n";
            dbd.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
            dbd.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region DatendienstInfo
            // Einspieldatum defaults to the insert time, while Datum, Typ, Quelle and Success must
            // be supplied.
            dbd = new DBDefinition();
            dbd.Name = "DatendienstInfo";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tTyp int NOT NULL,\r\n";
            dbd.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            dbd.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            dbd.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            dbd.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            dbd.CommandCreate += "\tStatus nvarchar(100)\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region UploadSystem
            // The bigint identity runs up to 9223372036854775807, far beyond the int identities of
            // most tables. DeleteFlag defaults to 0.
            dbd = new DBDefinition();
            dbd.Name = "UploadSystem";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            dbd.CommandCreate += "\tNode nvarchar(25),\r\n";
            dbd.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region ClientAliveSystem
            // Scan and DeleteFlag both default to 0. ClientStart and ClientLastAlive are NOT NULL
            // with no default, so each insert must set both times.
            dbd = new DBDefinition();
            dbd.Name = "ClientAliveSystem";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tClientName nvarchar(50),\r\n";
            dbd.CommandCreate += "\tNode nvarchar(25),\r\n";
            dbd.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region UpdateInfo
            // Typ is char(1), a single fixed-length character. FileSize, LastModifiedDate, Typ and
            // FileId must always be given.
            dbd = new DBDefinition();
            dbd.Name = "UpdateInfo";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dbd.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dbd.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            dbd.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region LoginInfo
            // UserId is a nullable int with no REFERENCES Benutzer, so a login row can hold an id
            // that matches no user.
            dbd = new DBDefinition();
            dbd.Name = "LoginInfo";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tUserId int,\r\n";
            dbd.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region DownloadInfo
            // CheckedTime and LastModifiedDate are both required datetimes, and ResultText is
            // optional with up to 255 characters.
            dbd = new DBDefinition();
            dbd.Name = "DownloadInfo";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dbd.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dbd.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
            dbd.CommandCreate += "\tResultText nvarchar(255)\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion

            #region GestohlenInfo
            // The last entry in the list. FromNr and ToNr are required bigints with no CHECK that
            // FromNr is at most ToNr.
            dbd = new DBDefinition();
            dbd.Name = "GestohlenInfo";
            dbd.CommandCreate = "";
            dbd.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
            dbd.CommandCreate += "(\r\n";
            dbd.CommandCreate += "\tGestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbd.CommandCreate += "\tFromNr bigint NOT NULL,\r\n";
            dbd.CommandCreate += "\tToNr bigint NOT NULL,\r\n";
            dbd.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            dbd.CommandCreate += ")\r\n";
            lstCreates.Add(dbd);
            #endregion
        }
    }
}
