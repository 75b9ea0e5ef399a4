
/*
 * Builds the complete SQL Server schema for database version 28 as an ordered list of DBDefinition
 * entries appended to lstCreates. Table entries set Name and hold a CREATE TABLE script in
 * CommandCreate. Index entries hold a CREATE INDEX script in CommandIndex. The two DBVersion
 * entries hold plain statements in CommandUpdate. Nothing is run here; the method only assembles
 * script text. The order of the Add calls matters: every table named in a REFERENCES clause is
 * added before the table that points at it, and every index is added after the table it covers.
 */
namespace SuchtmittelnachweisService.DAL
{
	public partial class DBVersion028 : DBVersionBase, IDBVersionInit
	{
		#region IInitTab Members

		/// <summary>
		/// Appends entries to lstCreates strictly in source order and returns nothing. The order is
		/// the dependency order of the schema, so moving a block above a table it references, or an
		/// index above its table, would yield a script that fails if the entries are executed top
		/// to bottom.
		/// </summary>
		public void InitTables()
		{
			// One variable is reused for every entry. Each block first assigns a new DBDefinition
			// before setting fields, so changing def never alters an entry that is already in the
			// list.
			DBDefinition def = null;

			#region DBVersion

			def = new DBDefinition();
			def.Name = "DBVersion";
			// Starts from an empty string so the += lines that follow build the script piece by
			// piece. Each piece ends in \r\n, so the finished script keeps one column per line.
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE DBVersion\r\n";
			def.CommandCreate += "(\r\n";
			// IDENTITY(1,1) makes the server number rows itself: the first insert gets 1, the next
			// 2, and so on, so inserts must not supply DBVersionId.
			def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// This entry and the next carry no Name and use CommandUpdate instead of
			// CommandCreate. The DELETE is placed before the INSERT so that, run in this order,
			// DBVersion ends up with exactly one row holding 28. In the opposite order the table
			// would end up empty.
			def = new DBDefinition();
			def.CommandUpdate = "";
			def.CommandUpdate += "DELETE FROM DBVersion\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.CommandUpdate = "";
			// The number 28 is written as a literal into a VARCHAR column, so SQL Server stores it
			// as the text '28'.
			def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (28) \r\n";
			lstCreates.Add(def);
			#endregion

			#region ChangesetInformation

			def = new DBDefinition();
			def.Name = "ChangesetInformation";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
			def.CommandCreate += "(\r\n";
			// The identity key column has the same name as its table; queries must use
			// ChangesetInformation for both.
			def.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "    Jahr INT,\r\n";
			// PosLastChanged and BelegLastChanged are bigint, which is wide enough to hold an
			// 8-byte rowversion value read as a number.
			def.CommandCreate += "    PosLastChanged bigint,\r\n";
			def.CommandCreate += "    BelegLastChanged bigint,\r\n";
			def.CommandCreate += "    PositionsCount int\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);

			#endregion

			#region UebungsInfo

			def = new DBDefinition();
			def.Name = "UebungsInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
			// Both flags default to 0, so a row inserted with no column values starts with
			// UebungsDatenbank = 0 and Dirty = 0.
			def.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);

			#endregion

			#region Suchtmittel

			// Must precede StaerkeStueck and SubstanzUmrechnung, because both declare
			// SuchtmittelNr REFERENCES Suchtmittel.
			def = new DBDefinition();
			def.Name = "Suchtmittel";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
			def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
			// TINYINT holds only 0 to 255, so any code value stored in Typ must fit that range.
			def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
			def.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
			def.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
			def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
			def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
			// DD_Eigenpflege is the only flag here that defaults to 1. A row inserted without it
			// starts with the flag set, unlike DD_Exportiert, IstDeaktiviert and
			// IstAnbruchZulaessig, which start at 0.
			def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
			def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
			// In SQL Server, TimeStamp is a rowversion. The server writes a new, database-wide
			// increasing value on every insert and update, inserts must not supply it, and a table
			// may have only one such column. The same holds for every LastChanged column below.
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
			// REFERENCES without a column list targets the primary key of Suchtmittel, that is
			// SuchtmittelNr. Because the column is also NOT NULL, every row must point to an
			// existing Suchtmittel, and that Suchtmittel row cannot be deleted while rows still
			// point to it.
			def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
			// The text after -- on this line is a T-SQL comment inside the script. It ends at the
			// \r\n, so the next column definition is still read.
			def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
			def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    StueckZahl INTEGER,\r\n";
			def.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
			def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
			// NVARCHAR(8) limits PZN to 8 characters; a longer value makes the insert or update
			// fail rather than being cut short.
			def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
			// The trailing -- text is a comment inside the script and creates nothing. The column
			// is still IstAktiv with default 0, and the same applies to IstNurAnbruch on the next
			// line.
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

			def = new DBDefinition();
			def.Name = "SubstanzUmrechnung";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
			def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
			// DECIMAL(10,3) keeps 10 digits in total, with 3 after the point. The largest value is
			// 9999999.999, and 1.2345 is stored rounded to 1.235.
			def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
			def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
			def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
			def.CommandCreate += "    LastChanged TimeStamp\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);
			#endregion

			#region Benutzer

			// Benutzer must exist before Abschluss, Beleg, Position and DokumentZuordnung, because
			// each of them references it.
			def = new DBDefinition();
			def.Name = "Benutzer";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Benutzer\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			// BenutzerName is VARCHAR, not NVARCHAR, and holds at most 20 characters.
			def.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
			def.CommandCreate += "    Titel NVARCHAR(50),\r\n";
			def.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
			def.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
			def.CommandCreate += "    Salt NVARCHAR(200),\r\n";
			def.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
			// These permission bits are NOT NULL without a default, so every insert into Benutzer
			// must give a value for each of them. Only Signieren and istDeaktiviert can be left
			// out.
			def.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
			def.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
			def.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
			def.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
			def.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
			def.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
			def.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
			// getdate() fills AngelegtAm with the server's local date and time when an insert
			// omits the column. The column stays nullable, so an explicit NULL is still accepted.
			def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
			def.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
			def.CommandCreate += "    LastChanged timestamp\r\n";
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
			// CHAR(10) is fixed length, so a shorter SVNr is padded with trailing spaces up to 10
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
			def.CommandCreate += "    AltbestandKey INT,\r\n";
			def.CommandCreate += "    LastChanged TimeStamp\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);
			#endregion

			#region Lieferant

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
			// As in Suchtmittel, DD_Eigenpflege defaults to 1 and DD_Exportiert to 0.
			// ManuelleAnlage has no default and must be supplied on every insert.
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

			// Every NOT NULL column of Parameter has a default, and all other columns are nullable
			// or server-filled. A row can therefore be created with INSERT INTO Parameter DEFAULT
			// VALUES.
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
			// LieferantNr defaults to 0 and has no REFERENCES clause, so the database does not
			// check it against Lieferant.
			def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
			// This line is entirely a T-SQL comment, so no Signatur column is created. The next
			// column is SignaturAutomatisch.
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

			lstCreates.Add(def);
			#endregion

			#region SicherungsstreckeHistory

			// Every column of SicherungsstreckeHistory is NOT NULL and none has a default, so each
			// insert must supply all five values.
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

			// Must follow Benutzer, which both signature columns reference.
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
			// Sig_Erfasser and Sig_Signator both point to Benutzer but are nullable, so a row can
			// exist with either or both unset. The matching _Datum columns are nullable as well.
			def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
			def.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
			def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
			// NVARCHAR(MAX) stores text of any length up to the server's large-value limit.
			def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
			def.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
			def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    AltbestandKey INT,\r\n";
			def.CommandCreate += "    LastChanged timestamp\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);
			#endregion

			#region AbschlussCheck

			// AbschlussCheck has a single nullable bit and no key, so the database does not limit
			// how many rows it holds.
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

			// Must come after Kunde, Lieferant and Benutzer, which it references, and before
			// Position, BelegConf and DokumentZuordnung, which reference it.
			def = new DBDefinition();
			def.Name = "Beleg";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Beleg\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
			def.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
			def.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
			// Datum and ErfassungsDatum are DATE and keep no time of day, while the Sig_..._Datum
			// columns are datetime and keep both.
			def.CommandCreate += "    Datum DATE NOT NULL,\r\n";
			def.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
			def.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
			def.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
			def.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
			// KundeNr and LieferantNr are nullable, so a Beleg may point to a customer, a
			// supplier, both or neither.
			def.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
			def.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
			def.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
			def.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
			def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
			// A table may reference itself in its own CREATE TABLE. Korrigiert, KorrigiertVon and
			// AnbruchZu each point at BelegNr of another Beleg row, and a referenced Beleg cannot
			// be deleted while such a link exists.
			def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
			def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
			def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
			def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    AltbestandKey INT,\r\n";
			def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);
			#endregion

			#region Indicies for Beleg

			// Index entries use a separate variable and store their script in CommandIndex with no
			// Name. Each index is added only after the Beleg table entry it depends on.
			DBDefinition cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// A nonclustered index on AnbruchZu lets the server find the Belege that point to a
			// given Beleg without scanning the whole table.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
			lstCreates.Add(cmndIndex);

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// Index keys are read left to right. A filter on Jahr, or on Jahr and IstEBBeleg, can
			// seek in this index, while a filter on IstEBBeleg alone cannot. The INCLUDE columns
			// BelegNr and Datum can then be read from the index itself.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
			lstCreates.Add(cmndIndex);

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// Key order is IstEBBeleg, then Sig_Signator, then Jahr. A query such as IstEBBeleg =
			// 0 AND Sig_Signator IS NULL AND Jahr = 2020 can seek on all three columns and read
			// BelegNr from the index.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
			lstCreates.Add(cmndIndex);

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// With Jahr as the key and BelegNr and LastChanged included, a query listing the
			// Belege of one year together with their row versions is answered from this index
			// alone.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
			lstCreates.Add(cmndIndex);

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// Keyed on BelegNr with Jahr and LastChanged included, so the row version and year of
			// a known Beleg can be read without touching the full row.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
			lstCreates.Add(cmndIndex);
			#endregion

			#region Position

			// Must follow Beleg, StaerkeStueck and Benutzer, which its columns reference.
			def = new DBDefinition();
			def.Name = "Position";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE Position\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
			// BelegNr is NOT NULL, so every Position belongs to exactly one existing Beleg.
			// StaerkeStueckNr below is nullable and may be left empty.
			def.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
			def.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
			def.CommandCreate += "    StaerkeStueckNr INTEGER REFERENCES StaerkeStueck,\r\n";
			def.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
			def.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
			def.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
			def.CommandCreate += "    StueckVoll INTEGER,\r\n";
			def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
			// Storniert is NOT NULL with no default, so every insert into Position must state it
			// explicitly.
			def.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
			def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
			// AnbruchZu references Position itself, linking one Position row to another by
			// PositionNr.
			def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
			def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
			def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);
			#endregion

			#region IndiciesPosition

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// Keyed on BelegNr then PositionNr, so all positions of one Beleg are found by a seek
			// and come back already ordered by PositionNr.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
			lstCreates.Add(cmndIndex);

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// Menge is part of the key, so a query that sums Menge per StaerkeStueckNr and BelegNr
			// can be answered from this index without reading the full Position rows.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
			lstCreates.Add(cmndIndex);

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// Keyed on BelegNr then LastChanged, so the row versions of one Beleg's positions can
			// be compared without reading whole rows.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
			lstCreates.Add(cmndIndex);

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// A plain index on JournalNummer, so lookups or MAX queries by journal number avoid a
			// table scan.
			cmndIndex.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
			lstCreates.Add(cmndIndex);
			#endregion

			#region Erst jetzt, da aus späterem Schema abgeleitet.
			def = new DBDefinition();
			lstCreates.Add(def);
			#endregion

			#region Lieferscheine

			def = new DBDefinition();
			// The entry is named BelegConf. It must follow Beleg, which BelegNr references, and
			// precede BelegOrigPosition and BelegConfPosition, which reference it.
			def.Name = "BelegConf";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE BelegConf\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
			// This piece holds only a tab and a line break and adds nothing to the SQL.
			def.CommandCreate += "	\r\n";
			// BuchungsDatum is NOT NULL but defaults to getdate(), so inserts may omit it.
			// ConfDatum stays NULL until it is set.
			def.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
			def.CommandCreate += "	ConfDatum datetime,\r\n";
			def.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
			def.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
			def.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
			def.CommandCreate += "	AllPositionsOk BIT,\r\n";
			// UploadSystemId is a bigint, like the UploadSystem key, but is declared without
			// REFERENCES. UploadSystem is added much later in this list, so it would not yet exist
			// when BelegConf is created.
			def.CommandCreate += "	UploadSystemId bigint,\r\n";
			def.CommandCreate += "	UploadTries int,\r\n";
			def.CommandCreate += "	FirstTry datetime,\r\n";
			def.CommandCreate += "	LastTry datetime,\r\n";
			def.CommandCreate += "	LastChanged timestamp\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// BelegOrigPosition and BelegConfPosition have the same column layout, and both hang
			// off BelegConf through BelegConfNr. Rows in one table can be matched to rows in the
			// other through BelegConfNr and OrigPosNr.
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
			lstCreates.Add(def);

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
			lstCreates.Add(def);

			#endregion

			#region Protokoll

			// Added at this point because DokumentZuordnung, which comes next, references
			// Protokoll.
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
			#endregion

			#region DokumentZuordnung

			// DokumentZuordnung needs Beleg, Protokoll, Abschluss and Benutzer to exist already.
			// All four links are nullable, so a row may carry any combination of them.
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
			#endregion

			#region DokumentDBInfo

			def = new DBDefinition();
			def.Name = "DokumentDBInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			def.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
			def.CommandCreate += "    Jahr int NOT NULL,\r\n";
			// DBGuid is NOT NULL with no default, so every insert must supply a uniqueidentifier
			// value.
			def.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
			def.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
			def.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
			def.CommandCreate += ")\r\n";

			lstCreates.Add(def);
			#endregion

			#region Dokument

			// Must follow DokumentZuordnung and DokumentDBInfo, both of which are referenced with
			// NOT NULL columns, so every Dokument belongs to one of each.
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
			// The whole Daten line is a T-SQL comment, so Dokument has no binary data column.
			// DokumentdatenId below is a NOT NULL int without REFERENCES.
			def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
			def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
			def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
			def.CommandCreate += ")\r\n";


			lstCreates.Add(def);
			#endregion

			#region Indicies for Dokument

			cmndIndex = new DBDefinition();
			cmndIndex.CommandIndex = "";
			// CREATE INDEX without NONCLUSTERED still builds a nonclustered index here, because
			// the primary key already holds the clustered index. With DokumentZuordnungNr and then
			// DokumentNr as keys, the documents of one Zuordnung are read in ascending DokumentNr
			// order.
			cmndIndex.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
			cmndIndex.CommandIndex += "(\r\n";
			cmndIndex.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
			cmndIndex.CommandIndex += "  DokumentNr ASC\r\n";
			cmndIndex.CommandIndex += ")\r\n";
			lstCreates.Add(cmndIndex);

			def = new DBDefinition();
			lstCreates.Add(def);
			#endregion

			#region TemporaryScan

			// TemporaryScan keeps scanned images in three varbinary(max) columns and the fields
			// recognised from them as nullable text. ClientAliveSystemId is a bigint without
			// REFERENCES, since ClientAliveSystem is only created further down the list.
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
			lstCreates.Add(def);

			// The identity key column carries the table's name. Changeset is a bigint, wide enough
			// to hold a rowversion value as a number.
			def = new DBDefinition();
			def.Name = "TemporaryScanChangeset";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "	Changeset bigint,\r\n";
			def.CommandCreate += "	Zeilen int\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			// TemporaryCheckDisable has one nullable int and no key, so the database does not
			// restrict how many rows it holds.
			def = new DBDefinition();
			def.Name = "TemporaryCheckDisable";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	Value int\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region TempLockTable

			def = new DBDefinition();
			def.Name = "TempLockTable(Id";
			def.CommandCreate = "";
			// The whole script is a single line: one nullable INT column and no primary key.
			def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
			lstCreates.Add(def);
			#endregion

			#region Umbuchung

			def = new DBDefinition();
			// UmbuchungTransaction rows are the parents of the four tables that follow.
			// Rueckgaengig defaults to 0 and Datum defaults to the insert time.
			def.Name = "UmbuchungTransaction";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			def.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
			def.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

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
			// TransId here, and in the next three tables, is a NOT NULL int without a REFERENCES
			// clause, so the database does not check it against UmbuchungTransaction.
			def.CommandCreate += "	TransId int NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			def.Name = "PosUmbuchungenEB";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			def.CommandCreate += "	BelegNr int NOT NULL,\r\n";
			def.CommandCreate += "	Jahr int NOT NULL,\r\n";
			// SumMenge, OldMenge and NewMenge use the same DECIMAL(10,3) as Position.Menge, so
			// quantities copied from Position keep all three decimal places.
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
			lstCreates.Add(def);

			def = new DBDefinition();
			def.Name = "UmbuchungOrigData";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			def.CommandCreate += "	DataType int NOT NULL,\r\n";
			def.CommandCreate += "	OldId int NOT NULL,\r\n";
			def.CommandCreate += "	TransId int NOT NULL,\r\n";
			// XMLInformation is nvarchar(max), so whole XML texts of any size fit.
			// XMLInformationDDVersion is a separate nullable int stored next to it.
			def.CommandCreate += "	XMLInformationDDVersion int,\r\n";
			def.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);

			def = new DBDefinition();
			// Same key name, PosUmbuchungId, as in PosUmbuchungen, but this is a separate table
			// with its own identity sequence.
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
			lstCreates.Add(def);
			#endregion

			#region PZNBarcode

			def = new DBDefinition();
			def.Name = "PZNBarcode";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
			// PZN and EAN are both NOT NULL and hold at most 8 and 13 characters. No unique
			// constraint is declared, so the same pair can be stored more than once.
			def.CommandCreate += "	PZN nvarchar(8) NOT NULL,\r\n";
			def.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
			def.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region DatendienstInfo

			def = new DBDefinition();
			def.Name = "DatendienstInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "	Typ int NOT NULL,\r\n";
			def.CommandCreate += "	Datum datetime NOT NULL,\r\n";
			def.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
			// Einspieldatum defaults to the time of insert, while Datum has no default and must be
			// supplied.
			def.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
			def.CommandCreate += "	Quelle int NOT NULL,\r\n";
			def.CommandCreate += "	Success bit NOT NULL,\r\n";
			def.CommandCreate += "	Status nvarchar(100)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region UploadSystem

			def = new DBDefinition();
			def.Name = "UploadSystem";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
			def.CommandCreate += "(\r\n";
			// The bigint identity lets the key count far past the int limit of 2147483647.
			// BelegConf.UploadSystemId uses the same type.
			def.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
			def.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
			def.CommandCreate += "	ThreadId nvarchar(50),\r\n";
			def.CommandCreate += "	Node nvarchar(25),\r\n";
			def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region ClientAliveSystem

			def = new DBDefinition();
			def.Name = "ClientAliveSystem";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
			def.CommandCreate += "(\r\n";
			// Bigint identity, matching the type of TemporaryScan.ClientAliveSystemId. DeleteFlag
			// and Scan both default to 0.
			def.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
			def.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
			def.CommandCreate += "	ClientName nvarchar(50),\r\n";
			def.CommandCreate += "	Node nvarchar(25),\r\n";
			def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region UpdateInfo

			def = new DBDefinition();
			def.Name = "UpdateInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			def.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
			def.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
			// CHAR(1) holds exactly one character; an empty string is padded to a single space.
			def.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
			def.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
			def.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region LoginInfo

			def = new DBDefinition();
			def.Name = "LoginInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			// UserId is a nullable int without REFERENCES, so it is not checked against Benutzer.
			// LastLoginTime must always be supplied.
			def.CommandCreate += "	UserId int,\r\n";
			def.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region Download

			def = new DBDefinition();
			def.Name = "DownloadInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			// Typ is fixed at one character, like UpdateInfo.Typ. All other columns except
			// ResultText must be supplied on insert.
			def.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
			def.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
			def.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
			def.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
			def.CommandCreate += "	ResultText nvarchar(255)\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

			#region Gestohlen

			def = new DBDefinition();
			def.Name = "GestohlenInfo";
			def.CommandCreate = "";
			def.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
			def.CommandCreate += "(\r\n";
			def.CommandCreate += "	GestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			// FromNr and ToNr are NOT NULL bigint, so each row stores two 64-bit numbers. Nothing
			// in the table enforces FromNr <= ToNr.
			def.CommandCreate += "	FromNr bigint NOT NULL,\r\n";
			def.CommandCreate += "	ToNr bigint NOT NULL,\r\n";
			def.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
			def.CommandCreate += ")\r\n";
			lstCreates.Add(def);
			#endregion

		}
		#endregion
	}
}
