/*
 * Builds the SQL Server schema for database version 33 as a list of DBDefinition entries, without
 * running any SQL here. InitTables appends the entries in a fixed order. Most entries carry a
 * CREATE TABLE text in CommandCreate, usually with the table name in Name. Other entries carry a
 * CREATE INDEX text in CommandIndex. Two entries carry CommandUpdate text that resets DBVersion to
 * a single row for version 33. Every table named in a REFERENCES clause, other than a table
 * pointing at itself, is appended before the tables that point to it, and each index comes after
 * its table.
 */
namespace SuchtmittelnachweisService.DAL
{
	public partial class DBVersion033 : DBVersionBase, IDBVersionInit
	{
		/// <summary>
		/// Fills the inherited lstCreates list and returns nothing. It never clears lstCreates, so
		/// a second call appends a second full set of the same definitions. Statements are built by
		/// string concatenation, with each piece ending in "\r\n". A maintainer adding a table must
		/// keep it after every table it references and before any table that references it.
		/// Otherwise a CREATE with a foreign key to a table that does not exist yet fails in SQL
		/// Server.
		/// </summary>
		public void InitTables()
		{
			// The variable is reused for every entry, but each block assigns a new DBDefinition
			// before calling Add. Without the new instance, the list would hold the same object
			// many times, and later assignments would overwrite earlier ones.
			DBDefinition def = null;

			#region DBVersion

			// DBVersion keeps the version marker. IDENTITY(1,1) makes the first row's DBVersionId
			// 1, and each further insert adds 1.
			def = new DBDefinition();
			def.Name = "DBVersion";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE DBVersion\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// This entry and the next set only CommandUpdate and no Name. They carry data changes
			// instead of a table definition, and they must stay in this order: first clear, then
			// insert.
			def = new DBDefinition();
			def.CommandUpdate = "";
			// Removes every row, so that the following INSERT leaves exactly one row. Without it,
			// repeated runs would stack version rows, for example one for an earlier version and
			// one for 33.
			def.CommandUpdate += "DELETE FROM DBVersion\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandUpdate = "";
			// The integer 33 is implicitly converted to the VARCHAR column, so Versionsnummer ends
			// up as the text '33'. DBVersionId is not given, so identity supplies it. After a
			// DELETE the identity counter is not reset, so the new row's id can be greater than 1.
			def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (33) \r\n";
			lstCreates.Add(def);
			#endregion

			#region ChangesetInformation
			// The key column shares the table's name. The three data columns are all nullable, so
			// a row can be inserted without giving any of them.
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
			// Every column has either an identity or a default. An INSERT naming no columns
			// (DEFAULT VALUES) therefore succeeds and yields both flags as 0.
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

			// SG2_Kz and ManuelleAnlage are BIT NOT NULL with no default, so every INSERT into
			// Suchtmittel must supply them or it fails. The other flag columns fall back to their
			// defaults. DD_Eigenpflege defaults to 1, and the rest default to 0.
			def = new DBDefinition();
			def.Name = "Suchtmittel";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
			def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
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
			// A SQL Server timestamp is a rowversion, not a date. The server sets it on every
			// insert and update, and it cannot be written explicitly. A table may have at most one
			// such column.
			def.CommandCreate += "    LastChanged TimeStamp\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			#endregion

			#region StaerkeStueck

			// StaerkeStueck rows depend on Suchtmittel through a foreign key. Its definition is
			// therefore appended after the Suchtmittel block, and a row can only be inserted with
			// an existing SuchtmittelNr.
			def = new DBDefinition();
			def.Name = "StaerkeStueck";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// REFERENCES without a column list points at the primary key of Suchtmittel, here
			// SuchtmittelNr.
			def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
			// Text after "--" is a SQL comment up to the end of the line. Because this piece ends
			// with "\r\n", the comment stops there and does not swallow the next column
			// definition. Removing the line break would drop every following column from the
			// statement.
			def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
			def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    StueckZahl INTEGER,\r\n";
			def.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
			// StaerkeNr is NOT NULL without a default, unlike the optional Staerke text next to
			// it, so every insert must provide it.
			def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
			// PZN is limited to 8 characters. Longer values make the INSERT or UPDATE fail with a
			// truncation error instead of being shortened.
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
			#endregion

			#region SubstanzUmrechnung

			// Same foreign key to Suchtmittel as StaerkeStueck, so it also has to stay after the
			// Suchtmittel block.
			def = new DBDefinition();
			def.Name = "SubstanzUmrechnung";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
			def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
			// DECIMAL(10,3) keeps 3 digits after the point and 7 before it. The largest value is
			// 9999999.999, and 2.5 is stored as 2.500.
			def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
			def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
			def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
			def.CommandCreate += "    LastChanged TimeStamp\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region Benutzer

			// Benutzer has to be created before Abschluss, Beleg, Position and DokumentZuordnung,
			// which all reference it. The right flags from IstSuperUser to GeschaeftsPartner have
			// no default and must be given on insert. Only Signieren and istDeaktiviert default to
			// 0.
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
			// Salt may be NULL while Passwort is NOT NULL, so a user row can exist without a salt
			// but never without a password value.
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
			// The default only applies when the column is left out of the INSERT. An explicit NULL
			// is stored as NULL, because the column is nullable.
			def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
			def.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
			def.CommandCreate += "    LastChanged timestamp\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region Kunde

			// Kunde is referenced by Beleg.KundeNr and must be created before Beleg.
			def = new DBDefinition();
			def.Name = "Kunde";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Kunde\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
			// CHAR(10) is fixed length. A shorter value is padded with spaces to 10 characters, so
			// 'ABC' is stored as 'ABC' followed by seven spaces.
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

			// Lieferant is referenced by Beleg.LieferantNr and must be created before Beleg.
			// ManuelleAnlage has no default and must be given on every insert.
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

			// Every NOT NULL column here has a default, and LastChanged is filled by the server.
			// An INSERT with DEFAULT VALUES therefore produces a complete row, with text columns
			// as empty strings and numeric columns as 0, except DRAMEVANMandantId, which defaults
			// to -1.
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
			// There is no REFERENCES clause, so the default 0 is accepted even though Lieferant
			// identities start at 1. The database does not check this column against Lieferant.
			def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
			// Because of the leading "--", this line is a SQL comment and no Signatur column is
			// created. The trailing "\r\n" ends the comment before SignaturAutomatisch.
			def.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
			def.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
			def.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    SentryEnabled BIT NOT NULL DEFAULT 1,\r\n";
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
			// SGERezeptNr and SGERezConn are explicitly nullable, unlike the neighbouring switch
			// columns, which are NOT NULL with default 0.
			def.CommandCreate += "    SGERezeptNr int NULL,\r\n";
			def.CommandCreate += "    SGERezConn nvarchar(200) NULL,\r\n";
			def.CommandCreate += "    DisableSGERez bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    DisableSGSchein bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    DisableSGScheinSharp bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    LastChanged TimeStamp\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region SicherungsstreckeHistory
			// No foreign keys and no defaults: every column except the identity key must be
			// supplied on insert.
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
			lstCreates.Add(def);
			#endregion

			#region Abschluss

			// Abschluss references Benutzer twice, once for the Erfasser and once for the
			// Signator. Both are nullable, so a row can exist before anyone is recorded in those
			// roles.
			def = new DBDefinition();
			def.Name = "Abschluss";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Abschluss\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
			def.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
			def.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
			// AbschlussNummer and JournalNummer are NOT NULL without defaults. The range columns
			// JournalNummerVon and JournalNummerBis are nullable, and nothing in the table checks
			// Von against Bis.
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
			lstCreates.Add(def);

			// A one-column table with no key and a nullable BIT. It accepts duplicate rows and
			// NULL values alike.
			def = new DBDefinition();
			def.Name = "AbschlussCheck";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "  CanDo BIT\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region Beleg

			// Beleg must come after Kunde, Lieferant and Benutzer because of its foreign keys.
			// Position, BelegConf and DokumentZuordnung must in turn come after Beleg.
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
			// Korrigiert, KorrigiertVon and AnbruchZu point back into Beleg itself. A row can only
			// name a BelegNr that already exists, or leave these columns NULL, so the first Beleg
			// of a chain is inserted with them empty.
			def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
			def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
			def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
			// IstEBBeleg above has no default and must be supplied. The flags from IstAltbestand
			// on default to 0.
			def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    AltbestandKey INT,\r\n";
			def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// Index entries set only CommandIndex and no Name. INCLUDE stores BelegNr in the index
			// leaf, so a query filtering on AnbruchZu and reading BelegNr is answered from the
			// index alone.
			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
			lstCreates.Add(def);

			// The key order (Jahr, IstEBBeleg) lets a filter on Jahr alone, or on Jahr plus
			// IstEBBeleg, use the index. A filter only on IstEBBeleg cannot seek on it. Datum and
			// BelegNr are included for reading.
			def = new DBDefinition();
			def.CommandIndex = "";
			// The [dbo].[Beleg] form names the schema explicitly, while other entries write plain
			// Beleg. Both reach the same table only when the connection's default schema is dbo.
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
			lstCreates.Add(def);

			// Keyed on Jahr only, with BelegNr and LastChanged included. Listing all Beleg of one
			// year with their rowversion then needs no lookup into the table.
			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
			lstCreates.Add(def);

			// A plain CREATE INDEX is nonclustered in SQL Server. The PRIMARY KEY already created
			// the clustered index on BelegNr, so this and the following indexes pair BelegNr with
			// one foreign key column each.
			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBeleg_BelegNr_AnbruchZu ON Beleg(BelegNr, AnbruchZu)\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Korrigiert ON Beleg(BelegNr, Korrigiert)\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KorrigiertVon ON Beleg(BelegNr, KorrigiertVon)\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBeleg_BelegNr_LieferantNr ON Beleg(BelegNr, LieferantNr)\r\n";
			lstCreates.Add(def);			

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Signator ON Beleg(BelegNr, Sig_Signator)\r\n";
			lstCreates.Add(def);			

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBeleg_BelegNr_Sig_Erfasser ON Beleg(BelegNr, Sig_Erfasser)\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBeleg_BelegNr_KundeNr ON Beleg(BelegNr, KundeNr)\r\n";
			lstCreates.Add(def);
			#endregion

			#region Position

			// Position must follow Beleg, StaerkeStueck and Benutzer. BelegNr is NOT NULL, so
			// every position belongs to an existing Beleg, while StaerkeStueckNr may be NULL.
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
			// Menge is NOT NULL with 3 decimals, so for example 1.25 is stored as 1.250.
			// LagerstandSG3 uses the same precision but is explicitly nullable.
			def.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
			def.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
			def.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
			def.CommandCreate += "    StueckVoll INTEGER,\r\n";
			def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
			// Storniert has no default and must be given on every insert.
			def.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
			def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
			// AnbruchZu references Position itself. The target position has to exist before a row
			// can point at it, otherwise the column stays NULL.
			def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
			def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
			def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			// Key order matters here: the index seeks by StaerkeStueckNr first, then BelegNr. A
			// query for all rows of StaerkeStueckNr 5 can read BelegNr and Menge from the index
			// without touching the table.
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			// A single-column index on JournalNummer, which is NOT NULL and is otherwise covered
			// by no other index here.
			def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			lstCreates.Add(def);
			#endregion

			#region BelegConf 

			// BelegConf references Beleg and must follow it. BelegOrigPosition and
			// BelegConfPosition reference BelegConf and come after it. BuchungsDatum falls back to
			// the insert time via getdate() when omitted, and ConfStatus falls back to 0.
			def = new DBDefinition();
			def.Name = "BelegConf";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE BelegConf\r\n";
			def.CommandCreate += "(\r\n";
			// These pieces start with a tab instead of spaces. Whitespace inside the statement has
			// no effect on the resulting table.
			def.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
			def.CommandCreate += "\t\r\n";
			def.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
			def.CommandCreate += "\tConfDatum datetime,\r\n";
			def.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
			def.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
			def.CommandCreate += "\tWarehouseJobNumber NVARCHAR(20),\r\n";
			def.CommandCreate += "\tAllPositionsOk BIT,\r\n";
			def.CommandCreate += "\tUploadSystemId bigint,\r\n";
			def.CommandCreate += "\tUploadTries int,\r\n";
			def.CommandCreate += "\tFirstTry datetime,\r\n";
			def.CommandCreate += "\tLastTry datetime,\r\n";
			def.CommandCreate += "\tLastChanged timestamp\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indBelegConf_Buchungsdatum ON BelegConf(Buchungsdatum, BelegNr)\r\n";
			lstCreates.Add(def);

			// BelegOrigPosition and the following BelegConfPosition have identical column layouts,
			// and both hang off BelegConf through a nullable BelegConfNr.
			def = new DBDefinition();
			def.Name = "BelegOrigPosition";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
			def.CommandCreate += "\t\r\n";
			def.CommandCreate += "\tOrigPosNr INT,\r\n";
			def.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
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


			#endregion

			#region Protokoll + DokumentenArchiv

			// Protokoll has no foreign keys. It must still come before DokumentZuordnung, which
			// references it.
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
			lstCreates.Add(def);

			// DokumentZuordnung references four earlier tables, each through a nullable column, so
			// a row may be tied to any of them or to none. IstQueue has no default and must be
			// supplied.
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
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indDokumentzuordnung_BelegNr ON DokumentZuordnung (BelegNr)\r\n";
			lstCreates.Add(def);

			// Created, Jahr, DBGuid and Name must be given on insert. DBVersion defaults to 100
			// when omitted.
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
			lstCreates.Add(def);

			// Dokument requires both an existing DokumentZuordnung and an existing DokumentDBInfo
			// (both NOT NULL references), which is why it is appended after those two tables.
			def = new DBDefinition();
			def.Name = "Dokument";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Dokument\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
			def.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
			def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
			def.CommandCreate += "    Seiten int NOT NULL,\r\n";
			def.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			// Commented out in SQL: no Daten column is created. The remaining lines still form a
			// complete statement because the comment ends at "\r\n".
			def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
			def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
			def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// The index text spans several pieces. Its keys (DokumentZuordnungNr, DokumentNr)
			// return the documents of one assignment already ordered by DokumentNr.
			def = new DBDefinition();
			def.CommandIndex = "";
			def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
			def.CommandIndex += "(\r\n";
			def.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
			def.CommandIndex += "  DokumentNr ASC\r\n";
			def.CommandIndex += ")\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			lstCreates.Add(def);

			#endregion

			#region Temporary

			// Holds image data in three varbinary(max) columns alongside text fields. Only
			// Rotation is NOT NULL, and it defaults to 0.
			def = new DBDefinition();
			def.Name = "TemporaryScan";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "\tSortOrderId int,\r\n";
			def.CommandCreate += "\tQueueId int,\r\n";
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
			def.CommandCreate += "\tMetadataText nvarchar(100)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// The identity key column carries the table's own name. Changeset and Zeilen are
			// nullable.
			def = new DBDefinition();
			def.Name = "TemporaryScanChangeset";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
			def.CommandCreate += "(\r\n";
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
			def.CommandCreate += "\tValue int\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// A single nullable INT column with no key, so any number of rows, including
			// duplicates, can be inserted.
			def = new DBDefinition();
			def.Name = "TempLockTable(Id";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
			lstCreates.Add(def);

			// Rueckgaengig defaults to 0 and Datum to the insert time, so an insert giving only
			// Beschreibung yields a complete row.
			def = new DBDefinition();
			def.Name = "UmbuchungTransaction";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			def.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
			def.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			
			// TransId and the Old/New id columns are NOT NULL but have no REFERENCES. The database
			// does not check them against UmbuchungTransaction, Suchtmittel, StaerkeStueck or
			// Position.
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
			
			// Every id column is NOT NULL, while the quantities SumMenge, OldMenge and NewMenge,
			// and the position numbers OldPosNr and NewPosNr, may be NULL. TransId again has no
			// foreign key.
			def = new DBDefinition();
			def.Name = "PosUmbuchungenEB";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
			def.CommandCreate += "(\r\n";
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

			// XMLInformation is nvarchar(max), so its length is not bounded by the column
			// definition. DataType, OldId and TransId must be given on insert.
			def = new DBDefinition();
			def.Name = "UmbuchungOrigData";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			def.CommandCreate += "\tDataType int NOT NULL,\r\n";
			def.CommandCreate += "\tOldId int NOT NULL,\r\n";
			def.CommandCreate += "\tTransId int NOT NULL,\r\n";
			def.CommandCreate += "\tXMLInformationDDVersion int,\r\n";
			def.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// The key column reuses the name PosUmbuchungId from PosUmbuchungen, but here it
			// belongs to its own table with its own identity sequence.
			def = new DBDefinition();
			def.Name = "PosUmbuchungenLieferant";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			def.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
			def.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
			def.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
			def.CommandCreate += "\tTransId int NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// PZN (8) and EAN (13) are both required. Nothing makes either of them unique, so the
			// same PZN can appear in several rows.
			def = new DBDefinition();
			def.Name = "PZNBarcode";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tPZN nvarchar(8) NOT NULL,\r\n";
			def.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
			def.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// Einspieldatum defaults to the insert time. Typ, Datum, Quelle and Success must be
			// supplied.
			def = new DBDefinition();
			def.Name = "DatendienstInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tTyp int NOT NULL,\r\n";
			def.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
			def.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
			def.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
			def.CommandCreate += "\tQuelle int NOT NULL,\r\n";
			def.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
			def.CommandCreate += "\tStatus nvarchar(100)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// The key is bigint, so the identity can run beyond the int range of about 2.1
			// billion. DeleteFlag defaults to 0.
			def = new DBDefinition();
			def.Name = "UploadSystem";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
			def.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
			def.CommandCreate += "\tThreadId nvarchar(50),\r\n";
			def.CommandCreate += "\tNode nvarchar(25),\r\n";
			def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// Same layout idea as UploadSystem with a bigint identity. The Scan flag defaults to
			// 0.
			def = new DBDefinition();
			def.Name = "ClientAliveSystem";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
			def.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
			def.CommandCreate += "\tClientName nvarchar(50),\r\n";
			def.CommandCreate += "\tNode nvarchar(25),\r\n";
			def.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// Typ is char(1), exactly one character. FileSize is bigint, so sizes above 2 GB fit.
			def = new DBDefinition();
			def.Name = "UpdateInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
			def.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
			def.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
			def.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
			def.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// UserId is a plain nullable int with no foreign key to Benutzer.
			def = new DBDefinition();
			def.Name = "LoginInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tUserId int,\r\n";
			def.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// Typ, FileSize, LastModifiedDate and CheckedTime are required, and only ResultText
			// may be NULL.
			def = new DBDefinition();
			def.Name = "DownloadInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
			def.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
			def.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
			def.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
			def.CommandCreate += "\tResultText nvarchar(255)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// FromNr and ToNr are required bigint values. Nothing in the table checks that FromNr
			// is not greater than ToNr.
			def = new DBDefinition();
			def.Name = "GestohlenInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tGestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "\tFromNr bigint NOT NULL,\r\n";
			def.CommandCreate += "\tToNr bigint NOT NULL,\r\n";
			def.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// HatSG, HatSGSchein and BelegDatum are required. The text columns are nullable and
			// limited to the stated lengths, with a value that is too long making the statement
			// fail.
			def = new DBDefinition();
			def.Name = "LieferscheinInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE LieferscheinInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "\tLieferscheinInfoNr int PRIMARY KEY identity(1, 1),\r\n";
			def.CommandCreate += "\tDDVers datetime,\r\n";
			def.CommandCreate += "\tHatSG bit NOT NULL,\r\n";
			def.CommandCreate += "\tHatSGSchein bit NOT NULL,\r\n";
			def.CommandCreate += "\tBelegDatum datetime NOT NULL,\r\n";
			def.CommandCreate += "\tBelegNummer nvarchar(20),\r\n";
			def.CommandCreate += "\tHUID nvarchar(20),\r\n";
			def.CommandCreate += "\tArchiveDocumentId nvarchar(50),\r\n";
			def.CommandCreate += "\tArchiveDocumentTyp nvarchar(5),\r\n";
			def.CommandCreate += "\tArchiveId nvarchar(5)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// The index keys (BelegNummer, ArchiveDocumentId, ArchiveId) support lookups starting
			// with BelegNummer. It is appended after LieferscheinInfo so that the table exists
			// first.
			def = new DBDefinition();
			def.Name = "indLieferscheinInfo_Nr";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE INDEX indLieferscheinInfo_Nr ON LieferscheinInfo(BelegNummer, ArchiveDocumentId, ArchiveId)\r\n";
			lstCreates.Add(def);



			#endregion

		}
	}
}
