/*
 * Builds, inside InitTables, the ordered list of SQL Server statements that define schema version
 * 32. Each table, index and version-marker statement is wrapped in its own DBDefinition and
 * appended to the inherited lstCreates list. Table entries carry a Name and a CommandCreate text,
 * index entries carry CommandIndex, and the DBVersion reset carries CommandUpdate. Nothing is
 * executed here; the list is only filled, so whatever reads lstCreates decides when the statements
 * run. The append order keeps every table that is the target of a REFERENCES clause ahead of the
 * tables that point to it.
 */
using DAL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion032 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends entries to lstCreates in one fixed sequence and returns nothing. The list is not
        /// cleared first, so calling this twice on the same instance adds every definition a second
        /// time.
        /// </summary>
        public void InitTables()
        {
            DBDefinition db = null;

            // Each block creates a new DBDefinition, fills one command text and appends it. db is
            // only a working variable reused from block to block.
            db = new DBDefinition();
            db.Name = "DBVersion";
            db.CommandCreate = "";
            // Every fragment ends in \r\n, so the finished statement has one clause per line. This
            // also matters for the "--" SQL comments used further down, which end at the next line
            // break.
            db.CommandCreate += "CREATE TABLE DBVersion\r\n";
            db.CommandCreate += "(\r\n";
            // IDENTITY(1,1) numbers rows from 1 upward in steps of 1. Every table in this schema
            // uses this pattern for its key column, so no generated key is ever 0 or negative.
            db.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            db.CommandCreate += ")\r\n";
            // Each referenced table is added before every table that references it, which SQL
            // Server requires when the entries run from front to back. For example, Suchtmittel
            // comes before StaerkeStueck, and Benutzer before Abschluss, Beleg and Position.
            lstCreates.Add(db);
            // These two entries carry only CommandUpdate and no Name. Run as DELETE then INSERT,
            // they leave DBVersion with exactly one row. If the two Add calls were swapped, the
            // delete would remove the row just inserted and leave the table empty.
            db = new DBDefinition();
            db.CommandUpdate = "";
            db.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(db);
            db = new DBDefinition();
            db.CommandUpdate = "";
            // The integer literal 32 is converted implicitly for the VARCHAR Versionsnummer
            // column, so the stored value is the text "32", which matches the number in the class
            // name.
            db.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (32) \r\n";
            lstCreates.Add(db);

            // The key column of ChangesetInformation has the same name as the table. Every other
            // column is nullable: a year, two bigint values and an int count, none of them tied to
            // another table by a foreign key.
            db = new DBDefinition();
            db.Name = "ChangesetInformation";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            db.CommandCreate += "    Jahr INT,\r\n";
            db.CommandCreate += "    PosLastChanged bigint,\r\n";
            db.CommandCreate += "    BelegLastChanged bigint,\r\n";
            db.CommandCreate += "    PositionsCount int\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Both BIT columns of UebungsInfo are NOT NULL with default 0. An INSERT that names
            // neither column therefore produces a row with both flags at 0.
            db = new DBDefinition();
            db.Name = "UebungsInfo";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Suchtmittel is the root of the substance tables. StaerkeStueck and
            // SubstanzUmrechnung reference it, so it must be added before both of them.
            db = new DBDefinition();
            db.Name = "Suchtmittel";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            db.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT keeps Typ within 0 to 255. A value outside that range makes the insert or
            // update fail instead of being truncated.
            db.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // Bezeichnung, Typ, SG2_Kz, Einheit and ManuelleAnlage are NOT NULL without a default,
            // so every insert into Suchtmittel must supply them. Among the flags with defaults,
            // DD_Eigenpflege starts at 1 and the others at 0.
            db.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            db.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            db.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // DatendienstGuid is nullable and has no default. It stays null unless a caller sets
            // it, both here and in StaerkeStueck, SubstanzUmrechnung and Lieferant.
            db.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            db.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            db.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // A SQL Server timestamp column is a rowversion. The server sets it on every insert
            // and update, it cannot be written directly, and a table may have only one. All
            // LastChanged columns in this schema use this type.
            db.CommandCreate += "    LastChanged TimeStamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Each StaerkeStueck row must point to an existing Suchtmittel. No ON DELETE clause is
            // given, so SQL Server refuses to delete a Suchtmittel while any StaerkeStueck row
            // still refers to it.
            db = new DBDefinition();
            db.Name = "StaerkeStueck";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES without a column list targets the primary key of the referenced table,
            // here SuchtmittelNr. The same short form is used for every foreign key in this
            // schema.
            db.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The "--" text is a SQL comment inside the statement. It swallows only the rest of
            // this fragment because the fragment ends in \r\n; without that line break, the
            // following column definitions would become comment too.
            db.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            db.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    StueckZahl INTEGER,\r\n";
            db.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is required, while StueckZahl and Staerke are nullable. HatStueckZahl
            // defaults to 0 independently of whether StueckZahl is filled.
            db.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // PZN is limited to 8 characters. The same width is used in SubstanzUmrechnung,
            // BelegOrigPosition, BelegConfPosition and PZNBarcode.
            db.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            db.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            db.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            db.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            db.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            db.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            db.CommandCreate += "    LastChanged TimeStamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);


            // SubstanzUmrechnung follows the StaerkeStueck pattern. Each row is bound to a
            // Suchtmittel through a required reference and carries its own PZN, an active flag
            // defaulting to 0 and a rowversion.
            db = new DBDefinition();
            db.Name = "SubstanzUmrechnung";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            db.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) allows ten digits in total with three after the point, so the largest
            // value is 9999999.999. The same type is used for every Menge column in this schema.
            db.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            db.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            db.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            db.CommandCreate += "    LastChanged TimeStamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);


            // Benutzer must precede Abschluss, Beleg, Position and DokumentZuordnung, which all
            // reference it. BenutzerName is VARCHAR rather than NVARCHAR and is limited to 20
            // characters.
            db = new DBDefinition();
            db.Name = "Benutzer";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Benutzer\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            db.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            db.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            db.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            // Salt and Passwort are stored as text of up to 200 characters. Passwort is required;
            // Salt may be null.
            db.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            db.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // The flags from IstSuperUser through GeschaeftsPartner have no default, so an insert
            // must set each of them. Only Signieren and istDeaktiviert fall back to 0.
            db.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            db.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            db.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            db.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            db.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            db.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            db.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() fills AngelegtAm with the current server date and time when an insert
            // omits the column. Unlike the other date columns here, it is nullable, so an explicit
            // NULL is still accepted.
            db.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            db.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            db.CommandCreate += "    LastChanged timestamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Apart from the key and the rowversion, istDeaktiviert is the only NOT NULL column in
            // Kunde. A customer row can therefore be created with every descriptive field empty.
            db = new DBDefinition();
            db.Name = "Kunde";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Kunde\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed-length, so a shorter SVNr value is padded with spaces to ten
            // characters when stored.
            db.CommandCreate += "    SVNr CHAR(10),\r\n";
            db.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            db.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            db.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            db.CommandCreate += "    Name NVARCHAR(100),\r\n";
            db.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            db.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            db.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            db.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            db.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            db.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            db.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    AltbestandKey INT,\r\n";
            db.CommandCreate += "    LastChanged TimeStamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Lieferant requires only Name and ManuelleAnlage on insert. DD_Eigenpflege defaults
            // to 1, and istDeaktiviert and DD_Exportiert to 0.
            db = new DBDefinition();
            db.Name = "Lieferant";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Lieferant\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            db.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            db.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            db.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            db.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            db.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            db.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            db.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            db.CommandCreate += "    AltbestandKey INT,\r\n";
            db.CommandCreate += "    LastChanged TimeStamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Every NOT NULL column in Parameter has a default, so a row can be inserted with
            // INSERT ... DEFAULT VALUES. For example, Name, Strasse and Ort then start as empty
            // strings, SignaturAutomatisch as 1, DRAMEVANMandantId as -1 and every other flag as
            // 0.
            db = new DBDefinition();
            db.Name = "Parameter";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Parameter\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            db.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            db.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            db.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            // LieferantNr here has no REFERENCES clause, so the default 0 is accepted. Identity
            // values in Lieferant start at 1, so the default matches no supplier row.
            db.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // This fragment is a SQL comment, so no Signatur column is created. The \r\n at its
            // end keeps the next column definition outside the comment.
            db.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            db.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            db.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            // Anbruch, DisableAutoRotate, WawiTyp and the three Suchtmittelauswahl/Lagerstand
            // settings are INT columns defaulting to 0. Their allowed values are not constrained
            // by the schema.
            db.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            db.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            db.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            db.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            db.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            db.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            db.CommandCreate += "    StammURL nvarchar(500),\r\n";
            db.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
            // AVSTNS is the only column in Parameter whose default is a non-empty string literal.
            // An insert that omits it stores that literal.
            db.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            db.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            db.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            db.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            db.CommandCreate += "    LagerstandsAnzeigeAuswahl INT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    SuchtmittelauswahlSortierung INT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    SuchtmittelauswahlDeaktivierte INT NOT NULL DEFAULT 0,\r\n";
            // SGERezeptNr and SGERezConn are declared NULL explicitly. The three Disable flags
            // that follow are NOT NULL with default 0.
            db.CommandCreate += "    SGERezeptNr int NULL,\r\n";
            db.CommandCreate += "    SGERezConn nvarchar(200) NULL,\r\n";
            db.CommandCreate += "    DisableSGERez bit NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DisableSGSchein bit NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    DisableSGScheinSharp bit NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    LastChanged TimeStamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);


            // SicherungsstreckeHistory has no foreign keys, and every column besides the key is
            // required. Each insert must provide DBName, both paths, CopyWhen and an integer
            // CopyStatus.
            db = new DBDefinition();
            db.Name = "SicherungsstreckeHistory";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            db.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            db.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            db.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            db.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);



            // Abschluss references Benutzer twice, through Sig_Erfasser and Sig_Signator. Both
            // columns and their date columns are nullable, so a row can exist before either is
            // set.
            db = new DBDefinition();
            db.Name = "Abschluss";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Abschluss\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            db.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            db.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            // AbschlussNummer and JournalNummer are required, while JournalNummerVon and
            // JournalNummerBis are optional. Status and Typ are TINYINT, limited to 0 to 255.
            db.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            db.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            db.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            db.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            db.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            db.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            db.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            db.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            db.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            db.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) lets Bemerkung and BemerkungAufgehoben exceed the 4000-character limit
            // that applies to a sized NVARCHAR.
            db.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            db.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            db.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    AltbestandKey INT,\r\n";
            db.CommandCreate += "    LastChanged timestamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // AbschlussCheck has a single nullable BIT column and no primary key. It can hold any
            // number of rows, including duplicates and nulls.
            db = new DBDefinition();
            db.Name = "AbschlussCheck";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "  CanDo BIT\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);



            // Beleg needs Kunde, Lieferant and Benutzer to exist first. It also points at itself
            // through Korrigiert, KorrigiertVon and AnbruchZu, which is allowed in the same CREATE
            // TABLE because the primary key is declared in that statement.
            db = new DBDefinition();
            db.Name = "Beleg";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Beleg\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            db.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            db.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum use DATE, which stores no time of day. The Sig_*_Datum
            // columns use datetime and keep the time.
            db.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            db.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            db.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            db.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            db.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable, so a Beleg may reference a customer, a
            // supplier, both or neither.
            db.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            db.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            db.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            db.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            db.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            db.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            db.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            db.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu reference the Beleg primary key. Without an
            // ON DELETE clause, a Beleg still named in any of these columns of another row cannot
            // be deleted.
            db.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            db.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            db.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            db.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    AltbestandKey INT,\r\n";
            db.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Index entries carry only CommandIndex and no Name. They must follow the CREATE TABLE
            // for Beleg, since an index cannot be built on a table that does not exist yet.
            db = new DBDefinition();
            db.CommandIndex = "";
            // INCLUDE stores BelegNr only at the leaf level. A lookup by AnbruchZu that needs
            // nothing but BelegNr is answered from the index without reading the table rows.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.CommandIndex = "";
            // The key is Jahr followed by IstEBBeleg, so the index can seek on Jahr alone or on
            // both columns. It returns BelegNr and Datum from its included columns.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(db);


            db = new DBDefinition();
            db.CommandIndex = "";
            // The key order is IstEBBeleg, Sig_Signator, Jahr. Seeks must constrain IstEBBeleg
            // first; a filter on Jahr alone cannot seek on this index.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(db);


            db = new DBDefinition();
            db.CommandIndex = "";
            // Keyed on Jahr with BelegNr and LastChanged included, this index returns the row
            // versions of one year's Beleg rows without reading the table.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.CommandIndex = "";
            // BelegNr is the primary key, which SQL Server makes the clustered index by default.
            // This narrower index keys on BelegNr again and carries only Jahr and LastChanged, so
            // a scan over those columns can read far fewer pages than the full rows.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(db);

            // Optimierung

            // SELECT COUNT(*) FROM [Beleg] WHERE [AnbruchZu]=@BELEG_NR
            {
                // Each block in this group adds a two-column index whose first key is BelegNr and
                // whose second is the column filtered in the query quoted above it. The braces
                // only group the statements; db is still the variable declared at the top of the
                // method.
                db = new DBDefinition();
                db.CommandIndex = "";
                db.CommandIndex += "CREATE INDEX indBeleg_BelegNr_AnbruchZu ON Beleg(BelegNr, AnbruchZu)\r\n";
                lstCreates.Add(db);
            }
            // SELECT COUNT(*) FROM [Beleg] WHERE [Korrigiert]=@BELEG_NR
            {
                db = new DBDefinition();
                db.CommandIndex = "";
                db.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Korrigiert ON Beleg(BelegNr, Korrigiert)\r\n";
                lstCreates.Add(db);
            }
            // SELECT COUNT(*) FROM [Beleg] WHERE [KorrigiertVon]=@BELEG_NR
            {
                db = new DBDefinition();
                db.CommandIndex = "";
                db.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KorrigiertVon ON Beleg(BelegNr, KorrigiertVon)\r\n";
                lstCreates.Add(db);
            }
            // SELECT COUNT(*) FROM [Beleg] b Where b.[LieferantNr]=@LIEFERANT_NR
            {
                db = new DBDefinition();
                db.CommandIndex = "";
                db.CommandIndex += "CREATE INDEX indBeleg_BelegNr_LieferantNr ON Beleg(BelegNr, LieferantNr)\r\n";
                lstCreates.Add(db);
            }
            // SELECT COUNT(*) FROM [Beleg] b Where b.[Sig_Signator]=@Sig_Signator
            {
                db = new DBDefinition();
                db.CommandIndex = "";
                db.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Signator ON Beleg(BelegNr, Sig_Signator)\r\n";
                lstCreates.Add(db);
            }
            // SELECT COUNT(*) FROM [Beleg] b Where b.[Sig_Erfasser]=@SIG_ERFASSER20
            {
                db = new DBDefinition();
                db.CommandIndex = "";
                db.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Erfasser ON Beleg(BelegNr, Sig_Erfasser)\r\n";
                lstCreates.Add(db);
            }
            // SELECT COUNT(*) FROM [Beleg] b Where b.[KundeNr]=@KundeNr
            {
                db = new DBDefinition();
                db.CommandIndex = "";
                db.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KundeNr ON Beleg(BelegNr, KundeNr)\r\n";
                lstCreates.Add(db);
            }


            // Position rows belong to a Beleg through the required BelegNr and optionally to a
            // StaerkeStueck. AnbruchZu points at another Position, so the table must come after
            // Beleg, StaerkeStueck and Benutzer.
            db = new DBDefinition();
            db.Name = "Position";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Position\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            db.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            db.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            db.CommandCreate += "    StaerkeStueckNr INTEGER REFERENCES StaerkeStueck,\r\n";
            // Menge is required. LagerstandSG3 has the same DECIMAL(10,3) range but may be null,
            // and AbgabeStueck and StueckVoll are optional integers.
            db.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            db.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            db.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            db.CommandCreate += "    StueckVoll INTEGER,\r\n";
            db.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert has no default, so every insert into Position must set it explicitly.
            // ReorgFlag and IstDokuZeile fall back to 0.
            db.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            db.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            db.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            db.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            db.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            db.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            db.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            db.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // The key is BelegNr then PositionNr, so the positions of one Beleg can be read from
            // this index in PositionNr order.
            db = new DBDefinition();
            db.CommandIndex = "";
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(db);


            db = new DBDefinition();
            db.CommandIndex = "";
            // All three columns are key columns. A filter on StaerkeStueckNr reads the matching
            // BelegNr and Menge values from the index alone.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.CommandIndex = "";
            // LastChanged is the second key column after BelegNr, so the row versions of one
            // Beleg's positions come out sorted.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.CommandIndex = "";
            // JournalNummer is indexed alone and has no included columns. Lookups by it must go
            // back to the table for any other column.
            db.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(db);
           


            // Datendienst - DD
            db = new DBDefinition();
            lstCreates.Add(db);


            // BelegConf rows optionally reference a Beleg. UploadSystemId is a plain bigint
            // without a foreign key, so it does not require UploadSystem, which is added later in
            // the list.
            db = new DBDefinition();
            db.Name = "BelegConf";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE BelegConf\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            // This fragment only adds an empty line to the statement and has no effect on the
            // table.
            db.CommandCreate += "\t\r\n";
            // BuchungsDatum defaults to the server time at insert, and ConfStatus to 0. ConfDatum,
            // AllPositionsOk, the try counter and both try times stay null until set.
            db.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            db.CommandCreate += "\tConfDatum datetime,\r\n";
            db.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            db.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            db.CommandCreate += "\tWarehouseJobNumber NVARCHAR(20),\r\n";
            db.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            db.CommandCreate += "\tUploadSystemId bigint,\r\n";
            db.CommandCreate += "\tUploadTries int,\r\n";
            db.CommandCreate += "\tFirstTry datetime,\r\n";
            db.CommandCreate += "\tLastTry datetime,\r\n";
            db.CommandCreate += "\tLastChanged timestamp\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.CommandIndex = "";
            // The key is Buchungsdatum then BelegNr, so rows can be read in booking-date order
            // together with their Beleg key.
            db.CommandIndex += "CREATE INDEX indBelegConf_Buchungsdatum ON BelegConf(Buchungsdatum, BelegNr)\r\n";
            lstCreates.Add(db);

            // BelegOrigPosition and BelegConfPosition have identical columns, and each row links
            // to one BelegConf through a nullable BelegConfNr. BelegConf must therefore be added
            // before either table.
            db = new DBDefinition();
            db.Name = "BelegOrigPosition";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            db.CommandCreate += "\t\r\n";
            db.CommandCreate += "\tOrigPosNr INT,\r\n";
            db.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            // Besides the key, Menge is the only required column. OrigPosNr, PZN and Bezeichnung
            // may be null.
            db.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            db.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.Name = "BelegConfPosition";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "\tBelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            db.CommandCreate += "\t\r\n";
            db.CommandCreate += "\tOrigPosNr INT,\r\n";
            db.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            db.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            db.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);


            // normale Tabellen

            db = new DBDefinition();
            // Protokoll has no foreign keys. DokumentZuordnung references it, so it is added
            // before that table.
            db.Name = "Protokoll";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Protokoll\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Only Zeitpunkt is required. Every other column, including Typ and the six year and
            // number columns, may be null.
            db.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            db.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            db.CommandCreate += "    Node NVARCHAR(16),\r\n";
            db.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            db.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            db.CommandCreate += "    Buchungsjahr INT,\r\n";
            db.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            db.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            db.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            db.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            db.CommandCreate += "    Typ INTEGER\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // DokumentZuordnung depends on Beleg, Protokoll, Abschluss and Benutzer, all added
            // earlier. Each of those four references is nullable.
            db = new DBDefinition();
            db.Name = "DokumentZuordnung";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue has no default and must be given on insert. ReorgFlag falls back to 0.
            db.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            db.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n"; // Feld - Beleg
            db.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n"; // Protokoll - beim Abschluss hat man keine Position/Beleg; die Dokumentenzuordnung ist daher ein Protokoll
            db.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n"; // Abschluss
            db.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n"; // der einzige direkte User
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.CommandIndex = "";
            // Indexing BelegNr lets the DokumentZuordnung rows of one Beleg be found with a seek
            // instead of a scan.
            db.CommandIndex += "CREATE INDEX indDokumentzuordnung_BelegNr ON DokumentZuordnung (BelegNr)\r\n";
            lstCreates.Add(db);


            // DokumentDBInfo must come before Dokument, which references it. Created, Jahr, DBGuid
            // and Name have no default, while DBVersion becomes 100 when omitted.
            db = new DBDefinition();
            db.Name = "DokumentDBInfo";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            db.CommandCreate += "    Jahr int NOT NULL,\r\n";
            db.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            db.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            db.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // Dokument needs both DokumentZuordnung and DokumentDBInfo to exist. DokumentdatenId
            // is a required plain INT without a foreign key.
            db = new DBDefinition();
            db.Name = "Dokument";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE Dokument\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            // SortIndex, Rotation and the three flags default to 0. An insert must still provide
            // DokumentZuordnungNr, Typ, Zeitpunkt, Seiten, DokumentDBInfoNr and DokumentdatenId.
            db.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            db.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            db.CommandCreate += "    Seiten int NOT NULL,\r\n";
            db.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // Because this fragment starts with "--", no Daten column is created, and Dokument
            // holds no binary content of its own.
            db.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            db.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            db.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            db = new DBDefinition();
            db.CommandIndex = "";
            // This index statement is spread over several fragments. Its key is
            // DokumentZuordnungNr then DokumentNr, both ascending, so the documents of one
            // assignment are read in DokumentNr order.
            db.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            db.CommandIndex += "(\r\n";
            db.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            db.CommandIndex += "  DokumentNr ASC\r\n";
            db.CommandIndex += ")\r\n";
            lstCreates.Add(db);


            db = new DBDefinition();
            lstCreates.Add(db);



            // Dies sind Tabellen, die immer leer von Quartal zu Quartal zu Quartal sind !!!!!!!!!!!!!!!!!!!
            db = new DBDefinition();
            // TemporaryScan has no foreign keys. ClientAliveSystemId and QueueId are plain
            // numbers, so rows can be inserted and deleted without regard to ClientAliveSystem.
            db.Name = "TemporaryScan";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            db.CommandCreate += "\tSortOrderId int,\r\n";
            db.CommandCreate += "\tQueueId int,\r\n";
            db.CommandCreate += "\tClientAliveSystemId bigint,\r\n";
            db.CommandCreate += "\tTyp nvarchar(10),\r\n";
            db.CommandCreate += "\tSVNr nvarchar(50),\r\n";
            db.CommandCreate += "\tRezeptNr nvarchar(50),\r\n";
            db.CommandCreate += "\tSGVignetteNr nvarchar(50),\r\n";
            db.CommandCreate += "\tNAR nvarchar(50),\r\n";
            db.CommandCreate += "\tHERNAR nvarchar(50),\r\n";
            // Rotation is the only NOT NULL column besides the key and the rowversion, and it
            // defaults to 0.
            db.CommandCreate += "\tRotation int NOT NULL DEFAULT 0,\r\n";
            db.CommandCreate += "\tLastChanged timestamp,\r\n";
            // Each of the three varbinary(max) columns can hold up to 2 GB of binary data per row.
            db.CommandCreate += "\tImageBytes varbinary(max),\r\n";
            db.CommandCreate += "\tImageBytesLowRes varbinary(max),\r\n";
            db.CommandCreate += "\tImageBytesHighRes varbinary(max),\r\n";
            db.CommandCreate += "\tMetadataText nvarchar(100)\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);

            // TemporaryScanChangeset keeps a bigint Changeset and an int Zeilen count. Nothing in
            // the schema ties it to TemporaryScan.
            db = new DBDefinition();
            db.Name = "TemporaryScanChangeset";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            db.CommandCreate += "\tChangeset bigint,\r\n";
            db.CommandCreate += "\tZeilen int\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);


            // TemporaryCheckDisable has a single nullable int column and no key, so duplicate and
            // null values are all accepted.
            db = new DBDefinition();
            db.Name = "TemporaryCheckDisable";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            db.CommandCreate += "(\r\n";
            db.CommandCreate += "\tValue int\r\n";
            db.CommandCreate += ")\r\n";
            lstCreates.Add(db);


            // The whole CREATE TABLE fits in one fragment here. The table has one nullable INT
            // column and no key.
            db = new DBDefinition();
            db.Name = "TempLockTable(Id";
            db.CommandCreate = "";
            db.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(db);

            // Für Umbuchung
            // und für DD
            {
                // UmbuchungTransaction gets Datum from getdate() and Rueckgaengig as 0 when an
                // insert leaves them out. Only the optional Beschreibung is then left to the
                // caller.
                db = new DBDefinition();
                db.Name = "UmbuchungTransaction";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                db.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
                db.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
                db.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

                // TransId here and in the following Umbuchung tables is a required int without
                // REFERENCES. The link to UmbuchungTransaction exists only by value, so the
                // database does not block deleting a transaction row while these rows still name
                // it.
                db = new DBDefinition();
                db.Name = "PosUmbuchungen";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                // The old and new Suchtmittel and StaerkeStueck numbers and PositionNr are
                // likewise stored without foreign keys. They remain valid values even after the
                // rows they name change or disappear.
                db.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
                db.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
                db.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
                db.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
                db.CommandCreate += "\tPositionNr int NOT NULL,\r\n";
                db.CommandCreate += "\tIstEBBeleg bit NOT NULL,\r\n";
                db.CommandCreate += "\tMenge decimal(10,3),\r\n";
                db.CommandCreate += "\tTransId int NOT NULL\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

                // PosUmbuchungenEB requires BelegNr, Jahr and the old and new Suchtmittel and
                // StaerkeStueck numbers. The position numbers and the three quantities may be
                // null.
                db = new DBDefinition();
                db.Name = "PosUmbuchungenEB";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                db.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
                db.CommandCreate += "\tJahr int NOT NULL,\r\n";
                db.CommandCreate += "\tSumMenge decimal(10,3),\r\n";
                db.CommandCreate += "\tOldPosNr int,\r\n";
                db.CommandCreate += "\tOldMenge decimal(10,3),\r\n";
                db.CommandCreate += "\tNewPosNr int,\r\n";
                db.CommandCreate += "\tNewMenge decimal(10,3),\r\n";
                db.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
                db.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
                db.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
                db.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
                db.CommandCreate += "\tTransId int NOT NULL\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

                // ist insgesamt nur für die umbuchung
                db = new DBDefinition();
                // UmbuchungOrigData stores a required DataType and OldId per TransId.
                // XMLInformation is optional nvarchar(max) text, and XMLInformationDDVersion is an
                // optional int beside it.
                db.Name = "UmbuchungOrigData";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                db.CommandCreate += "\tDataType int NOT NULL,\r\n";
                db.CommandCreate += "\tOldId int NOT NULL,\r\n";
                db.CommandCreate += "\tTransId int NOT NULL,\r\n";
                db.CommandCreate += "\tXMLInformationDDVersion int,\r\n";
                db.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);


                db = new DBDefinition();
                // PosUmbuchungenLieferant reuses the key column name PosUmbuchungId from
                // PosUmbuchungen. They are separate identity columns, each counting from 1 in its
                // own table.
                db.Name = "PosUmbuchungenLieferant";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                db.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
                db.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
                db.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
                db.CommandCreate += "\tTransId int NOT NULL\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

            }

            // Datendienst - Barcodes
            {
                // PZNBarcode requires both PZN, up to 8 characters, and EAN, up to 13. Its
                // rowversion is declared NOT NULL, which a timestamp column always is anyway.
                db = new DBDefinition();
                db.Name = "PZNBarcode";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tPZN nvarchar(8) NOT NULL,\r\n";
                db.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
                db.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

                db = new DBDefinition();
                // DatendienstInfo requires Typ, Datum, Quelle and Success. Einspieldatum falls
                // back to the server time, while Dateiversion and Status are optional.
                db.Name = "DatendienstInfo";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tTyp int NOT NULL,\r\n";
                db.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
                db.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
                db.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
                db.CommandCreate += "\tQuelle int NOT NULL,\r\n";
                db.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
                db.CommandCreate += "\tStatus nvarchar(100)\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

                
            }

            // Heartbeats
            {
                // UploadSystem uses a bigint identity, matching the type of
                // BelegConf.UploadSystemId. ThreadStart and ThreadLastAlive are required, and
                // DeleteFlag defaults to 0.
                db = new DBDefinition();
                db.Name = "UploadSystem";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE UploadSystem\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
                db.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
                db.CommandCreate += "\tThreadId nvarchar(50),\r\n";
                db.CommandCreate += "\tNode nvarchar(25),\r\n";
                db.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);


                // ClientAliveSystem mirrors UploadSystem with a bigint key, matching
                // TemporaryScan.ClientAliveSystemId. It has required start and last-alive times,
                // and both DeleteFlag and Scan default to 0.
                db = new DBDefinition();
                db.Name = "ClientAliveSystem";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
                db.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
                db.CommandCreate += "\tClientName nvarchar(50),\r\n";
                db.CommandCreate += "\tNode nvarchar(25),\r\n";
                db.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
                db.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);
            }

            // Info über die Updates
            {
                // UpdateInfo requires FileSize, LastModifiedDate, a one-character Typ and FileId.
                // Only FileInfoVersion is optional.
                db = new DBDefinition();
                db.Name = "UpdateInfo";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
                db.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
                db.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
                db.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
                db.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

                
                // LoginInfo.UserId has no foreign key to Benutzer and may be null. Only
                // LastLoginTime is required.
                db = new DBDefinition();
                db.Name = "LoginInfo";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE LoginInfo\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tUserId int,\r\n";
                db.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);
            }


            // Infos Downloads
            {
                // In DownloadInfo, the one-character Typ, FileSize, LastModifiedDate and
                // CheckedTime are required. ResultText is optional, up to 255 characters.
                db = new DBDefinition();
                db.Name = "DownloadInfo";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
                db.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
                db.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
                db.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
                db.CommandCreate += "\tResultText nvarchar(255)\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);
            }


            // Hechelliste
            {
                // GestohlenInfo holds two required bigint columns, FromNr and ToNr, plus a
                // rowversion. No constraint relates the two values to each other.
                db = new DBDefinition();
                db.Name = "GestohlenInfo";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tGestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                db.CommandCreate += "\tFromNr bigint NOT NULL,\r\n";
                db.CommandCreate += "\tToNr bigint NOT NULL,\r\n";
                db.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);
            }

            // Info über abgelehnte LS
            {
                // In LieferscheinInfo, only HatSG, HatSGSchein and BelegDatum are required. DDVers
                // is an optional datetime, and the number and archive fields are short optional
                // strings.
                db = new DBDefinition();
                db.Name = "LieferscheinInfo";
                db.CommandCreate = "";
                db.CommandCreate += "CREATE TABLE LieferscheinInfo\r\n";
                db.CommandCreate += "(\r\n";
                db.CommandCreate += "\tLieferscheinInfoNr int PRIMARY KEY identity(1, 1),\r\n";
                db.CommandCreate += "\tDDVers datetime,\r\n";
                db.CommandCreate += "\tHatSG bit NOT NULL,\r\n";
                db.CommandCreate += "\tHatSGSchein bit NOT NULL,\r\n";
                db.CommandCreate += "\tBelegDatum datetime NOT NULL,\r\n";
                db.CommandCreate += "\tBelegNummer nvarchar(20),\r\n";
                db.CommandCreate += "\tHUID nvarchar(20),\r\n";
                db.CommandCreate += "\tArchiveDocumentId nvarchar(50),\r\n";
                db.CommandCreate += "\tArchiveDocumentTyp nvarchar(5),\r\n";
                db.CommandCreate += "\tArchiveId nvarchar(5)\r\n";
                db.CommandCreate += ")\r\n";
                lstCreates.Add(db);

                // This index statement is placed in CommandCreate under a Name, the way tables
                // are, rather than in CommandIndex. It must still come after the CREATE TABLE for
                // LieferscheinInfo.
                db = new DBDefinition();
                db.Name = "indLieferscheinInfo_Nr";
                db.CommandCreate = "";
                // The key order is BelegNummer, ArchiveDocumentId, ArchiveId. Searches can seek on
                // BelegNummer alone or on any leading combination of these columns.
                db.CommandCreate += "CREATE INDEX indLieferscheinInfo_Nr ON LieferscheinInfo(BelegNummer, ArchiveDocumentId, ArchiveId)\r\n";
                lstCreates.Add(db);
            }
        }
    }
}
