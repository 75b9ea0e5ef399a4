/*
 * Builds the ordered list of schema steps for database version 29 and runs no SQL itself. Each
 * step is a fresh DBDefinition that is appended to lstCreates and carries one of three things: a
 * SQL Server CREATE TABLE text together with the table Name, a CREATE INDEX text, or a plain
 * update statement. Whatever reads lstCreates decides when and how each command runs. Every table
 * with a REFERENCES clause is appended after the tables it points to, apart from self-references.
 * Each index step follows its table. The first steps clear DBVersion and then store 29 in it.
 */
using DAL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion029 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Only appends to lstCreates and never clears it. A second call on the same instance would
        /// therefore append every definition again, after the first set.
        /// </summary>
        public void InitTables()
        {
            // One variable is reused for every step. Each object must be passed to lstCreates.Add
            // before the next new DBDefinition replaces it, or that step is lost.
            DBDefinition create;

            #region DBVersion
            // The version table is the first table added. The update steps that follow write into
            // it, so it has to be created before them.
            create = new DBDefinition();
            create.Name = "DBVersion";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE DBVersion\r\n";
            create.CommandCreate += "(\r\n";
            // IDENTITY(1,1) makes the server number rows 1, 2, 3 and so on. An INSERT must leave
            // this column out, as the insert below does.
            create.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The version is stored as text, not as a number, so any comparison against it is a
            // string comparison unless the reader converts it.
            create.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            // This step sets only CommandUpdate and leaves Name and CommandCreate unset. That
            // makes it a statement to execute rather than a table to create.
            create = new DBDefinition();
            create.CommandUpdate = "";
            // Removes every existing version row before the insert below. As long as the two steps
            // run in this order, the table ends up holding exactly one row.
            create.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.CommandUpdate = "";
            // The numeric literal 29 goes into a VARCHAR column. SQL Server converts it
            // implicitly, so the stored value is the string '29'.
            create.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (29) \r\n";
            lstCreates.Add(create);
            #endregion

            #region ChangesetInformation
            // Holds a year with two bigint markers and a position count. Only the primary key is
            // constrained; all other columns accept NULL.
            create = new DBDefinition();
            create.Name = "ChangesetInformation";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            create.CommandCreate += "(\r\n";
            // The key column has the same name as its table. Queries refer to it as
            // ChangesetInformation.ChangesetInformation.
            create.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            create.CommandCreate += "    Jahr INT,\r\n";
            create.CommandCreate += "    PosLastChanged bigint,\r\n";
            create.CommandCreate += "    BelegLastChanged bigint,\r\n";
            create.CommandCreate += "    PositionsCount int\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region UebungsInfo
            // Both flags are NOT NULL with a default of 0. An INSERT that supplies no values gets
            // a row where both flags are false.
            create = new DBDefinition();
            create.Name = "UebungsInfo";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region Suchtmittel
            // Suchtmittel has no foreign keys of its own. It is added before StaerkeStueck and
            // SubstanzUmrechnung because both of them reference it.
            create = new DBDefinition();
            create.Name = "Suchtmittel";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            create.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT holds 0 to 255, so any code stored in Typ must stay inside that range or the
            // insert fails.
            create.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // SG2_Kz and, further down, ManuelleAnlage are NOT NULL without a default. Every
            // INSERT into Suchtmittel must supply both explicitly.
            create.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            create.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            create.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            create.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // DD_Eigenpflege is the only flag here that defaults to 1. A row inserted without it
            // counts as true, while DD_Exportiert, IstDeaktiviert and IstAnbruchZulaessig start as
            // false.
            create.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            create.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // In SQL Server, TIMESTAMP is rowversion. The server sets a new value on every insert
            // and update, the column cannot be written directly, and a table may have only one
            // such column.
            create.CommandCreate += "    LastChanged TimeStamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
            #region StaerkeStueck
            // Each StaerkeStueck row belongs to exactly one Suchtmittel row. The NOT NULL foreign
            // key below enforces this.
            create = new DBDefinition();
            create.Name = "StaerkeStueck";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES without a column list points at the primary key of Suchtmittel, which is
            // SuchtmittelNr. With the default NO ACTION rule, a Suchtmittel row that still has
            // StaerkeStueck rows cannot be deleted.
            create.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The text after -- is a SQL comment inside the generated statement. It ends at the
            // \r\n, so the next column is still parsed. Without that line break, every following
            // column would be swallowed by the comment.
            create.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            create.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    StueckZahl INTEGER,\r\n";
            create.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL without a default, so, like SuchtmittelNr, it has to be
            // supplied on every insert.
            create.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // PZN is limited to 8 characters. The same width is used in SubstanzUmrechnung,
            // BelegOrigPosition, BelegConfPosition and PZNBarcode.
            create.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            // These inline SQL comments depend on the line break in the same way, because -- runs
            // to the end of the line.
            create.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            create.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            create.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            create.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            create.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            create.CommandCreate += "    LastChanged TimeStamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
            #region SubstanzUmrechnung
            // Has the same foreign key pattern as StaerkeStueck: every row needs an existing
            // Suchtmittel. It is therefore also listed after Suchtmittel.
            create = new DBDefinition();
            create.Name = "SubstanzUmrechnung";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            create.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) keeps three places after the decimal point and up to seven before it,
            // so the largest value is 9999999.999. An input of 12.5 is stored as 12.500.
            create.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            create.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            create.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            create.CommandCreate += "    LastChanged TimeStamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion


            #region Benutzer
            // Benutzer is created before Abschluss, Beleg, Position and DokumentZuordnung, whose
            // signature and user columns reference it.
            create = new DBDefinition();
            create.Name = "Benutzer";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Benutzer\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName is non-Unicode VARCHAR(20), while the name columns next to it are
            // NVARCHAR. Characters outside the database code page may not survive in BenutzerName.
            create.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            create.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            create.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            create.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            // Salt is nullable but Passwort is NOT NULL. A row can therefore exist without a Salt
            // value, but never without a Passwort value.
            create.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            create.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // IstSuperUser and the five flags after it are NOT NULL without defaults. An INSERT
            // that leaves one out fails. Signieren and istDeaktiviert fall back to 0.
            create.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            create.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            create.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            create.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            create.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            create.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            create.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // If no value is given, getdate() fills in the server's local date and time at the
            // moment of insert.
            create.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            create.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            create.CommandCreate += "    LastChanged timestamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region Kunde
            // Kunde has no foreign keys and no NOT NULL columns apart from its key and
            // istDeaktiviert, which has a default. An INSERT that provides no columns therefore
            // succeeds.
            create = new DBDefinition();
            create.Name = "Kunde";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Kunde\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed length. A shorter value is padded with trailing spaces to ten
            // characters, which matters when the stored value is compared to untrimmed input.
            create.CommandCreate += "    SVNr CHAR(10),\r\n";
            create.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            create.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            create.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            create.CommandCreate += "    Name NVARCHAR(100),\r\n";
            create.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            create.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            create.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            create.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            create.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            create.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            create.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    AltbestandKey INT,\r\n";
            create.CommandCreate += "    LastChanged TimeStamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region Lieferant
            // Name and ManuelleAnlage are the only columns here that must be supplied. Every other
            // column is nullable or has a default.
            create = new DBDefinition();
            create.Name = "Lieferant";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Lieferant\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            create.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            create.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            create.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            create.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            create.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            create.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // UniqueSearchKey is a plain nullable column. No UNIQUE constraint or index is
            // declared, so the database itself accepts duplicates and NULLs.
            create.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            create.CommandCreate += "    AltbestandKey INT,\r\n";
            create.CommandCreate += "    LastChanged TimeStamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
            #region Parameter
            // Every column in Parameter is either nullable or has a default, so INSERT INTO
            // Parameter DEFAULT VALUES produces a complete row.
            create = new DBDefinition();
            create.Name = "Parameter";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Parameter\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The text columns default to an empty string instead of NULL, so reads of Name,
            // Strasse and Ort never return NULL unless NULL is written on purpose.
            create.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            create.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            create.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            create.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // This column is commented out in the SQL, so Parameter has no Signatur column. The
            // \r\n ends the comment, which lets SignaturAutomatisch still be parsed.
            create.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            // Only SignaturAutomatisch defaults to 1. The other signature and archive flags
            // default to 0.
            create.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            create.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            create.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            create.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            create.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            create.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            create.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            create.CommandCreate += "    StammURL nvarchar(500),\r\n";
            create.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
            // Unlike the integer settings around it, which default to 0, this one defaults to -1.
            create.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
            create.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
            create.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            // Backup settings: the flag is NOT NULL and defaults to 0, while the path, user and
            // password columns are nullable.
            create.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
            create.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
            create.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
            create.CommandCreate += "    LagerstandsAnzeigeAuswahl INT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    SuchtmittelauswahlSortierung INT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    SuchtmittelauswahlDeaktivierte INT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    LastChanged TimeStamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
            #region SicherungsstreckeHistory
            // Every column except the identity key is NOT NULL without a default. Each insert must
            // provide DBName, FromPath, ToPath, CopyWhen and CopyStatus.
            create = new DBDefinition();
            create.Name = "SicherungsstreckeHistory";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
            create.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
            create.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
            create.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
            create.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion


            #region Abschluss
            // Abschluss references Benutzer twice, so it must come after Benutzer in this list.
            // DokumentZuordnung references Abschluss and is added later.
            create = new DBDefinition();
            create.Name = "Abschluss";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Abschluss\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            create.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            create.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            // Jahr, both dates, AbschlussNummer, JournalNummer, Status and Typ must all be
            // supplied. JournalNummerVon and JournalNummerBis may remain NULL.
            create.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            create.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            create.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            create.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // Both signature references are nullable. A row may carry no user, but a non-NULL
            // value must match an existing BenutzerNr.
            create.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            create.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            create.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            create.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            create.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            create.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) removes the length limit for both remark columns. Values are limited
            // only by the server's maximum for large values.
            create.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            create.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            create.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    AltbestandKey INT,\r\n";
            create.CommandCreate += "    LastChanged timestamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
            #region AbschlussCheck
            // A table with one nullable BIT column, no key and no default. The schema places no
            // limit on the number of rows it can hold.
            create = new DBDefinition();
            create.Name = "AbschlussCheck";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "  CanDo BIT\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region Beleg
            // Beleg references Kunde, Lieferant and Benutzer, which all appear earlier, and it
            // references itself three times.
            create = new DBDefinition();
            create.Name = "Beleg";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Beleg\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            create.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            create.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE, which has no time part. The signature timestamps
            // below are datetime.
            create.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            create.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            create.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            create.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            create.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            // Both partner references are nullable. The schema allows a Beleg row with a customer,
            // with a supplier, with both or with neither.
            create.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            create.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            create.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            // IstEBBeleg is NOT NULL without a default, so every insert must set it. The two
            // indexes below that start with or include it depend on this value.
            create.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            create.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            create.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            create.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            create.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu point back into Beleg. A referenced row must
            // already exist, and that row cannot be deleted while another row still points at it.
            create.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            create.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            create.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            create.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    AltbestandKey INT,\r\n";
            create.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            create = new DBDefinition();
            // Index steps set only CommandIndex and no Name. This one covers lookups of Beleg rows
            // by AnbruchZu.
            create.CommandIndex = "";
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.CommandIndex = "";
            // The key order is Jahr, then IstEBBeleg. A filter on Jahr = 2020 alone can seek this
            // index, but a filter on IstEBBeleg alone cannot.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.CommandIndex = "";
            // The leading key is IstEBBeleg. A seek needs that value first, with Sig_Signator and
            // Jahr narrowing the range further.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.CommandIndex = "";
            // INCLUDE stores BelegNr and LastChanged in the leaf rows. A query that filters on
            // Jahr and reads only these columns can be answered from the index alone.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.CommandIndex = "";
            // The reverse arrangement: the key is BelegNr, and Jahr and LastChanged are carried
            // along.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(create);
            #endregion

            #region Position
            // Position references Beleg, StaerkeStueck, Benutzer and itself. All of them are
            // created earlier or within this same statement.
            create = new DBDefinition();
            create.Name = "Position";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Position\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // BelegNr is NOT NULL, so every position belongs to exactly one Beleg. StaerkeStueckNr
            // is nullable, so a position need not name a StaerkeStueck.
            create.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            create.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            create.CommandCreate += "    StaerkeStueckNr INTEGER REFERENCES StaerkeStueck,\r\n";
            // Menge is required and uses the same DECIMAL(10,3) range as SubstanzUmrechnung, which
            // is up to 9999999.999. LagerstandSG3 may be NULL.
            create.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            create.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            create.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            create.CommandCreate += "    StueckVoll INTEGER,\r\n";
            create.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL without a default, so each insert has to state it explicitly.
            create.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            create.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            create.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            create.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            create.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // AnbruchZu links one position to another row in the same table. The referenced
            // PositionNr must already exist.
            create.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            create.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            create.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            create = new DBDefinition();
            create.CommandIndex = "";
            // Keys are BelegNr and then PositionNr, so the positions of one Beleg are read in
            // PositionNr order from this index.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(create);
            create = new DBDefinition();
            create.CommandIndex = "";
            // All three columns are key columns. A query grouping or filtering by StaerkeStueckNr
            // and then BelegNr can read Menge without touching the table.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(create);
            create = new DBDefinition();
            create.CommandIndex = "";
            // Keys are BelegNr and LastChanged. The rowversion values of one Beleg's positions are
            // therefore reachable by a seek on BelegNr.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(create);
            create = new DBDefinition();
            create.CommandIndex = "";
            // Supports lookups by JournalNummer, which is not unique and is not the primary key.
            create.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(create);
            create = new DBDefinition();
            lstCreates.Add(create);
            #endregion

            #region BelegOrigPosition
            // BelegConf is added first in this group because BelegOrigPosition and
            // BelegConfPosition both reference it.
            create = new DBDefinition();
            create.Name = "BelegConf";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE BelegConf\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The reference to Beleg is nullable, so a BelegConf row may exist without a linked
            // Beleg.
            create.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            create.CommandCreate += "\t\r\n";
            // BuchungsDatum falls back to getdate() at insert time. ConfStatus starts at 0 unless
            // a value is given.
            create.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            create.CommandCreate += "\tConfDatum datetime,\r\n";
            create.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            create.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            create.CommandCreate += "\tWarehouseJobNumber NVARCHAR(20),\r\n";
            create.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId is a bigint to match the bigint identity of UploadSystem, but no
            // REFERENCES is declared. The database accepts any value here.
            create.CommandCreate += "\tUploadSystemId bigint,\r\n";
            create.CommandCreate += "\tUploadTries int,\r\n";
            create.CommandCreate += "\tFirstTry datetime,\r\n";
            create.CommandCreate += "\tLastTry datetime,\r\n";
            create.CommandCreate += "\tLastChanged timestamp\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.Name = "BelegOrigPosition";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Nullable reference to BelegConf. Menge below is the only other required column.
            create.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            create.CommandCreate += "\t\r\n";
            create.CommandCreate += "\tOrigPosNr INT,\r\n";
            create.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            create.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            create.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            // Has the same column layout as BelegOrigPosition, but is a separate table with its
            // own identity sequence.
            create = new DBDefinition();
            create.Name = "BelegConfPosition";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "\tBelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            create.CommandCreate += "\t\r\n";
            create.CommandCreate += "\tOrigPosNr INT,\r\n";
            create.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            create.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            create.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
            #region Protokoll
            // Protokoll is created before DokumentZuordnung, which references it. Only the key and
            // Zeitpunkt are required.
            create = new DBDefinition();
            create.Name = "Protokoll";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Protokoll\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            create.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            create.CommandCreate += "    Node NVARCHAR(16),\r\n";
            create.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            create.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            create.CommandCreate += "    Buchungsjahr INT,\r\n";
            create.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            create.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            create.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            create.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            create.CommandCreate += "    Typ INTEGER\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region DokumentZuordnung
            // All four references are nullable. The schema does not enforce how many of them a row
            // fills.
            create = new DBDefinition();
            create.Name = "DokumentZuordnung";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue is NOT NULL without a default, so every insert must state it.
            create.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            create.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            create.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            create.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
            create.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            #region DokumentDBInfo
            // Only the key has a generated value. Created, Jahr, DBGuid and Name must be supplied,
            // and DBVersion falls back to 100.
            create = new DBDefinition();
            create.Name = "DokumentDBInfo";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";

            create.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            create.CommandCreate += "    Jahr int NOT NULL,\r\n";
            create.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            create.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            create.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region Dokument
            // Dokument is created after DokumentZuordnung and DokumentDBInfo, because both of its
            // NOT NULL references point to them.
            create = new DBDefinition();
            create.Name = "Dokument";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE Dokument\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            create.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            // Typ allows at most five characters. Longer values fail the insert with a truncation
            // error.
            create.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            create.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            create.CommandCreate += "    Seiten int NOT NULL,\r\n";
            create.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // The SQL comment leaves out the Daten column. The line break ends it, so
            // DokumentDBInfoNr is still created.
            create.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            create.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            // DokumentdatenId is required but has no REFERENCES, so no constraint checks its
            // value.
            create.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.CommandIndex = "";
            // Keys are DokumentZuordnungNr and then DokumentNr, both ascending. All documents of
            // one DokumentZuordnung are stored together in DokumentNr order.
            create.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            create.CommandIndex += "(\r\n";
            create.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            create.CommandIndex += "  DokumentNr ASC\r\n";
            create.CommandIndex += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            lstCreates.Add(create);
            #endregion
            #endregion


            #region TemporaryScan
            // Holds scan data in three varbinary(max) columns. It declares no foreign keys, and
            // its other columns are nullable apart from Rotation, which defaults to 0.
            create = new DBDefinition();
            create.Name = "TemporaryScan";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            create.CommandCreate += "	SortOrderId int,\r\n";
            create.CommandCreate += "	QueueId int,\r\n";
            // Has the same bigint type as the ClientAliveSystem identity, but no REFERENCES. This
            // is why this table can be listed before ClientAliveSystem.
            create.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
            create.CommandCreate += "	Typ nvarchar(10),\r\n";
            create.CommandCreate += "	SVNr nvarchar(50),\r\n";
            create.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
            create.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
            create.CommandCreate += "	NAR nvarchar(50),\r\n";
            create.CommandCreate += "	HERNAR nvarchar(50),\r\n";
            create.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
            // The rowversion column sits between the text columns and the image columns. It still
            // changes on every update of any column in the row.
            create.CommandCreate += "	LastChanged timestamp,\r\n";
            create.CommandCreate += "	ImageBytes varbinary(max),\r\n";
            create.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
            create.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.Name = "TemporaryScanChangeset";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            create.CommandCreate += "(\r\n";
            // Like ChangesetInformation, the identity key has the same name as its table.
            create.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            create.CommandCreate += "	Changeset bigint,\r\n";
            create.CommandCreate += "	Zeilen int\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.Name = "TemporaryCheckDisable";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            create.CommandCreate += "(\r\n";
            // A single nullable int column, with no key and no constraint.
            create.CommandCreate += "	Value int\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.Name = "TempLockTable(Id";
            create.CommandCreate = "";
            // Built in one line, unlike the other tables: a single nullable INT column and no
            // primary key.
            create.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(create);
            #endregion

            #region UmbuchungTransaction
            // Only Beschreibung may be NULL. Rueckgaengig defaults to 0 and Datum to getdate().
            create = new DBDefinition();
            create.Name = "UmbuchungTransaction";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            create.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
            create.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            // None of the Old, New or TransId columns declare REFERENCES. The database accepts any
            // int in them, regardless of what exists in other tables.
            create.Name = "PosUmbuchungen";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            create.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            create.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            create.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            create.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            create.CommandCreate += "	PositionNr int NOT NULL,\r\n";
            create.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
            // Menge is the only nullable column here, besides the generated key.
            create.CommandCreate += "	Menge decimal(10,3),\r\n";
            create.CommandCreate += "	TransId int NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.Name = "PosUmbuchungenEB";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            create.CommandCreate += "(\r\n";
            // Same pattern as above: integer columns without foreign keys. The Old and New
            // position and quantity columns may be NULL.
            create.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            create.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            create.CommandCreate += "	Jahr int NOT NULL,\r\n";
            create.CommandCreate += "	SumMenge decimal(10,3),\r\n";
            create.CommandCreate += "	OldPosNr int,\r\n";
            create.CommandCreate += "	OldMenge decimal(10,3),\r\n";
            create.CommandCreate += "	NewPosNr int,\r\n";
            create.CommandCreate += "	NewMenge decimal(10,3),\r\n";
            create.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
            create.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
            create.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
            create.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
            create.CommandCreate += "	TransId int NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.Name = "UmbuchungOrigData";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            // XMLInformation is nvarchar(max), so its size is not bounded by a declared length.
            // XMLInformationDDVersion may be NULL.
            create.CommandCreate += "	DataType int NOT NULL,\r\n";
            create.CommandCreate += "	OldId int NOT NULL,\r\n";
            create.CommandCreate += "	TransId int NOT NULL,\r\n";
            create.CommandCreate += "	XMLInformationDDVersion int,\r\n";
            create.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);

            create = new DBDefinition();
            create.Name = "PosUmbuchungenLieferant";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            create.CommandCreate += "(\r\n";
            // The key column has the same name as the key in PosUmbuchungen, but each table has
            // its own IDENTITY(1,1) counter. Equal values in the two tables are unrelated.
            create.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            create.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
            create.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
            create.CommandCreate += "	BelegNr int NOT NULL,\r\n";
            create.CommandCreate += "	TransId int NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region PZNBarcode
            // PZN and EAN are required, but no unique constraint is declared. The same PZN or EAN
            // may appear in several rows.
            create = new DBDefinition();
            create.Name = "PZNBarcode";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            create.CommandCreate += "	PZN nvarchar(8) NOT NULL,\r\n";
            create.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
            // Declaring a rowversion column NOT NULL changes nothing in practice, because the
            // server always fills it.
            create.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region DatendienstInfo

            // Typ, Datum, Quelle and Success are required. Einspieldatum defaults to the server
            // time at insert.
            create = new DBDefinition();
            create.Name = "DatendienstInfo";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            create.CommandCreate += "	Typ int NOT NULL,\r\n";
            create.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            create.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            create.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            create.CommandCreate += "	Quelle int NOT NULL,\r\n";
            create.CommandCreate += "	Success bit NOT NULL,\r\n";
            create.CommandCreate += "	Status nvarchar(100)\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
            #region UploadSystem
            // The identity is a bigint, which matches BelegConf.UploadSystemId. Both thread times
            // are NOT NULL without defaults, so inserts must provide them.
            create = new DBDefinition();
            create.Name = "UploadSystem";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            create.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
            create.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
            create.CommandCreate += "	ThreadId nvarchar(50),\r\n";
            create.CommandCreate += "	Node nvarchar(25),\r\n";
            // DeleteFlag defaults to 0, so a new row starts unflagged.
            create.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region ClientAliveSystem
            // Has the same shape as UploadSystem: a bigint identity, two required times and a
            // DeleteFlag. Scan also defaults to 0.
            create = new DBDefinition();
            create.Name = "ClientAliveSystem";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            create.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
            create.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
            create.CommandCreate += "	ClientName nvarchar(50),\r\n";
            create.CommandCreate += "	Node nvarchar(25),\r\n";
            create.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region UpdateInfo
            create = new DBDefinition();
            create.Name = "UpdateInfo";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            create.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            create.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            // Typ is CHAR(1), so exactly one character is stored, and an empty value is padded to
            // a single space.
            create.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            create.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
            create.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region LoginInfo
            create = new DBDefinition();
            create.Name = "LoginInfo";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // UserId is nullable and has no REFERENCES to Benutzer. LastLoginTime is the only
            // required column.
            create.CommandCreate += "	UserId int,\r\n";
            create.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region DownloadInfo
            create = new DBDefinition();
            create.Name = "DownloadInfo";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // All columns except ResultText are required. Typ again has a fixed width of one
            // character.
            create.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
            create.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
            create.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
            create.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
            create.CommandCreate += "	ResultText nvarchar(255)\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion

            #region GestohlenInfo
            create = new DBDefinition();
            create.Name = "GestohlenInfo";
            create.CommandCreate = "";
            create.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
            create.CommandCreate += "(\r\n";
            create.CommandCreate += "	GestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // FromNr and ToNr are both required bigints. No CHECK constraint relates them to each
            // other.
            create.CommandCreate += "	FromNr bigint NOT NULL,\r\n";
            create.CommandCreate += "	ToNr bigint NOT NULL,\r\n";
            create.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            create.CommandCreate += ")\r\n";
            lstCreates.Add(create);
            #endregion
        }
    }
}
