/*
 * Describes the whole SQL Server schema for database version 17 without running any SQL:
 * InitTables fills the lstCreates collection with one DBDefinition per statement, carrying the SQL
 * in CommandCreate for a table, CommandIndex for an index or CommandUpdate for a data change. The
 * list opens with the DBVersion table and two statements that empty it and store 17. It goes on
 * with master data, documents and positions, confirmations, the document archive, scan staging,
 * rebooking journals and system tables. Every table named in a REFERENCES clause is added before
 * the table naming it, and each index after its table, so running the list front to back meets SQL
 * Server's rule that a referenced table already exists.
 */
namespace SuchtmittelnachweisService.DAL
{
  public partial class DBVersion017 : DBVersionBase, IDBVersionInit
  {

    /// <summary>
    /// Only appends to lstCreates and never clears it first, so each call adds the full sequence
    /// again. The order of the Add calls is the order of the entries, so a table block moved ahead
    /// of a table it references would break creation in list order.
    /// </summary>
    public void InitTables()
    {
      // defDBVersion is a scratch variable: each block assigns a fresh DBDefinition before filling
      // it. lstCreates keeps the reference passed to Add, so reusing one instance would leave
      // every slot pointing at the same object, holding only the last statement.
      DBDefinition defDBVersion = null;
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "DBVersion";
      // Statements are built piece by piece with +=, each piece ending in \r\n. The line breaks
      // matter wherever a piece holds a -- SQL comment, because such a comment runs to the end of
      // its line and would otherwise swallow the text after it.
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE DBVersion\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // IDENTITY(1,1) lets SQL Server number the rows itself, starting at 1 and adding 1 per
      // insert, so inserts leave the column out; most tables below use the same pattern for their
      // key.
      defDBVersion.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // The insert at the end of this group passes the integer 17, which SQL Server converts
      // implicitly to the string '17' for this VARCHAR column.
      defDBVersion.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);
      defDBVersion = new DBDefinition();
      // This entry has no Name and only CommandUpdate. It empties DBVersion so that, after the
      // following insert, the table holds a single row whatever it held before.
      defDBVersion.CommandUpdate = "";
      defDBVersion.CommandUpdate += "DELETE FROM DBVersion\r\n";
      this.lstCreates.Add(defDBVersion);
      defDBVersion = new DBDefinition();
      defDBVersion.CommandUpdate = "";
      // Stores 17, the number in the class name. DELETE does not reset IDENTITY, so DBVersionId
      // keeps rising over repeated delete-and-insert cycles (1, then 2, and so on) although only
      // one row exists at a time.
      defDBVersion.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(17)\r\n";
      this.lstCreates.Add(defDBVersion);

      #region ChangeSet Table
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "ChangesetInformation";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // The key column has the same name as the table. Every other column accepts NULL, so a row
      // can be inserted with only some of the values filled.
      defDBVersion.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
      defDBVersion.CommandCreate += "    Jahr INT,\r\n";
      defDBVersion.CommandCreate += "    PosLastChanged bigint,\r\n";
      defDBVersion.CommandCreate += "    BelegLastChanged bigint,\r\n";
      defDBVersion.CommandCreate += "    PositionsCount int\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);
      #endregion ChangeSet Table

      #region UebungsInfo
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "UebungsInfo";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
      // Both flags are NOT NULL with DEFAULT 0, so INSERT INTO UebungsInfo DEFAULT VALUES creates
      // a complete row with both set to 0.
      defDBVersion.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);
      #endregion UebungsInfo
      

      #region Stammdaten NonEB
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Suchtmittel";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
      // Typ is TINYINT and holds 0 to 255. Bezeichnung, Typ, SG2_Kz, Einheit and ManuelleAnlage
      // are NOT NULL without a DEFAULT, so every insert must name them or it fails. The other BIT
      // flags fall back to their defaults: DD_Eigenpflege to 1, the rest to 0.
      defDBVersion.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
      defDBVersion.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
      defDBVersion.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
      // In SQL Server, TIMESTAMP is rowversion, not a date. The server writes a database-wide
      // increasing 8-byte value on every insert and update, so comparing it with a value read
      // earlier shows whether the row has changed since. A table can have only one such column,
      // and inserts must not supply it.
      defDBVersion.CommandCreate += "    LastChanged TimeStamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "StaerkeStueck";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // REFERENCES without a column list points at Suchtmittel's primary key, so Suchtmittel must
      // be created first. With NOT NULL, every StaerkeStueck row must name an existing
      // SuchtmittelNr.
      defDBVersion.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
      // The -- inside the string starts a SQL comment that ends at this piece's \r\n. The comma
      // before it still closes the column, and the remark never becomes part of the definition;
      // the same holds for the two flag lines below.
      defDBVersion.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
      defDBVersion.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    StueckZahl INTEGER,\r\n";
      defDBVersion.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    PZN NVARCHAR(8),\r\n";
      defDBVersion.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
      defDBVersion.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
      defDBVersion.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
      defDBVersion.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
      defDBVersion.CommandCreate += "    AltbestandKey INTEGER,\r\n";
      defDBVersion.CommandCreate += "    LastChanged TimeStamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "SubstanzUmrechnung";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
      defDBVersion.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
      // DECIMAL(10,3) keeps ten digits, three of them after the point, so values range up to
      // ±9999999.999. A value such as 12.3456 is rounded to three decimals and stored as 12.346.
      defDBVersion.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
      defDBVersion.CommandCreate += "    PZN NVARCHAR(8),\r\n";
      defDBVersion.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
      defDBVersion.CommandCreate += "    LastChanged TimeStamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Benutzer";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Benutzer\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // No UNIQUE constraint is placed on BenutzerName, so the database itself does not stop two
      // rows from having the same name.
      defDBVersion.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Titel NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    Salt NVARCHAR(200),\r\n";
      defDBVersion.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
      // The flags from IstSuperUser through GeschaeftsPartner have no DEFAULT and must be given on
      // every insert. Signieren and istDeaktiviert become 0 when they are left out.
      defDBVersion.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
      // AngelegtAm takes the server's current date and time when an insert leaves it out. The
      // column stays nullable, so an explicit NULL is still accepted.
      defDBVersion.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
      defDBVersion.CommandCreate += "    LastChanged timestamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Kunde";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Kunde\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
      // CHAR(10) is fixed-length: a shorter value is padded with spaces, so '123' is stored as
      // '123' followed by seven blanks.
      defDBVersion.CommandCreate += "    SVNr CHAR(10),\r\n";
      defDBVersion.CommandCreate += "    Titel NVARCHAR(100),\r\n";
      defDBVersion.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
      defDBVersion.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
      defDBVersion.CommandCreate += "    Name NVARCHAR(100),\r\n";
      defDBVersion.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
      defDBVersion.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
      defDBVersion.CommandCreate += "    Ort NVARCHAR(80),\r\n";
      defDBVersion.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    Mail NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
      // Apart from the key, only istDeaktiviert is NOT NULL, and it defaults to 0. A customer row
      // can therefore be created with any subset of the contact fields.
      defDBVersion.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    AltbestandKey INT,\r\n";
      defDBVersion.CommandCreate += "    LastChanged TimeStamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Lieferant";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Lieferant\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // Name and ManuelleAnlage are the only columns an insert must supply. DD_Eigenpflege
      // defaults to 1 and the other flags to 0, as in Suchtmittel.
      defDBVersion.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
      defDBVersion.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    Mail NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
      defDBVersion.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
      defDBVersion.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "    AltbestandKey INT,\r\n";
      defDBVersion.CommandCreate += "    LastChanged TimeStamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Parameter";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Parameter\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // Every column except the key, Lizenz and the directory, web-service and StammURL columns is
      // NOT NULL with a DEFAULT. INSERT INTO Parameter DEFAULT VALUES therefore gives a complete
      // row of empty strings and zeros, with SignaturAutomatisch at 1.
      defDBVersion.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
      defDBVersion.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
      defDBVersion.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
      defDBVersion.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
      // LieferantNr is a plain integer with DEFAULT 0 and no REFERENCES clause, so 0 is accepted
      // even though Lieferant identities start at 1.
      defDBVersion.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
      // Because the piece begins with --, SQL Server ignores it up to its \r\n, and no Signatur
      // column is created.
      defDBVersion.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
      defDBVersion.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
      defDBVersion.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
      defDBVersion.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
      defDBVersion.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
      defDBVersion.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "    StammURL nvarchar(500),\r\n";
      defDBVersion.CommandCreate += "    LastChanged TimeStamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);
      #endregion
      
      #region Allg Daten

      //IstRückdatiert, DatumÄnderungenVorerfassungszeit, SankAnzahl, Reise_Crypted nicht übernommen
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Abschluss";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Abschluss\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // Jahr, both dates, AbschlussNummer, JournalNummer, Status and Typ must be supplied on
      // insert. JournalNummerVon and JournalNummerBis may stay NULL.
      defDBVersion.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
      defDBVersion.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
      // Both signature columns point at Benutzer rows, which is why Benutzer is added earlier.
      // NULL leaves a signature empty. The _Datum columns are separate nullable values that no
      // constraint ties to them; Beleg and Position repeat this pattern.
      defDBVersion.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
      defDBVersion.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
      defDBVersion.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
      defDBVersion.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
      defDBVersion.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
      defDBVersion.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
      defDBVersion.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    AltbestandKey INT,\r\n";
      defDBVersion.CommandCreate += "    LastChanged timestamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "AbschlussCheck";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // A single nullable BIT column with no key, so the table accepts any number of rows,
      // duplicates and NULLs included.
      defDBVersion.CommandCreate += "  CanDo BIT\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Beleg";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Beleg\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
      // Datum and ErfassungsDatum are DATE, so any time part is dropped on storage. The
      // Sig_*_Datum columns are DATETIME and keep the time.
      defDBVersion.CommandCreate += "    Datum DATE NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
      defDBVersion.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
      defDBVersion.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
      // KundeNr and LieferantNr are both nullable references, so a Beleg row may link to a
      // customer, a supplier, both or neither. Both tables must already exist when this one is
      // created.
      defDBVersion.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
      defDBVersion.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
      defDBVersion.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
      defDBVersion.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
      defDBVersion.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
      defDBVersion.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
      // Korrigiert, KorrigiertVon and AnbruchZu refer back to Beleg itself, which SQL Server
      // allows within the table's own CREATE. Each must be NULL or an existing BelegNr, and a
      // referenced row cannot be deleted while another row still points at it.
      defDBVersion.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
      defDBVersion.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
      defDBVersion.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
      defDBVersion.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    AltbestandKey INT,\r\n";
      defDBVersion.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    LastChanged TIMESTAMP\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // Each index gets its own entry, with the SQL in CommandIndex rather than CommandCreate,
      // placed after the Beleg entry because the table must exist first. Keying on AnbruchZu lets
      // lookups of the rows pointing at a given BelegNr seek instead of scanning Beleg.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // INCLUDE columns are stored only at the index leaf. A query that filters on Jahr and
      // IstEBBeleg and reads BelegNr and Datum can be answered from this index without touching
      // the table rows.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // Key order matters here. The index can seek on IstEBBeleg alone or together with
      // Sig_Signator and Jahr, but a filter on Jahr alone cannot use it for a seek.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // Keyed on Jahr only and carrying BelegNr and LastChanged, this index covers reading the
      // rowversion of every Beleg of one year without touching the table.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // The same columns as the previous index with the roles swapped: it seeks on BelegNr and
      // returns Jahr and LastChanged for a single Beleg.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
      this.lstCreates.Add(defDBVersion);

      //IstRückdatiert, DatumÄnderungenVorerfassungszeit, SankAnzahl nicht übernommen
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Position";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Position\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
      // NOT NULL references: every position must belong to an existing Beleg, and below it must
      // name an existing StaerkeStueck row. Both tables appear earlier in the list.
      defDBVersion.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
      defDBVersion.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
      // Menge is required, while LagerstandSG3 may stay NULL. Both use the DECIMAL(10,3) range of
      // up to ±9999999.999.
      defDBVersion.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
      defDBVersion.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
      defDBVersion.CommandCreate += "    StueckVoll INTEGER,\r\n";
      defDBVersion.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
      // Storniert has no DEFAULT, so every insert must state it explicitly.
      defDBVersion.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
      defDBVersion.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
      defDBVersion.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
      defDBVersion.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
      // AnbruchZu points back into Position, the same self-reference pattern as in Beleg.
      defDBVersion.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
      defDBVersion.CommandCreate += "    AltbestandKey INTEGER,\r\n";
      defDBVersion.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    LastChanged TIMESTAMP\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // With BelegNr and PositionNr as keys, the positions of one Beleg can be read in PositionNr
      // order straight from the index.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // Leading with StaerkeStueckNr and holding BelegNr and Menge as keys, this index lets sums
      // of Menge per StaerkeStueckNr be computed without reading the table rows.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // LastChanged changes on every update of a position, so this index entry is rewritten
      // whenever such a row is modified.
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      defDBVersion.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      this.lstCreates.Add(defDBVersion);

      #region BelegConf
      //IstBeleg nicht übernommen
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "BelegConf";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE BelegConf\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // BelegNr is nullable, so a BelegConf row can exist with no linked Beleg.
      defDBVersion.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
      // A piece holding only whitespace adds a blank line, which SQL Server ignores.
      defDBVersion.CommandCreate += "	\r\n";
      // BuchungsDatum is NOT NULL but defaults to the insert time, so inserts may leave it out;
      // ConfStatus likewise defaults to 0.
      defDBVersion.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
      defDBVersion.CommandCreate += "	ConfDatum datetime,\r\n";
      defDBVersion.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
      defDBVersion.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
      defDBVersion.CommandCreate += "	AllPositionsOk BIT,\r\n";
      // bigint matches the type of UploadSystem's key, but there is no REFERENCES clause, so the
      // database does not check the value. UploadSystem also appears only further down the list.
      defDBVersion.CommandCreate += "	UploadSystemId bigint,\r\n";
      defDBVersion.CommandCreate += "	UploadTries int,\r\n";
      defDBVersion.CommandCreate += "	FirstTry datetime,\r\n";
      defDBVersion.CommandCreate += "	LastTry datetime,\r\n";
      defDBVersion.CommandCreate += "	LastChanged timestamp\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      //IstBeleg nicht übernommen
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "BelegOrigPosition";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // The nullable reference makes BelegConf a required predecessor in the list. Menge is the
      // only NOT NULL column besides the key.
      defDBVersion.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
      defDBVersion.CommandCreate += "	\r\n";
      defDBVersion.CommandCreate += "	OrigPosNr INT,\r\n";
      defDBVersion.CommandCreate += "	PZN NVARCHAR(8),\r\n";
      defDBVersion.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      //IstBeleg nicht übernommen
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "BelegConfPosition";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // Column for column the same as BelegOrigPosition, and it also hangs off BelegConf through a
      // nullable BelegConfNr.
      defDBVersion.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
      defDBVersion.CommandCreate += "	\r\n";
      defDBVersion.CommandCreate += "	OrigPosNr INT,\r\n";
      defDBVersion.CommandCreate += "	PZN NVARCHAR(8),\r\n";
      defDBVersion.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);
      #endregion
      
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Protokoll";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Protokoll\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // Zeitpunkt is NOT NULL without a DEFAULT, so each Protokoll insert must supply the time.
      // Every other column may stay NULL.
      defDBVersion.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
      // BenutzerName is plain text with no constraint tying it to Benutzer, so deleting or
      // renaming a user leaves existing Protokoll rows unchanged.
      defDBVersion.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
      defDBVersion.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
      defDBVersion.CommandCreate += "    Buchungsjahr INT,\r\n";
      defDBVersion.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
      defDBVersion.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
      defDBVersion.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
      defDBVersion.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
      defDBVersion.CommandCreate += "    Typ INTEGER\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);
      
      #endregion

      #region Archiv
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "DokumentZuordnung";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // IstQueue has no DEFAULT and must be given. The three references below are all nullable,
      // and the database does not require exactly one of them to be set.
      defDBVersion.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
      // Beleg, Protokoll and Abschluss are all added earlier in the list, which these references
      // require at creation time.
      defDBVersion.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
      defDBVersion.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
      defDBVersion.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "DokumentDBInfo";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Jahr int NOT NULL,\r\n";
      // DBGuid is NOT NULL and has no DEFAULT such as NEWID(), so the inserting code must provide
      // the value.
      defDBVersion.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
      // Rows inserted without DBVersion get 100.
      defDBVersion.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "Dokument";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE Dokument\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
      // Two NOT NULL references: a Dokument row can only be inserted once its DokumentZuordnung
      // and DokumentDBInfo rows exist.
      defDBVersion.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
      defDBVersion.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Seiten int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
      // The -- turns this piece into a SQL comment, so no Daten column is created.
      defDBVersion.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
      // DokumentdatenId is NOT NULL but carries no REFERENCES clause, so the database accepts any
      // integer here.
      defDBVersion.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.CommandIndex = "";
      // Keyed on DokumentZuordnungNr then DokumentNr, so all documents of one assignment can be
      // read in DokumentNr order from the index.
      defDBVersion.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
      defDBVersion.CommandIndex += "(\r\n";
      defDBVersion.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
      defDBVersion.CommandIndex += "  DokumentNr ASC\r\n";
      defDBVersion.CommandIndex += ")\r\n";
      this.lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      this.lstCreates.Add(defDBVersion);
      #endregion

      #region TemporaryScan
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "TemporaryScan";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // Rotation is the only NOT NULL column besides the key, and it defaults to 0, so a row can
      // be inserted with nothing but image bytes.
      defDBVersion.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
      defDBVersion.CommandCreate += "	SortOrderId int,\r\n";
      defDBVersion.CommandCreate += "	QueueId int,\r\n";
      // bigint matches ClientAliveSystem's key type, but there is no REFERENCES clause, and that
      // table is added later in the list.
      defDBVersion.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
      defDBVersion.CommandCreate += "	Typ nvarchar(10),\r\n";
      defDBVersion.CommandCreate += "	SVNr nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "	NAR nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "	HERNAR nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "	LastChanged timestamp,\r\n";
      // Each varbinary(max) column can hold up to 2^31-1 bytes per row, so one row may carry three
      // full images.
      defDBVersion.CommandCreate += "	ImageBytes varbinary(max),\r\n";
      defDBVersion.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
      defDBVersion.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      this.lstCreates.Add(defDBVersion);
      #endregion

      #region TemporaryData
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "TemporaryScanChangeset";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // The key column has the same name as the table. Changeset and Zeilen are both nullable.
      defDBVersion.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
      defDBVersion.CommandCreate += "	Changeset bigint,\r\n";
      defDBVersion.CommandCreate += "	Zeilen int\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);
      #endregion

      #region Allg
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "TemporaryCheckDisable";
      defDBVersion.CommandCreate= "";
      defDBVersion.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // A one-column table with no key, so it accepts any number of rows, NULL values included.
      defDBVersion.CommandCreate += "	Value int\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "TempLockTable(Id";
      defDBVersion.CommandCreate = "";
      // The whole statement sits in one piece, and the resulting table again has no key.
      defDBVersion.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "UmbuchungTransaction";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // Rueckgaengig and Datum are NOT NULL with defaults (0 and the insert time), so an insert
      // naming only Beschreibung still produces a complete row.
      defDBVersion.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
      defDBVersion.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "PosUmbuchungen";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
      // All ids here are NOT NULL plain integers with no REFERENCES, so the database checks
      // neither Suchtmittel, StaerkeStueck, Position nor UmbuchungTransaction. Only Menge may stay
      // NULL.
      defDBVersion.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	PositionNr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Menge decimal(10,3),\r\n";
      // TransId is required but unconstrained; the database accepts any integer, whether or not it
      // matches an UmbuchungTransactionId.
      defDBVersion.CommandCreate += "	TransId int NOT NULL\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "PosUmbuchungenEB";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
      // BelegNr, Jahr and the four old/new Suchtmittel and StaerkeStueck ids are required. The
      // position numbers and the quantities may stay NULL.
      defDBVersion.CommandCreate += "	BelegNr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Jahr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	SumMenge decimal(10,3),\r\n";
      defDBVersion.CommandCreate += "	OldPosNr int,\r\n";
      defDBVersion.CommandCreate += "	OldMenge decimal(10,3),\r\n";
      defDBVersion.CommandCreate += "	NewPosNr int,\r\n";
      defDBVersion.CommandCreate += "	NewMenge decimal(10,3),\r\n";
      defDBVersion.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	TransId int NOT NULL\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "UmbuchungOrigData";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
      // DataType, OldId and TransId are required plain integers. XMLInformation is nvarchar(max),
      // so its text length is not limited by the column size.
      defDBVersion.CommandCreate += "	DataType int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	OldId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	TransId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	XMLInformationDDVersion int,\r\n";
      defDBVersion.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "PosUmbuchungenLieferant";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // The key is named PosUmbuchungId, as in PosUmbuchungen, but it is a separate IDENTITY. Both
      // tables start at 1, so the value 1 can appear in each of them, one row per table.
      defDBVersion.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	BelegNr int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	TransId int NOT NULL\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);
      #endregion

      #region DataService
      defDBVersion = new DBDefinition();
      defDBVersion.Name = "PZNBarcode";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // No UNIQUE constraint covers PZN or EAN, so the same code can appear in several rows.
      // LastChanged is declared NOT NULL, although a rowversion is always filled by the server
      // anyway.
      defDBVersion.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
      defDBVersion.CommandCreate += "	PZN nvarchar(7) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "DatendienstInfo";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      defDBVersion.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
      // Typ, Datum, Quelle and Success must be supplied on insert. Einspieldatum defaults to the
      // insert time.
      defDBVersion.CommandCreate += "	Typ int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Datum datetime NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
      defDBVersion.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
      defDBVersion.CommandCreate += "	Quelle int NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Success bit NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Status nvarchar(100)\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);
      #endregion

      #region System
      defDBVersion = new DBDefinition();//Übernahme aus DD 1.6.0.59
      defDBVersion.Name = "UploadSystem";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE UploadSystem\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // ThreadStart and ThreadLastAlive are NOT NULL without defaults, so both times must be given
      // on insert. DeleteFlag defaults to 0.
      defDBVersion.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
      defDBVersion.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	ThreadId nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "	Node nvarchar(25),\r\n";
      defDBVersion.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();//Übernahme aus DD 1.6.0.59
      defDBVersion.Name = "ClientAliveSystem";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // The same layout as UploadSystem with Client-prefixed names, plus a Scan flag that also
      // defaults to 0.
      defDBVersion.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
      defDBVersion.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	ClientName nvarchar(50),\r\n";
      defDBVersion.CommandCreate += "	Node nvarchar(25),\r\n";
      defDBVersion.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();//Übernahme aus DD 1.6.0.59
      defDBVersion.Name = "UpdateInfo";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // FileSize, LastModifiedDate, Typ and FileId are required. Typ is char(1), so it holds
      // exactly one character, padded with a space when empty.
      defDBVersion.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
      defDBVersion.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "LoginInfo";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE LoginInfo\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // UserId is a nullable plain integer with no REFERENCES to Benutzer. LastLoginTime is NOT
      // NULL with no DEFAULT.
      defDBVersion.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
      defDBVersion.CommandCreate += "	UserId int,\r\n";
      defDBVersion.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
      defDBVersion.CommandCreate += ")\r\n";
      lstCreates.Add(defDBVersion);

      defDBVersion = new DBDefinition();
      defDBVersion.Name = "trgDebug";
      defDBVersion.CommandCreate = "";
      defDBVersion.CommandCreate += "CREATE TABLE trgDebug\r\n";
      defDBVersion.CommandCreate += "(\r\n";
      // Every column except the identity key is nullable, so rows can be logged with any subset of
      // the values.
      defDBVersion.CommandCreate += "	trgDebugId INT IDENTITY(1,1) PRIMARY KEY NOT NULL,\r\n";
      defDBVersion.CommandCreate += "	CallId int,\r\n";
      defDBVersion.CommandCreate += "	QueueId int,\r\n";
      defDBVersion.CommandCreate += "	Before bit,\r\n";
      defDBVersion.CommandCreate += "	TemporaryScanId int,\r\n";
      defDBVersion.CommandCreate += "	SortOrderId int\r\n";
      defDBVersion.CommandCreate += ") \r\n";
      lstCreates.Add(defDBVersion);
      #endregion
  
    }
  }
}
