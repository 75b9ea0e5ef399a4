/*
 * Builds the SQL Server schema for database version 30 as an ordered run of DBDefinition entries
 * appended to lstCreates, and runs no SQL itself. InitTables fills three kinds of entry: table
 * creations in CommandCreate, the two DBVersion data statements in CommandUpdate, and index
 * creations in CommandIndex. Each command is assembled from string fragments that end in \r\n. One
 * local variable is reassigned to a fresh DBDefinition before each entry is filled. Entries are
 * appended in the order written, and every table named in another table's REFERENCES clause is
 * appended before the table that refers to it.
 */
using System;
using DAL;
using WebDAL;

namespace SuchtmittelnachweisService
{
    namespace DAL
    {
        public partial class DBVersion030 : DBVersionBase, IDBVersionInit
        {
            /// <summary>
            /// Fills lstCreates block by block, one Add per entry. Only the table-creation entries
            /// set Name; the DBVersion data statements, the index entries and the two bare entries
            /// leave it unset. The sequence of Add calls fixes the sequence of entries, so moving a
            /// block changes which tables exist when a later CREATE that names them in REFERENCES
            /// or CREATE INDEX is executed in list order.
            /// </summary>
            public void InitTables()
            {
                // A single variable serves every block, and each block starts with new
                // DBDefinition(). Add keeps a reference to the object, so filling the previous
                // object again instead of creating a new one would overwrite an entry that is
                // already in the list.
                DBDefinition newDBDefinition = null;

                #region Create lstCreates
                #region DBVersion
                // DBVersion is made of three consecutive entries: the CREATE TABLE, a DELETE and
                // an INSERT. Only the first one carries a Name.
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "DBVersion";

                // Starting from an empty string lets every following line append with +=. Because
                // each fragment ends in \r\n, the finished statement has one column per line,
                // which keeps the inline SQL comments used further down confined to their own
                // line.
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE DBVersion\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // IDENTITY(1,1) makes SQL Server number rows 1, 2, 3 and so on. An ordinary INSERT
                // cannot supply this column, which is why the INSERT below names only the version
                // column.
                newDBDefinition.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);

                // This second entry has no Name and sets CommandUpdate instead of CommandCreate,
                // so it holds a data statement rather than a table definition.
                newDBDefinition = new DBDefinition();

                newDBDefinition.CommandUpdate = "";
                // A DELETE without WHERE removes every row. Run in list order before the INSERT
                // that follows, it leaves exactly one DBVersion row however many rows the table
                // held before, for example three old rows give one row.
                newDBDefinition.CommandUpdate += "DELETE FROM DBVersion\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();

                newDBDefinition.CommandUpdate = "";
                // The literal 30 is an integer going into a VARCHAR(100) column, so SQL Server
                // converts it implicitly and stores the text '30'. This is the same number that
                // appears in the class name DBVersion030.
                newDBDefinition.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (30) \r\n";
                lstCreates.Add(newDBDefinition);

                #endregion
                #region ChangesetInformation
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "ChangesetInformation";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // The key column has the same name as its table. It is filled by IDENTITY(1,1), so
                // inserts leave it out. Every other column here is nullable, so a row may hold
                // only some of the counters.
                newDBDefinition.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
                newDBDefinition.CommandCreate += "    Jahr INT,\r\n";
                newDBDefinition.CommandCreate += "    PosLastChanged bigint,\r\n";
                newDBDefinition.CommandCreate += "    BelegLastChanged bigint,\r\n";
                newDBDefinition.CommandCreate += "    PositionsCount int\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region UebungsInfo
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "UebungsInfo";

                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // IDENTITY numbering starts at 1 here as in all other tables of this method.
                newDBDefinition.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
                // Both flags are NOT NULL with DEFAULT 0. An INSERT INTO UebungsInfo DEFAULT
                // VALUES therefore succeeds and stores 0 in both columns.
                newDBDefinition.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region Suchtmittel
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Suchtmittel";
                newDBDefinition.CommandCreate = "";
                // Bezeichnung, Typ, SG2_Kz, Einheit and ManuelleAnlage are NOT NULL without a
                // default, so an INSERT that omits any of them is rejected. The remaining flags
                // fall back to their defaults: DD_Eigenpflege to 1, the others to 0.
                newDBDefinition.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
                // TINYINT holds whole numbers from 0 to 255 only. A value outside that range makes
                // the insert or update fail with an overflow error.
                newDBDefinition.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
                // uniqueidentifier has no default here, so a row inserted without a value stores
                // NULL in this column.
                newDBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
                newDBDefinition.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
                newDBDefinition.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
                // TimeStamp is SQL Server's rowversion type. The server writes a new,
                // database-wide increasing 8-byte value on every insert and every update of the
                // row, and no statement can set it directly. A table may have only one such
                // column, and each table in this method has at most one.
                newDBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);

                #endregion
                #region StaerkeStueck
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "StaerkeStueck";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // REFERENCES Suchtmittel without a column list binds to Suchtmittel's primary key,
                // SuchtmittelNr. The statement fails if Suchtmittel does not exist yet, which is
                // why that block comes first. NOT NULL means every StaerkeStueck row must point at
                // an existing Suchtmittel row.
                newDBDefinition.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
                // The -- starts an SQL comment that runs to the end of the line. The \r\n at the
                // end of the fragment closes it, so the next column is still parsed. Without that
                // line break, every following column would become comment text and the statement
                // would fail.
                newDBDefinition.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
                newDBDefinition.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
                // The schema does not tie StueckZahl to HatStueckZahl. A row can hold a count
                // while the flag is 0, or have the flag set with StueckZahl NULL.
                newDBDefinition.CommandCreate += "    StueckZahl INTEGER,\r\n";
                newDBDefinition.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
                // StaerkeNr is NOT NULL with no default, so every insert into StaerkeStueck must
                // supply it.
                newDBDefinition.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
                // NVARCHAR(8) limits PZN to eight characters. The same width is used in
                // SubstanzUmrechnung, BelegOrigPosition, BelegConfPosition and PZNBarcode, so
                // values move between these tables without truncation.
                newDBDefinition.CommandCreate += "    PZN NVARCHAR(8),\r\n";
                newDBDefinition.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
                newDBDefinition.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
                newDBDefinition.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
                newDBDefinition.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
                // AltbestandKey is a plain INTEGER without any constraint. The same kind of column
                // appears in Kunde, Lieferant, Abschluss, Beleg and Position.
                newDBDefinition.CommandCreate += "    AltbestandKey INTEGER,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);

                #endregion
                #region SubstanzUmrechnung
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "SubstanzUmrechnung";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // The reference again binds to Suchtmittel's primary key. Because it is NOT NULL,
                // a SubstanzUmrechnung row cannot exist without its Suchtmittel row. The foreign
                // key also blocks deleting a referenced Suchtmittel row, since SQL Server's
                // default action is NO ACTION.
                newDBDefinition.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
                newDBDefinition.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
                // DECIMAL(10,3) stores ten digits, three of them after the point. Values therefore
                // range up to 9999999.999, and a value such as 2.5 is stored as 2.500.
                newDBDefinition.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
                newDBDefinition.CommandCreate += "    PZN NVARCHAR(8),\r\n";
                newDBDefinition.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);


                #endregion
                #region Benutzer
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Benutzer";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Benutzer\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // Benutzer is created before Abschluss, Beleg, Position and DokumentZuordnung, all
                // of which reference its key BenutzerNr.
                newDBDefinition.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // VARCHAR stores characters of the column's code page, unlike the NVARCHAR name
                // columns that follow, which store Unicode text. BenutzerName is also NOT NULL, so
                // every user row needs one.
                newDBDefinition.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Titel NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    Salt NVARCHAR(200),\r\n";
                newDBDefinition.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
                // IstSuperUser, Buchen, Inventur, Jahresabschluss, Suchtmittel and
                // GeschaeftsPartner are NOT NULL with no default, so an insert must set each of
                // them. Signieren and istDeaktiviert default to 0 when omitted.
                newDBDefinition.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
                // This is a BIT column of Benutzer. Despite its name, it has no link to the
                // Suchtmittel table.
                newDBDefinition.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
                // An insert that omits AngelegtAm gets the server's current date and time. The
                // column stays nullable, so an explicit NULL is still accepted and stored.
                newDBDefinition.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
                newDBDefinition.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
                newDBDefinition.CommandCreate += "    LastChanged timestamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);

                #endregion
                #region Kunde(
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Kunde";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Kunde\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // Kunde must exist before Beleg, whose KundeNr column references this key.
                newDBDefinition.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
                // CHAR(10) is fixed width, so a shorter SVNr is padded with trailing spaces to ten
                // characters when stored.
                newDBDefinition.CommandCreate += "    SVNr CHAR(10),\r\n";
                newDBDefinition.CommandCreate += "    Titel NVARCHAR(100),\r\n";
                newDBDefinition.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
                newDBDefinition.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
                newDBDefinition.CommandCreate += "    Name NVARCHAR(100),\r\n";
                newDBDefinition.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
                newDBDefinition.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
                newDBDefinition.CommandCreate += "    Ort NVARCHAR(80),\r\n";
                newDBDefinition.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    Mail NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
                // istDeaktiviert defaults to 0, so a newly inserted customer counts as not
                // deactivated unless the insert says otherwise.
                newDBDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);

                #endregion
                #region Lieferant
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Lieferant";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Lieferant\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // Name is the only text column required here. ManuelleAnlage is the only other NOT
                // NULL column without a default, so both must be given on insert.
                newDBDefinition.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
                newDBDefinition.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    Mail NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
                // DD_Eigenpflege defaults to 1 and DD_Exportiert to 0, the same pair of defaults
                // as in Suchtmittel.
                newDBDefinition.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
                newDBDefinition.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
                // No UNIQUE constraint is declared on UniqueSearchKey, so the database itself
                // accepts duplicate values in it.
                newDBDefinition.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);

                #endregion
                #region Parameter
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Parameter";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Parameter\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // Every column here is either the identity key, the timestamp, nullable, or NOT
                // NULL with a default. INSERT INTO Parameter DEFAULT VALUES therefore produces a
                // complete row, with empty strings in Name, Strasse and Ort, 0 in most numeric and
                // bit columns, and 1 in SignaturAutomatisch.
                newDBDefinition.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
                newDBDefinition.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
                newDBDefinition.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
                newDBDefinition.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
                // LieferantNr has no REFERENCES clause. Its default 0, a number IDENTITY(1,1) in
                // Lieferant never produces, is therefore stored without error.
                newDBDefinition.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
                // This whole fragment is an SQL comment, so no Signatur column is created. The
                // \r\n at its end keeps SignaturAutomatisch on the next line outside the comment.
                newDBDefinition.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
                newDBDefinition.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
                newDBDefinition.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
                // Anbruch is an INT, not a BIT, so it can hold values other than 0 and 1. Without
                // a value on insert it starts at 0.
                newDBDefinition.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
                newDBDefinition.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
                newDBDefinition.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
                newDBDefinition.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "    StammURL nvarchar(500),\r\n";
                newDBDefinition.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
                // -1 is the value a Parameter row gets when DRAMEVANMandantId is not supplied.
                newDBDefinition.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
                // A NOT NULL text column with a fixed text default. A row inserted without this
                // column gets that text, not NULL.
                newDBDefinition.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
                newDBDefinition.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    SicherungsstreckeAktiv BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    SicherungsstreckePfad nvarchar(500),\r\n";
                newDBDefinition.CommandCreate += "    SicherungsstreckeBenutzer nvarchar(500),\r\n";
                newDBDefinition.CommandCreate += "    SicherungsstreckeKennwort nvarchar(500),\r\n";
                newDBDefinition.CommandCreate += "    LagerstandsAnzeigeAuswahl INT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    SuchtmittelauswahlSortierung INT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    SuchtmittelauswahlDeaktivierte INT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    SGERezeptNr int NULL,\r\n";
                newDBDefinition.CommandCreate += "    SGERezConn nvarchar(200) NULL,\r\n";
                // DisableSGERez is the only required column among the three SGE columns;
                // SGERezeptNr and SGERezConn may stay NULL.
                newDBDefinition.CommandCreate += "    DisableSGERez bit NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged TimeStamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);

                #endregion
                #region SicherungsstreckeHistory
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "SicherungsstreckeHistory";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE SicherungsstreckeHistory\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "  SicherungsstreckeHistoryNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // Every column except the key is NOT NULL with no default. Each insert into
                // SicherungsstreckeHistory must therefore supply DBName, FromPath, ToPath,
                // CopyWhen and CopyStatus.
                newDBDefinition.CommandCreate += "  DBName NVARCHAR(500) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "  FromPath NVARCHAR(500) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "  ToPath NVARCHAR(500) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "  CopyWhen datetime NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "  CopyStatus integer NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region Abschluss
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Abschluss";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Abschluss\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
                // DatumStichtag and DatumErfassung are NOT NULL without defaults, so the caller
                // supplies both dates; the server does not fill in the current time here.
                newDBDefinition.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
                // JournalNummerVon and JournalNummerBis are nullable, unlike JournalNummer. A row
                // may carry a single journal number without a range.
                newDBDefinition.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
                newDBDefinition.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
                // Both signature columns reference BenutzerNr. They are nullable, so an unsigned
                // row holds NULL, while any non-null value must match an existing user. With the
                // default NO ACTION, a user named in either column cannot be deleted.
                newDBDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
                // Status and Typ are TINYINT NOT NULL without defaults. Both must be given on
                // insert and stay within 0 to 255.
                newDBDefinition.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
                // NVARCHAR(MAX) holds up to about 2 GB of text, so Bemerkung and
                // BemerkungAufgehoben have no practical length limit, unlike the fixed-width
                // columns elsewhere.
                newDBDefinition.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
                newDBDefinition.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
                newDBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged timestamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region AbschlussCheck
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "AbschlussCheck";
                newDBDefinition.CommandCreate = "";
                // One nullable BIT column and no key. The table accepts any number of rows,
                // duplicates and NULL included.
                newDBDefinition.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "  CanDo BIT\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region Beleg
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Beleg";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Beleg\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
                // Jahr, BelegArt and BelegNummer are NOT NULL without defaults. No UNIQUE
                // constraint is declared over them, so the database does not reject two rows with
                // the same Jahr, BelegArt and BelegNummer.
                newDBDefinition.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
                // DATE keeps only the calendar day, unlike the DATETIME signature columns below,
                // which keep the time as well.
                newDBDefinition.CommandCreate += "    Datum DATE NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
                newDBDefinition.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
                newDBDefinition.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
                newDBDefinition.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
                // KundeNr and LieferantNr are both nullable foreign keys. The schema allows a
                // Beleg with a customer, a supplier, both or neither.
                newDBDefinition.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
                newDBDefinition.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
                newDBDefinition.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
                // IstEBBeleg is NOT NULL with no default, so every insert must say whether the
                // Beleg is one of this kind. It is also a key column of two Beleg indices below.
                newDBDefinition.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
                // Korrigiert, KorrigiertVon and AnbruchZu reference Beleg itself, which SQL Server
                // accepts inside the table's own CREATE. Each non-null value must be the BelegNr
                // of an existing row. A Beleg that another row points to cannot be deleted while
                // that reference remains.
                newDBDefinition.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
                newDBDefinition.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
                newDBDefinition.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
                newDBDefinition.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    AltbestandKey INT,\r\n";
                newDBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                // IstDokuBeleg, like ReorgFlag and IstAltbestand, defaults to 0, so an insert that
                // omits these flags stores 0.
                newDBDefinition.CommandCreate += "    IstDokuBeleg BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged TIMESTAMP\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                #region BelegIndices
                // Index entries set only CommandIndex and no Name. CREATE INDEX needs the Beleg
                // table, so these entries have to stay after the Beleg block.
                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // INCLUDE stores BelegNr in the index's leaf rows without making it part of the
                // key. A query that filters on AnbruchZu and reads only BelegNr can then be
                // answered from this index alone.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // Keyed on Jahr and then IstEBBeleg. A filter on Jahr alone, or on both columns,
                // can seek into this index. A filter on IstEBBeleg alone cannot, because the
                // leading key column is Jahr.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // Keyed on IstEBBeleg, Sig_Signator and Jahr in that order. A predicate that fixes
                // all three seeks straight to the matching rows and finds BelegNr in the leaf. A
                // predicate on Jahr alone cannot seek here.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // Keyed on Jahr with BelegNr and LastChanged included. Listing the BelegNr and
                // LastChanged values of one year reads only the leaf rows of this index, for
                // example every Beleg of a given year with its current rowversion.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // Keyed on BelegNr with Jahr and LastChanged included. Looking up those two values
                // for given BelegNr values reads only the narrow rows of this index.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region Position
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Position";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Position\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // JournalNummer is NOT NULL without a default. Abschluss and Protokoll hold
                // journal numbers in their own columns, but no constraint connects them to this
                // one.
                newDBDefinition.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
                // Every position must belong to an existing Beleg. Beleg rows that still have
                // positions cannot be deleted while those positions exist.
                newDBDefinition.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
                newDBDefinition.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
                // StaerkeStueckNr is nullable, so a position may exist without pointing at any
                // strength row.
                newDBDefinition.CommandCreate += "    StaerkeStueckNr INTEGER REFERENCES StaerkeStueck,\r\n";
                // Menge is NOT NULL with three decimal places. LagerstandSG3 uses the same
                // DECIMAL(10,3) but may be NULL.
                newDBDefinition.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
                newDBDefinition.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
                newDBDefinition.CommandCreate += "    StueckVoll INTEGER,\r\n";
                newDBDefinition.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
                // Storniert is NOT NULL without a default. Each insert must state whether the
                // position is cancelled.
                newDBDefinition.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
                newDBDefinition.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
                // AnbruchZu references Position itself, in the same way the Beleg table references
                // Beleg. A non-null value must be the PositionNr of an existing position.
                newDBDefinition.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
                newDBDefinition.CommandCreate += "    AltbestandKey INTEGER,\r\n";
                newDBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    IstDokuZeile BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    LastChanged TIMESTAMP\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                #region PositionIndices
                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // Keyed on BelegNr and then PositionNr. The positions of one Beleg are therefore
                // found together, already in PositionNr order.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // All three columns form the key, so a query that touches only StaerkeStueckNr,
                // BelegNr and Menge, for example summing Menge per StaerkeStueckNr, can be
                // answered from this index without reading the table.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // Keyed on BelegNr and then LastChanged. The rowversion of each position of one
                // Beleg can be read from this index alone.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
                lstCreates.Add(newDBDefinition);

                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // Single-column index on JournalNummer. It lets a search by journal number seek
                // instead of scanning Position.
                newDBDefinition.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                newDBDefinition = new DBDefinition();
                lstCreates.Add(newDBDefinition);


                #region BelegConf
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "BelegConf";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE BelegConf\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // The leading tabs in these fragments are only whitespace inside the SQL text.
                // They do not change the statement.
                newDBDefinition.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // BelegNr is a nullable reference to Beleg, so a BelegConf row may exist without a
                // Beleg.
                newDBDefinition.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
                newDBDefinition.CommandCreate += "	\r\n";
                // BuchungsDatum is NOT NULL with DEFAULT getdate(). An insert that omits it gets
                // the server time, while an explicit NULL is rejected.
                newDBDefinition.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
                newDBDefinition.CommandCreate += "	ConfDatum datetime,\r\n";
                // ConfStatus starts at 0 unless the insert sets it. AllPositionsOk has no default
                // and stays NULL until written.
                newDBDefinition.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
                newDBDefinition.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
                newDBDefinition.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
                newDBDefinition.CommandCreate += "	AllPositionsOk BIT,\r\n";

                // UploadSystemId uses the bigint type of UploadSystem's key but has no REFERENCES
                // clause, so the database does not check it. UploadSystem is also only created
                // further down the list.
                newDBDefinition.CommandCreate += "	UploadSystemId bigint,\r\n";
                newDBDefinition.CommandCreate += "	UploadTries int,\r\n";
                newDBDefinition.CommandCreate += "	FirstTry datetime,\r\n";
                newDBDefinition.CommandCreate += "	LastTry datetime,\r\n";

                newDBDefinition.CommandCreate += "	LastChanged timestamp\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region BelegOrigPosition
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "BelegOrigPosition";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // Each original position hangs off a BelegConf row through its nullable
                // BelegConfNr reference.
                newDBDefinition.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
                newDBDefinition.CommandCreate += "	\r\n";
                newDBDefinition.CommandCreate += "	OrigPosNr INT,\r\n";
                newDBDefinition.CommandCreate += "	PZN NVARCHAR(8),\r\n";
                // Menge is NOT NULL with three decimals, the same scale as Position.Menge.
                newDBDefinition.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region BelegConfPosition
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "BelegConfPosition";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // The columns match BelegOrigPosition apart from the key name. Both tables
                // reference BelegConf, and a BelegConf row referenced by either cannot be deleted
                // while those rows remain.
                newDBDefinition.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
                newDBDefinition.CommandCreate += "	\r\n";
                newDBDefinition.CommandCreate += "	OrigPosNr INT,\r\n";
                newDBDefinition.CommandCreate += "	PZN NVARCHAR(8),\r\n";
                newDBDefinition.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region Protokoll
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Protokoll";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Protokoll\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // Zeitpunkt is NOT NULL without a default, so each log entry must carry its own
                // time. Protokoll must exist before DokumentZuordnung, which references it.
                newDBDefinition.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
                // NVARCHAR(16) limits Node to sixteen characters here, while UploadSystem and
                // ClientAliveSystem allow 25 for their Node columns.
                newDBDefinition.CommandCreate += "    Node NVARCHAR(16),\r\n";
                newDBDefinition.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
                newDBDefinition.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
                newDBDefinition.CommandCreate += "    Buchungsjahr INT,\r\n";
                newDBDefinition.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
                newDBDefinition.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
                newDBDefinition.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
                newDBDefinition.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
                newDBDefinition.CommandCreate += "    Typ INTEGER\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region DokumentZuordnung
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "DokumentZuordnung";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // IstQueue is NOT NULL without a default, so every assignment row must state it on
                // insert.
                newDBDefinition.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                // The four references to Beleg, Protokoll, Abschluss and Benutzer are all
                // nullable. The schema lets one row point at any combination of them, or at none.
                newDBDefinition.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
                newDBDefinition.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
                newDBDefinition.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
                newDBDefinition.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region DokumentDBInfo
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "DokumentDBInfo";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Jahr int NOT NULL,\r\n";
                // DBGuid is NOT NULL with no default. The insert must supply the GUID, because the
                // server does not generate one for this column.
                newDBDefinition.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
                // This integer column defaults to 100. It is independent of the DBVersion table
                // above, whose row gets 30.
                newDBDefinition.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region Dokument
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "Dokument";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE Dokument\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
                // DokumentZuordnungNr is a required reference. Every document belongs to an
                // existing assignment row, so such rows cannot be deleted while documents still
                // point at them.
                newDBDefinition.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
                newDBDefinition.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
                // Typ is NVARCHAR(5) NOT NULL, so the type text may be at most five characters and
                // must always be given.
                newDBDefinition.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Seiten int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
                // This fragment is an SQL comment, so Dokument gets no Daten column. Its \r\n
                // stops the comment before DokumentDBInfoNr.
                newDBDefinition.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
                // DokumentdatenId is NOT NULL but has no REFERENCES clause. The database accepts
                // any integer here without checking it against another table.
                newDBDefinition.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region Index
                newDBDefinition = new DBDefinition();
                newDBDefinition.CommandIndex = "";
                // CREATE INDEX without a keyword defaults to NONCLUSTERED, like the Beleg and
                // Position indices. Keyed on DokumentZuordnungNr and then DokumentNr, it yields
                // the documents of one assignment in DokumentNr order.
                newDBDefinition.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
                newDBDefinition.CommandIndex += "(\r\n";
                newDBDefinition.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
                newDBDefinition.CommandIndex += "  DokumentNr ASC\r\n";
                newDBDefinition.CommandIndex += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                newDBDefinition = new DBDefinition();
                lstCreates.Add(newDBDefinition);

                #region TemporaryScan
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "TemporaryScan";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // Lower-case identity(1,1) is the same as IDENTITY(1,1) to SQL Server.
                // TemporaryScanId is numbered from 1 upward.
                newDBDefinition.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
                newDBDefinition.CommandCreate += "	SortOrderId int,\r\n";
                newDBDefinition.CommandCreate += "	QueueId int,\r\n";
                // ClientAliveSystemId has the bigint type of ClientAliveSystem's key but no
                // REFERENCES clause, and ClientAliveSystem is created later in the list. The value
                // is not checked.
                newDBDefinition.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
                newDBDefinition.CommandCreate += "	Typ nvarchar(10),\r\n";
                newDBDefinition.CommandCreate += "	SVNr nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "	NAR nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "	HERNAR nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
                // The position of the timestamp column in the list does not matter. It is still
                // set by the server on each insert and update of the row.
                newDBDefinition.CommandCreate += "	LastChanged timestamp,\r\n";
                // The three varbinary(max) columns each hold up to about 2 GB and are nullable, so
                // a scan row may carry any subset of the three images.
                newDBDefinition.CommandCreate += "	ImageBytes varbinary(max),\r\n";
                newDBDefinition.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
                newDBDefinition.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
                newDBDefinition.CommandCreate += "	MetadataText nvarchar(100)\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region TemporaryScanChangeset
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "TemporaryScanChangeset";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // As in ChangesetInformation, the key column shares the table's name and is filled
                // by IDENTITY(1,1).
                newDBDefinition.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
                newDBDefinition.CommandCreate += "	Changeset bigint,\r\n";
                newDBDefinition.CommandCreate += "	Zeilen int\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region TemporaryCheckDisable
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "TemporaryCheckDisable";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // One nullable int column with no key. Any number of rows, including duplicates
                // and NULL, can be stored.
                newDBDefinition.CommandCreate += "	Value int\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                #region TempLockTable
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "TempLockTable(Id";
                newDBDefinition.CommandCreate = "";
                // This statement is written on a single line. It creates one nullable Id column
                // with no key and no constraint, so duplicate values are accepted.
                newDBDefinition.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";

                lstCreates.Add(newDBDefinition);
                #endregion

                #region UmbuchungTransaction
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "UmbuchungTransaction";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // PRIMARY KEY already forbids NULL, so the extra NOT NULL does not change what the
                // column accepts. IDENTITY fills it from 1.
                newDBDefinition.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
                // Rueckgaengig defaults to 0 and Datum to the server's current time, so an insert
                // can supply only Beschreibung.
                newDBDefinition.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region PosUmbuchungen
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "PosUmbuchungen";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                // These id columns have no REFERENCES clause. TransId, PositionNr and the old and
                // new Suchtmittel and StaerkeStueck numbers are not checked against
                // UmbuchungTransaction, Position, Suchtmittel or StaerkeStueck, and rows here stay
                // in place if those rows are deleted.
                newDBDefinition.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	PositionNr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
                // Menge is nullable here, unlike Position.Menge, but it uses the same
                // DECIMAL(10,3), so values copy in either direction without rounding.
                newDBDefinition.CommandCreate += "	Menge decimal(10,3),\r\n";
                newDBDefinition.CommandCreate += "	TransId int NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region PosUmbuchungenEB
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "PosUmbuchungenEB";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                // BelegNr and Jahr are NOT NULL plain ints without REFERENCES, so they are stored
                // exactly as given and not checked against Beleg.
                newDBDefinition.CommandCreate += "	BelegNr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	Jahr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	SumMenge decimal(10,3),\r\n";
                // OldPosNr, OldMenge, NewPosNr and NewMenge are nullable, while the four
                // Suchtmittel and StaerkeStueck numbers and TransId are required on every insert.
                newDBDefinition.CommandCreate += "	OldPosNr int,\r\n";
                newDBDefinition.CommandCreate += "	OldMenge decimal(10,3),\r\n";
                newDBDefinition.CommandCreate += "	NewPosNr int,\r\n";
                newDBDefinition.CommandCreate += "	NewMenge decimal(10,3),\r\n";
                newDBDefinition.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	TransId int NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                #region UmbuchungOrigData
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "UmbuchungOrigData";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                // DataType, OldId and TransId are NOT NULL without defaults, and none of them
                // references another table.
                newDBDefinition.CommandCreate += "	DataType int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	OldId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	TransId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	XMLInformationDDVersion int,\r\n";
                // XMLInformation is stored as nvarchar(max) and not as the xml type. The server
                // keeps the text as given and does not check that it is well-formed XML.
                newDBDefinition.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region PosUmbuchungenLieferant
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "PosUmbuchungenLieferant";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // Named like the key of PosUmbuchungen, but each table has its own IDENTITY
                // counter starting at 1. The same PosUmbuchungId number can therefore appear in
                // both tables for unrelated rows.
                newDBDefinition.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
                // OldLieferantId, NewLieferantId, BelegNr and TransId are required but have no
                // REFERENCES clause, so none is checked against Lieferant, Beleg or
                // UmbuchungTransaction.
                newDBDefinition.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	BelegNr int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	TransId int NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                #region PZNBarcode
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "PZNBarcode";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // PZN and EAN are both required. No UNIQUE constraint is declared on either, so
                // one PZN may appear with several EANs and the reverse.
                newDBDefinition.CommandCreate += "	PZN nvarchar(8) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
                // The server always fills a timestamp column, so NOT NULL here places no extra
                // demand on inserts.
                newDBDefinition.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion

                #region DatendienstInfo
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "DatendienstInfo";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                newDBDefinition.CommandCreate += "	Typ int NOT NULL,\r\n";
                // Datum, Typ, Quelle and Success must be supplied. Einspieldatum defaults to the
                // server time of the insert, so the two dates can differ.
                newDBDefinition.CommandCreate += "	Datum datetime NOT NULL,\r\n";
                // Dateiversion is limited to ten characters and may be NULL.
                newDBDefinition.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
                newDBDefinition.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
                newDBDefinition.CommandCreate += "	Quelle int NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	Success bit NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	Status nvarchar(100)\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion



                #region UploadSystem
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "UploadSystem";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE UploadSystem\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // A bigint identity counts up to 9223372036854775807, a far larger range than the
                // int keys of the other tables.
                newDBDefinition.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
                // ThreadStart and ThreadLastAlive are NOT NULL without defaults, so both times are
                // set by whoever inserts the row.
                newDBDefinition.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	ThreadId nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "	Node nvarchar(25),\r\n";
                // DeleteFlag defaults to 0, so a new row is unmarked unless the insert sets it.
                newDBDefinition.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
                newDBDefinition.CommandCreate += ")\r\n";
                lstCreates.Add(newDBDefinition);
                #endregion
                #region ClientAliveSystem
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "ClientAliveSystem";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                // Mirrors UploadSystem, with client columns in place of thread columns and a
                // bigint identity key.
                newDBDefinition.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
                newDBDefinition.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	ClientName nvarchar(50),\r\n";
                newDBDefinition.CommandCreate += "	Node nvarchar(25),\r\n";
                newDBDefinition.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
                // Scan defaults to 0, like DeleteFlag above it.
                newDBDefinition.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
                newDBDefinition.CommandCreate += ")\r\n";

                lstCreates.Add(newDBDefinition);
                #endregion

                #region UpdateInfo
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "UpdateInfo";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // FileSize is bigint, so sizes beyond the 2147483647 limit of int fit.
                newDBDefinition.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
                // char(1) holds exactly one character; an empty string is padded to a single
                // space.
                newDBDefinition.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
                newDBDefinition.CommandCreate += ")\r\n";

                lstCreates.Add(newDBDefinition);
                #endregion
                #region LoginInfo
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "LoginInfo";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE LoginInfo\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // UserId is a nullable int without REFERENCES. It is not checked against
                // Benutzer.BenutzerNr.
                newDBDefinition.CommandCreate += "	UserId int,\r\n";
                newDBDefinition.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";

                lstCreates.Add(newDBDefinition);
                #endregion

                #region DownloadInfo
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "DownloadInfo";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // Typ is char(1) NOT NULL, the same form as UpdateInfo.Typ. FileSize,
                // LastModifiedDate and CheckedTime are required on insert.
                newDBDefinition.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	ResultText nvarchar(255)\r\n";
                newDBDefinition.CommandCreate += ")\r\n";

                lstCreates.Add(newDBDefinition);
                #endregion

                #region GestohlenInfo
                newDBDefinition = new DBDefinition();
                newDBDefinition.Name = "GestohlenInfo";
                newDBDefinition.CommandCreate = "";
                newDBDefinition.CommandCreate += "CREATE TABLE GestohlenInfo\r\n";
                newDBDefinition.CommandCreate += "(\r\n";
                newDBDefinition.CommandCreate += "	GestohlenInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
                // FromNr and ToNr are required bigint values. No CHECK constraint compares them,
                // so the schema does not enforce an order between the two.
                newDBDefinition.CommandCreate += "	FromNr bigint NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	ToNr bigint NOT NULL,\r\n";
                newDBDefinition.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
                newDBDefinition.CommandCreate += ")\r\n";

                lstCreates.Add(newDBDefinition);
                #endregion

                #endregion
            }
        }
    }
}
