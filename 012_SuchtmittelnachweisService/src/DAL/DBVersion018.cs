/*
 * Builds the schema for database version 18 as an ordered list of DBDefinition entries. InitTables
 * creates one object per step and appends it to the inherited lstCreates list: CREATE TABLE text
 * in CommandCreate together with a Name, CREATE INDEX text in CommandIndex, and a DELETE/INSERT
 * pair in CommandUpdate that sets the row in DBVersion to 18. The method runs no SQL itself; it
 * only fills lstCreates, which is the only state it touches. Every table named in a REFERENCES
 * clause is appended before the tables that point at it, and each index comes after its table. SQL
 * text is built one source line at a time, with each line ending in CRLF.
 */
using System.Threading;

using BLL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion018 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Adds entries to lstCreates in a fixed order and never clears or checks the list first.
        /// Calling it twice would append every definition a second time. Nothing here opens a
        /// connection or runs a command; the strings are only stored on the DBDefinition objects.
        /// </summary>
        public void InitTables()
        {
            // A single variable is reused, but each block assigns a new DBDefinition before
            // setting properties and adding it. Every list entry is therefore a separate object.
            // If the new were left out, the same object would be added twice, and the later
            // property values would overwrite the earlier ones in both list slots.
            DBDefinition Def = null;

            #region DBVersion
            // The table definitions in this method set both Name and CommandCreate. The Name
            // matches the table created in the command text.
            Def = new DBDefinition();
            Def.Name = "DBVersion";
            Def.CommandCreate = "";
            // Each fragment ends with \r\n, so the finished command has one SQL line per column.
            // This matters wherever a fragment carries a "--" comment, because that comment then
            // stops at the line break.
            Def.CommandCreate += "CREATE TABLE DBVersion\r\n";
            Def.CommandCreate += "(\r\n";
            // IDENTITY(1,1) makes SQL Server number rows 1, 2, 3 and so on by itself. For that
            // reason the INSERT below lists only the version column and leaves out DBVersionId.
            Def.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The column is text, yet the INSERT below passes the integer 18. SQL Server converts
            // it implicitly, so the stored value is the string '18'.
            Def.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);

            // This entry has no Name and no CommandCreate, only CommandUpdate. It marks a data
            // change rather than a table to create.
            Def = new DBDefinition();
            Def.CommandUpdate = "";
            // The DELETE has no WHERE clause, so it empties DBVersion. When it runs before the
            // INSERT of the next entry, the table ends up holding exactly one row. In the reverse
            // order the table would be left empty.
            Def.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandUpdate = "";
            // Worked example: on an empty DBVersion this inserts one row with DBVersionId 1 and
            // Versionsnummer '18'. After earlier rows were deleted, the identity value keeps
            // counting upward, because DELETE does not reset an IDENTITY seed.
            Def.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(18)\r\n";
            lstCreates.Add(Def);
            #endregion DBVersion

            #region ChangesetCheck
            Def = new DBDefinition();
            // The primary key column below has the same name as the table, ChangesetInformation.
            // TemporaryScanChangeset follows the same pattern.
            Def.Name = "ChangesetInformation";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "    Jahr INT,\r\n";
            // bigint is eight bytes wide, the same width as the rowversion values held in the
            // LastChanged columns of Beleg and Position.
            Def.CommandCreate += "    PosLastChanged bigint,\r\n";
            Def.CommandCreate += "    BelegLastChanged bigint,\r\n";
            Def.CommandCreate += "    PositionsCount int\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region UebungsInfo
            // A key column plus two flags. Both flags are NOT NULL with default 0, so an INSERT
            // that lists neither stores 0 in both.
            Def = new DBDefinition();
            Def.Name = "UebungsInfo";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Suchtmittel
            // StaerkeStueck and SubstanzUmrechnung below reference this table. It has to be
            // created before either of them, because SQL Server rejects a REFERENCES clause that
            // names a table that does not exist yet.
            Def = new DBDefinition();
            Def.Name = "Suchtmittel";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            Def.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT holds 0 to 255. A value such as 256 or -1 fails on insert with an arithmetic
            // overflow.
            Def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            Def.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            Def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // The GUID column is nullable, so a row can exist without one. StaerkeStueck,
            // SubstanzUmrechnung and Lieferant declare the same nullable column.
            Def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // The two DD_ flags have opposite defaults. An INSERT that omits both stores
            // DD_Eigenpflege = 1 and DD_Exportiert = 0.
            Def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            Def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // In SQL Server, TIMESTAMP is rowversion, not a date. The server sets a new,
            // database-wide increasing eight-byte value on every insert and every update of the
            // row, and client code cannot write it.
            Def.CommandCreate += "    LastChanged TimeStamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region StaerkeStueck
            // One row per strength or pack of a Suchtmittel. Position refers to this table through
            // StaerkeStueckNr.
            Def = new DBDefinition();
            Def.Name = "StaerkeStueck";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES without a column list points at the primary key of Suchtmittel, which is
            // SuchtmittelNr. Because the column is NOT NULL, every row must name an existing
            // Suchtmittel. With the default NO ACTION rule, deleting a Suchtmittel that is still
            // referenced here fails.
            Def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The "--" inside the string begins a T-SQL comment that runs only up to the \r\n at
            // the end of this fragment. The next column is therefore still parsed. Without that
            // line break, the comment would swallow every following column and the closing
            // parenthesis.
            Def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            Def.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    StueckZahl INTEGER,\r\n";
            Def.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            Def.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // NVARCHAR(8) accepts up to eight characters. A longer value is rejected on insert
            // with a truncation error.
            Def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            // As at the GesamtBezeichnung line, the trailing "--" text belongs to the command
            // string but not to the schema. It ends at this fragment's line break.
            Def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            Def.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            Def.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            Def.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            Def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            Def.CommandCreate += "    LastChanged TimeStamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Substanzumrechnung
            // Second child table of Suchtmittel. Like StaerkeStueck, it requires a valid
            // SuchtmittelNr on every row.
            Def = new DBDefinition();
            Def.Name = "SubstanzUmrechnung";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            Def.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) stores ten digits in total, three of them after the point. The largest
            // value is therefore 9999999.999. A quantity of 12345678 overflows, and 1.2345 is
            // rounded to 1.235.
            Def.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            Def.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            Def.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            Def.CommandCreate += "    LastChanged TimeStamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Benutzer
            // Abschluss, Beleg and Position each point at this table twice, through Sig_Erfasser
            // and Sig_Signator, so it is created before all of them.
            Def = new DBDefinition();
            Def.Name = "Benutzer";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Benutzer\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // VARCHAR(20) is non-Unicode and holds at most twenty characters.
            // Protokoll.BenutzerName, by contrast, is NVARCHAR(50).
            Def.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            Def.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            Def.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            Def.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            Def.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            Def.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // IstSuperUser through GeschaeftsPartner are NOT NULL with no default, so every INSERT
            // must supply all six. Signieren and istDeaktiviert fall back to 0 when left out.
            Def.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            Def.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() fills in the server's local date and time when the column is omitted. The
            // column is still nullable, so an explicit NULL is stored as NULL.
            Def.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            Def.CommandCreate += "    LastChanged timestamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Kunde
            // Referenced by Beleg.KundeNr, so it is created before Beleg.
            Def = new DBDefinition();
            Def.Name = "Kunde";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Kunde\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed width. A shorter value is padded with trailing spaces to ten
            // characters, and a longer one is rejected.
            Def.CommandCreate += "    SVNr CHAR(10),\r\n";
            Def.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            Def.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            Def.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            Def.CommandCreate += "    Name NVARCHAR(100),\r\n";
            Def.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            Def.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            Def.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            Def.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            Def.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            Def.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            Def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    AltbestandKey INT,\r\n";
            Def.CommandCreate += "    LastChanged TimeStamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Lieferant
            // Referenced by Beleg.LieferantNr, so it is created before Beleg.
            Def = new DBDefinition();
            Def.Name = "Lieferant";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Lieferant\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            Def.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            Def.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            Def.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            Def.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            Def.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            Def.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            // Unlike the DD_ flags above, ManuelleAnlage has no default. An INSERT must give it a
            // value, as in Suchtmittel.
            Def.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            Def.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            Def.CommandCreate += "    AltbestandKey INT,\r\n";
            Def.CommandCreate += "    LastChanged TimeStamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion


            #region Parameter
            // Every column except the key, Lizenz, the directory and web service columns, and
            // LastChanged is NOT NULL with a default. An INSERT that supplies no values still
            // produces a complete row.
            Def = new DBDefinition();
            Def.Name = "Parameter";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Parameter\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            Def.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            Def.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            // The three ...BelegDatum columns and LieferantNr are plain integers with default 0.
            // LieferantNr is not declared as a reference to Lieferant.
            Def.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            Def.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            // Defaults differ: SignaturAutomatisch starts as 1, while SignaturNachJederBuchung and
            // both DokumentenArchiv flags start as 0.
            Def.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            Def.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            Def.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            Def.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            Def.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            Def.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            Def.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            Def.CommandCreate += "    StammURL nvarchar(500),\r\n";
            Def.CommandCreate += "    LastChanged TimeStamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Abschluss
            // Created after Benutzer because both signature columns reference it.
            // DokumentZuordnung references this table later.
            Def = new DBDefinition();
            Def.Name = "Abschluss";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Abschluss\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            Def.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            Def.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            Def.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            Def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            Def.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            Def.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // The signature columns are nullable foreign keys. NULL passes the check, while a
            // non-null value must be an existing BenutzerNr.
            Def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            Def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            Def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            Def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            Def.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            Def.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) is not limited to 4000 characters. It can hold up to about 2 GB per
            // value.
            Def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            Def.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            Def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    AltbestandKey INT,\r\n";
            Def.CommandCreate += "    LastChanged timestamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region AbschlussCheck
            // One nullable BIT column with no key, so the table accepts duplicate rows and NULLs.
            Def = new DBDefinition();
            Def.Name = "AbschlussCheck";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "  CanDo BIT\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Beleg
            // Needs Kunde, Lieferant and Benutzer to exist first, all of which appear earlier in
            // the list.
            Def = new DBDefinition();
            Def.Name = "Beleg";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Beleg\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            Def.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            Def.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE, which stores no time of day. The Sig_..._Datum
            // columns are datetime, which does store the time.
            Def.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            Def.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            Def.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            Def.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable and unrelated by any constraint. A row may
            // name a customer, a supplier, both or neither.
            Def.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            Def.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            Def.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            Def.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            Def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            Def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            Def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu refer back to Beleg itself. A self-reference
            // is allowed inside the CREATE TABLE that defines the table. All three are nullable,
            // so a Beleg need not point at another one.
            Def.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            Def.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            Def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            Def.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    AltbestandKey INT,\r\n";
            Def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            
            // Index entries carry only CommandIndex, with no Name and no CommandCreate. They come
            // after the table they index.
            Def = new DBDefinition();
            Def.CommandIndex = "";
            // Keyed on AnbruchZu, so finding the Belege that point at a given Beleg through
            // AnbruchZu can use a seek instead of a scan.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // The key order is Jahr, then IstEBBeleg. A query can seek on Jahr alone or on both
            // columns, but not on IstEBBeleg alone. Datum and BelegNr are read from the index
            // leaf.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // The leading key is IstEBBeleg, followed by Sig_Signator and Jahr. A filter on Jahr
            // alone cannot seek here; it relies on the Jahr-keyed indexes next to it.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // A query that filters by Jahr and returns BelegNr and LastChanged can be answered
            // from this index without touching the table.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // This is the reverse direction: it is keyed on BelegNr and carries Jahr and
            // LastChanged, for lookups that start from a known Beleg.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(Def);
            #endregion

            #region Position
            // Needs Beleg, StaerkeStueck and Benutzer to exist first. Position also references
            // itself through AnbruchZu.
            Def = new DBDefinition();
            Def.Name = "Position";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Position\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // JournalNummer is required on every row and gets its own index below.
            Def.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            Def.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            Def.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            Def.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            // Menge must always be given. LagerstandSG3 is explicitly NULL-able and shares the
            // same DECIMAL(10,3) range, up to 9999999.999.
            Def.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            Def.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            Def.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            Def.CommandCreate += "    StueckVoll INTEGER,\r\n";
            Def.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            Def.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            Def.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            Def.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            Def.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            Def.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // A self-reference like Beleg.AnbruchZu, but at position level. It is nullable, so
            // only some positions point at another position.
            Def.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            Def.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            Def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // Composite key of BelegNr, then PositionNr. The positions of one Beleg are stored
            // next to each other in PositionNr order within the index.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(Def);
            
            Def = new DBDefinition();
            Def.CommandIndex = "";
            // StaerkeStueckNr is the leading key, and BelegNr and Menge are further key columns.
            // Summing Menge per StaerkeStueckNr can then be done from this index alone.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // Keyed on BelegNr, then LastChanged, so the rowversion values of one Beleg's
            // positions can be read with a single seek.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // A single-column index on JournalNummer. Lookups by journal number seek here, because
            // JournalNummer is not part of the table's key.
            Def.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            lstCreates.Add(Def);

            #endregion Position


            #region BelegConf
            // Needs Beleg to exist first. BelegOrigPosition and BelegConfPosition below both
            // reference this table.
            Def = new DBDefinition();
            Def.Name = "BelegConf";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE BelegConf\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegNr is nullable, so a BelegConf row can exist without being tied to a Beleg.
            Def.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
            Def.CommandCreate += "	\r\n";
            // BuchungsDatum is NOT NULL with getdate() as its default. An INSERT that omits it
            // stores the server's current date and time.
            Def.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
            Def.CommandCreate += "	ConfDatum datetime,\r\n";
            Def.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
            Def.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
            Def.CommandCreate += "	AllPositionsOk BIT,\r\n";
            // bigint matches the type of UploadSystem.UploadSystemId, but no REFERENCES clause
            // links the two tables.
            Def.CommandCreate += "	UploadSystemId bigint,\r\n";
            Def.CommandCreate += "	UploadTries int,\r\n";
            Def.CommandCreate += "	FirstTry datetime,\r\n";
            Def.CommandCreate += "	LastTry datetime,\r\n";
            Def.CommandCreate += "	LastChanged timestamp\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region BelegOrigPosition
            // Its columns match those of BelegConfPosition except for the key name. Both tables
            // hang off BelegConf through a nullable BelegConfNr.
            Def = new DBDefinition();
            Def.Name = "BelegOrigPosition";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            Def.CommandCreate += "	\r\n";
            Def.CommandCreate += "	OrigPosNr INT,\r\n";
            Def.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            Def.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            Def.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region BelegConfPosition
            // Same shape as BelegOrigPosition. Menge is NOT NULL here as well, so every row needs
            // a quantity.
            Def = new DBDefinition();
            Def.Name = "BelegConfPosition";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            Def.CommandCreate += "	\r\n";
            Def.CommandCreate += "	OrigPosNr INT,\r\n";
            Def.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            Def.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            Def.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion


            #region Protokoll
            // Referenced by DokumentZuordnung.ProtokollNr, so it is created before that table.
            Def = new DBDefinition();
            Def.Name = "Protokoll";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Protokoll\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            Def.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            Def.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            Def.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            Def.CommandCreate += "    Buchungsjahr INT,\r\n";
            Def.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            Def.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            Def.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            Def.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            Def.CommandCreate += "    Typ INTEGER\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region DokumentZuordnung
            // Three nullable foreign keys to Beleg, Protokoll and Abschluss, all created earlier.
            // No constraint requires exactly one of them to be set.
            Def = new DBDefinition();
            Def.Name = "DokumentZuordnung";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            Def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            Def.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            Def.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region DokumentDatenbank
            // The Name and the created table are both DokumentDBInfo, even though the surrounding
            // region is labelled differently.
            Def = new DBDefinition();
            Def.Name = "DokumentDBInfo";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            Def.CommandCreate += "    Jahr int NOT NULL,\r\n";
            Def.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            Def.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            // DBVersion defaults to 100 when an INSERT leaves it out.
            Def.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion


            #region Dokumente
            // Both DokumentZuordnungNr and DokumentDBInfoNr are NOT NULL foreign keys, so the
            // referenced rows must exist first. DokumentdatenId is a required int without a
            // REFERENCES clause.
            Def = new DBDefinition();
            Def.Name = "Dokument";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE Dokument\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            Def.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            Def.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            Def.CommandCreate += "    Seiten int NOT NULL,\r\n";
            Def.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            Def.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            Def.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            Def.CommandIndex = "";
            // CREATE INDEX without CLUSTERED or NONCLUSTERED creates a nonclustered index. Its key
            // is DokumentZuordnungNr, then DokumentNr, both ascending, so the documents of one
            // assignment come out in DokumentNr order.
            Def.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            Def.CommandIndex += "(\r\n";
            Def.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            Def.CommandIndex += "  DokumentNr ASC\r\n";
            Def.CommandIndex += ")\r\n";
            lstCreates.Add(Def);

            Def = new DBDefinition();
            lstCreates.Add(Def);
            #endregion

            #region TemporaryScan
            // Holds up to three varbinary(max) images per row. ClientAliveSystemId is a bigint
            // like the key of ClientAliveSystem, but it is not declared as a reference.
            Def = new DBDefinition();
            Def.Name = "TemporaryScan";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            Def.CommandCreate += "	SortOrderId int,\r\n";
            Def.CommandCreate += "	QueueId int,\r\n";
            Def.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
            Def.CommandCreate += "	Typ nvarchar(10),\r\n";
            Def.CommandCreate += "	SVNr nvarchar(50),\r\n";
            Def.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
            Def.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
            Def.CommandCreate += "	NAR nvarchar(50),\r\n";
            Def.CommandCreate += "	HERNAR nvarchar(50),\r\n";
            // Rotation is NOT NULL with default 0, the same as Dokument.Rotation.
            Def.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "	LastChanged timestamp,\r\n";
            Def.CommandCreate += "	ImageBytes varbinary(max),\r\n";
            Def.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
            Def.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region temporarySan
            Def = new DBDefinition();
            // Three columns: an identity key named like the table, a bigint Changeset, and an int
            // Zeilen.
            Def.Name = "TemporaryScanChangeset";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "	Changeset bigint,\r\n";
            Def.CommandCreate += "	Zeilen int\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region temporary Check Disable
            Def = new DBDefinition();
            // A single nullable int column with no key.
            Def.Name = "TemporaryCheckDisable";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	Value int\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region temporary locking
            Def = new DBDefinition();
            Def.Name = "TempLockTable(Id";
            Def.CommandCreate = "";
            // A single-column table created in one fragment with no line breaks.
            Def.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(Def);
            #endregion

            #region UmbuchungTransaction
            // The PosUmbuchungen..., UmbuchungOrigData tables below each carry a TransId int NOT
            // NULL. None of them declares a REFERENCES clause to this table.
            Def = new DBDefinition();
            Def.Name = "UmbuchungTransaction";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            Def.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
            // Rueckgaengig defaults to 0 and Datum to getdate(). An INSERT that supplies only
            // Beschreibung fills in both.
            Def.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region PosUmbuchungen
            // Each row records an old and a new Suchtmittel and StaerkeStueck for one PositionNr.
            // All these ids are NOT NULL, while Menge may be NULL.
            Def = new DBDefinition();
            Def.Name = "PosUmbuchungen";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            Def.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            Def.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            Def.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            Def.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            Def.CommandCreate += "	PositionNr int NOT NULL,\r\n";
            Def.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
            Def.CommandCreate += "	Menge decimal(10,3),\r\n";
            Def.CommandCreate += "	TransId int NOT NULL\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region PosUmbuchungenEB
            // Like PosUmbuchungen, but per BelegNr and Jahr, with old and new position numbers and
            // quantities. Those may be NULL, while the Suchtmittel and StaerkeStueck ids may not.
            Def = new DBDefinition();
            Def.Name = "PosUmbuchungenEB";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            Def.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            Def.CommandCreate += "	Jahr int NOT NULL,\r\n";
            Def.CommandCreate += "	SumMenge decimal(10,3),\r\n";
            Def.CommandCreate += "	OldPosNr int,\r\n";
            Def.CommandCreate += "	OldMenge decimal(10,3),\r\n";
            Def.CommandCreate += "	NewPosNr int,\r\n";
            Def.CommandCreate += "	NewMenge decimal(10,3),\r\n";
            Def.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            Def.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            Def.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            Def.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            Def.CommandCreate += "	TransId int NOT NULL\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region UmbuchungOrigData
            // XMLInformation is nvarchar(max). DataType, OldId and TransId are required, while the
            // XML and its version number may be NULL.
            Def = new DBDefinition();
            Def.Name = "UmbuchungOrigData";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            Def.CommandCreate += "	DataType int NOT NULL,\r\n";
            Def.CommandCreate += "	OldId int NOT NULL,\r\n";
            Def.CommandCreate += "	TransId int NOT NULL,\r\n";
            Def.CommandCreate += "	XMLInformationDDVersion int,\r\n";
            Def.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region PosUmbuchungenLieferant
            // Records an old and a new Lieferant id per BelegNr. All columns are NOT NULL.
            Def = new DBDefinition();
            Def.Name = "PosUmbuchungenLieferant";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            Def.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
            Def.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
            Def.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            Def.CommandCreate += "	TransId int NOT NULL\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region PZNBarcode
            // PZN holds at most seven characters and EAN at most thirteen, and both are required.
            // LastChanged is a rowversion, which the server always fills.
            Def = new DBDefinition();
            Def.Name = "PZNBarcode";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "	PZN nvarchar(7) NOT NULL,\r\n";
            Def.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
            Def.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region DatendienstInfo
            // Typ, Datum, Quelle and Success are required. Einspieldatum defaults to getdate()
            // when it is omitted.
            Def = new DBDefinition();
            Def.Name = "DatendienstInfo";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "	Typ int NOT NULL,\r\n";
            Def.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            Def.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            Def.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            Def.CommandCreate += "	Quelle int NOT NULL,\r\n";
            Def.CommandCreate += "	Success bit NOT NULL,\r\n";
            Def.CommandCreate += "	Status nvarchar(100)\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region UploadSystem
            // The key is a bigint identity, so its range goes far beyond int.
            // BelegConf.UploadSystemId uses the same type.
            Def = new DBDefinition();
            Def.Name = "UploadSystem";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
            Def.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
            Def.CommandCreate += "	ThreadId nvarchar(50),\r\n";
            Def.CommandCreate += "	Node nvarchar(25),\r\n";
            Def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region ClientAliveSystem
            // Same layout as UploadSystem, using Client... columns instead of Thread..., plus a
            // Scan flag that defaults to 0.
            Def = new DBDefinition();
            Def.Name = "ClientAliveSystem";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
            Def.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
            Def.CommandCreate += "	ClientName nvarchar(50),\r\n";
            Def.CommandCreate += "	Node nvarchar(25),\r\n";
            Def.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region UpdateInfo
            // Typ is char(1), so it always stores exactly one character, and a space is added when
            // an empty value is given. FileSize, LastModifiedDate and FileId are required.
            Def = new DBDefinition();
            Def.Name = "UpdateInfo";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            Def.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            Def.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            Def.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
            Def.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region LoginInfo
            // UserId is a nullable int with no REFERENCES clause to Benutzer. LastLoginTime must
            // be supplied on every insert.
            Def = new DBDefinition();
            Def.Name = "LoginInfo";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            Def.CommandCreate += "	UserId int,\r\n";
            Def.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
            Def.CommandCreate += ")\r\n";
            lstCreates.Add(Def);
            #endregion

            #region trgDebug
            // An identity key plus five nullable columns. No other table in this list references
            // it.
            Def = new DBDefinition();
            Def.Name = "trgDebug";
            Def.CommandCreate = "";
            Def.CommandCreate += "CREATE TABLE trgDebug\r\n";
            Def.CommandCreate += "(\r\n";
            Def.CommandCreate += "	trgDebugId INT IDENTITY(1,1) PRIMARY KEY NOT NULL,\r\n";
            Def.CommandCreate += "	CallId int,\r\n";
            Def.CommandCreate += "	QueueId int,\r\n";
            Def.CommandCreate += "	Before bit,\r\n";
            Def.CommandCreate += "	TemporaryScanId int,\r\n";
            Def.CommandCreate += "	SortOrderId int\r\n";
            Def.CommandCreate += ") \r\n";
            lstCreates.Add(Def);
            #endregion
        }

    }
}
