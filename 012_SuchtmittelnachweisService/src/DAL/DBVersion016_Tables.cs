/*
 * Builds the list of schema statements for database version 16 without running any of them:
 * InitTables appends DBDefinition entries, one per step, to lstCreates. An entry holds a named
 * CommandCreate with a CREATE TABLE script, an unnamed CommandUpdate that changes data, or an
 * unnamed CommandIndex. The entries are grouped into version bookkeeping, master data, bookings,
 * protocol and document tables, and service tables. Order matters to anything that runs the list
 * in sequence. Apart from self-references, every table named in a REFERENCES clause is appended
 * before the table that points to it, and each index entry follows its table.
 */
using System;
using BLL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion016 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends entries to lstCreates and never clears or reads the list, so a second call on
        /// the same instance adds every entry again after the first set. Each script is built from
        /// string pieces that each end in \r\n. The line breaks keep the T-SQL readable, and they
        /// end the inline -- comments that some column lines carry.
        /// </summary>
        public void InitTables()
        {
            // One variable is reused for every entry. Each block assigns it a new DBDefinition
            // before setting any property, then hands that instance to lstCreates.
            DBDefinition dbCreateInformation;

            #region Version

            #region DBVersion
            dbCreateInformation = new DBDefinition();
            // Only the CREATE TABLE entries set Name. The update and index entries below leave it
            // unset, so code that looks up an entry by Name finds only table definitions.
            dbCreateInformation.Name = "DBVersion";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE DBVersion\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // IDENTITY(1,1) numbers rows 1, 2, 3 and so on. A DELETE does not reset the counter,
            // so the version row inserted after the DELETE entry below gets a higher id than any
            // row that existed before.
            dbCreateInformation.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The version is kept as text, up to 100 characters, and not as a number. Comparisons
            // on this column are therefore string comparisons.
            dbCreateInformation.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);

            // This data-changing entry has no Name and no CommandCreate. It empties DBVersion so
            // that, once the INSERT entry after it has run, the table holds exactly one row. If
            // the two entries swapped places, the new version row would be deleted straight away.
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandUpdate = "";
            dbCreateInformation.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandUpdate = "";
            // The integer literal 16 is converted implicitly to the VARCHAR column and stored as
            // the text 16, the same number the class name carries. This entry must run after the
            // DELETE entry above.
            dbCreateInformation.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES(16)\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region ChangesetInformation
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "ChangesetInformation";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // The key column has the same name as its table, which T-SQL allows because column
            // names and table names are resolved separately. IDENTITY(1,1) numbers the rows from
            // 1.
            dbCreateInformation.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            dbCreateInformation.CommandCreate += "    Jahr INT,\r\n";
            // bigint is 8 bytes wide, the same width as a SQL Server timestamp value such as the
            // LastChanged columns of Beleg and Position further down. A value of that kind fits
            // here once converted.
            dbCreateInformation.CommandCreate += "    PosLastChanged bigint,\r\n";
            dbCreateInformation.CommandCreate += "    BelegLastChanged bigint,\r\n";
            // Every column apart from the key is nullable, so a row may be inserted with only some
            // of them filled.
            dbCreateInformation.CommandCreate += "    PositionsCount int\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region UebungsInfo
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "UebungsInfo";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Both flags are NOT NULL with DEFAULT 0. An INSERT that names neither flag, for
            // example INSERT INTO UebungsInfo DEFAULT VALUES, therefore stores 0 in each.
            dbCreateInformation.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #endregion

            #region Stammdaten

            #region Suchtmittel
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Suchtmittel";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // This key is what the REFERENCES Suchtmittel clauses in StaerkeStueck and
            // SubstanzUmrechnung point to, because a REFERENCES clause with no column list targets
            // the primary key of the named table.
            dbCreateInformation.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbCreateInformation.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // TINYINT holds 0 to 255. It is NOT NULL with no default, so every insert must supply
            // Typ, and a value of 256 or -1 fails with an overflow error.
            dbCreateInformation.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // SG2_Kz and ManuelleAnlage are NOT NULL without a DEFAULT. Unlike the flags that do
            // have defaults, an INSERT that leaves either of them out fails.
            dbCreateInformation.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // DD_Eigenpflege defaults to 1, while the neighbouring flags default to 0. A row
            // inserted without these columns therefore gets DD_Eigenpflege = 1, DD_Exportiert = 0,
            // IstDeaktiviert = 0 and IstAnbruchZulaessig = 0.
            dbCreateInformation.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dbCreateInformation.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // TimeStamp is SQL Server's rowversion type. The server writes a new database-wide
            // increasing 8-byte value into it on every insert and update, it cannot be set
            // explicitly in INSERT or UPDATE, and a table may contain only one such column.
            dbCreateInformation.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region StaerkeStueck
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "StaerkeStueck";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // NOT NULL together with REFERENCES Suchtmittel means every row must point to an
            // existing SuchtmittelNr. With the default NO ACTION rule, deleting a Suchtmittel row
            // that still has StaerkeStueck rows fails. This entry has to come after the
            // Suchtmittel entry, because the referenced table must already exist when the
            // constraint is created.
            dbCreateInformation.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The text after -- is a T-SQL comment inside the generated script and runs only to
            // the \r\n at the end of this piece. Without that line break it would also comment out
            // every following column definition.
            dbCreateInformation.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            dbCreateInformation.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    StueckZahl INTEGER,\r\n";
            dbCreateInformation.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL with no default, so inserts must provide it. By contrast, the
            // text columns Staerke and StaerkeDisplay may be left NULL.
            dbCreateInformation.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // At most 8 characters. Under default connection settings, a longer value is rejected
            // with a truncation error instead of being cut short silently.
            dbCreateInformation.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            // The flags default to 0, so a row inserted without them starts with IstAktiv,
            // IstNurAnbruch and IstBestellbar all false. The -- text is another inline SQL comment
            // that the trailing \r\n ends.
            dbCreateInformation.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            dbCreateInformation.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            dbCreateInformation.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbCreateInformation.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            // AltbestandKey is a plain nullable integer with no REFERENCES clause, so the database
            // stores any value given here without checking it against another table.
            dbCreateInformation.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);

            #endregion

            #region SubstanzUmrechnung
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "SubstanzUmrechnung";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // As in StaerkeStueck, a row cannot exist without an existing Suchtmittel, and that
            // Suchtmittel cannot be deleted while the row refers to it.
            dbCreateInformation.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            dbCreateInformation.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) keeps 10 digits in total, 3 of them after the decimal point, so the
            // largest value is 9999999.999. An input of 2.5 is stored as 2.500, and 1.23456 is
            // rounded to 1.235.
            dbCreateInformation.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            dbCreateInformation.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dbCreateInformation.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion



            #region Benutzer

            dbCreateInformation = new DBDefinition();
            #region Benutzer
            dbCreateInformation.Name = "Benutzer";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Benutzer\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // The Abschluss, Beleg and Position tables point to this key from their Sig_Erfasser
            // and Sig_Signator columns, which is why Benutzer is appended before them.
            dbCreateInformation.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // VARCHAR(20) is a non-Unicode type limited to 20 characters. The name fields next to
            // it, and Protokoll.BenutzerName further down, use NVARCHAR with larger limits.
            dbCreateInformation.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            // Passwort is NOT NULL while Salt is nullable, so a row can be stored with a Passwort
            // value and no Salt.
            dbCreateInformation.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // These permission flags from IstSuperUser to GeschaeftsPartner have no DEFAULT, so
            // every insert must set each one explicitly. Only Signieren and istDeaktiviert fall
            // back to 0. The column Suchtmittel shares its name with the Suchtmittel table, which
            // is allowed because column names are scoped to their table.
            dbCreateInformation.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() fills in the server's local date and time when an insert omits the column.
            // The column stays nullable, so an explicit NULL is still accepted.
            dbCreateInformation.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged timestamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion


            #region Kunde
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Kunde";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Kunde\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbCreateInformation.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed length. A shorter value is padded with trailing spaces, so an
            // input of 123 is stored as 123 followed by seven spaces, and anything longer than 10
            // characters is rejected.
            dbCreateInformation.CommandCreate += "    SVNr CHAR(10),\r\n";
            dbCreateInformation.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            dbCreateInformation.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            dbCreateInformation.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            // Name is stored alongside Titel, Vorname and Nachname. All four are nullable
            // NVARCHAR(100), so none of them is required by the database.
            dbCreateInformation.CommandCreate += "    Name NVARCHAR(100),\r\n";
            dbCreateInformation.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            dbCreateInformation.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            dbCreateInformation.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            dbCreateInformation.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            dbCreateInformation.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region Lieferant
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Lieferant";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Lieferant\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Name is the only required text column. ManuelleAnlage further down is also NOT NULL
            // without a DEFAULT, so an insert has to give both.
            dbCreateInformation.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            dbCreateInformation.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            // As in Suchtmittel, DD_Eigenpflege defaults to 1 and DD_Exportiert to 0 when an
            // insert omits them.
            dbCreateInformation.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dbCreateInformation.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            // AltbestandKey is a nullable integer with no REFERENCES clause, matching the columns
            // of the same name in StaerkeStueck, Abschluss, Beleg and Position.
            dbCreateInformation.CommandCreate += "    AltbestandKey INT,\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region Parameter
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Parameter";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Parameter\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Every NOT NULL column in this table has a DEFAULT. INSERT INTO Parameter DEFAULT
            // VALUES therefore yields a complete row: empty strings for Name, Strasse and Ort, 0
            // for the integer settings and for most flags, and 1 for SignaturAutomatisch.
            dbCreateInformation.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            dbCreateInformation.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            dbCreateInformation.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            dbCreateInformation.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            // LieferantNr is a plain integer defaulting to 0 with no REFERENCES clause. The value
            // 0 is accepted even though Lieferant's IDENTITY(1,1) key never produces it.
            dbCreateInformation.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The leading -- makes this piece a SQL comment, so no Signatur column is created. The
            // \r\n ends the comment before the SignaturAutomatisch column.
            dbCreateInformation.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            dbCreateInformation.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            dbCreateInformation.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            // The directory, URL and webservice columns are nullable, so a fresh row created from
            // defaults leaves all of them NULL.
            dbCreateInformation.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            dbCreateInformation.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            dbCreateInformation.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            dbCreateInformation.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "    StammURL nvarchar(500),\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #endregion

            #endregion

            #region Buchungen

            #region Abschluss
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Abschluss";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Abschluss\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Jahr, the two dates, AbschlussNummer, JournalNummer, Status and Typ are NOT NULL
            // without defaults, so an insert must supply each of them. JournalNummerVon and
            // JournalNummerBis may stay NULL.
            dbCreateInformation.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            dbCreateInformation.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            // Both signature columns are nullable references to Benutzer, each paired with a
            // datetime below. A row can exist before anyone is recorded, but once a user is stored
            // there, that Benutzer row cannot be deleted under the default NO ACTION rule.
            dbCreateInformation.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            dbCreateInformation.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // NVARCHAR(MAX) stores text of up to 2 GB. It can hold far longer remarks than the
            // limited NVARCHAR columns elsewhere.
            dbCreateInformation.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            dbCreateInformation.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            // ReorgFlag defaults to 0. Beleg, Position, DokumentZuordnung and Dokument declare the
            // same flag with the same default.
            dbCreateInformation.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    AltbestandKey INT,\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged timestamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion
            #region AbschlussCheck
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "AbschlussCheck";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // The table has a single nullable BIT column and no key, so it accepts any number of
            // rows, including duplicates and NULL.
            dbCreateInformation.CommandCreate += "  CanDo BIT\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region Beleg
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Beleg";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Beleg\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Jahr, BelegArt, BelegNummer, both DATE columns and IstEBBeleg are NOT NULL without
            // defaults. The reference and text columns are nullable.
            dbCreateInformation.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // DATE stores only the day, with no time of day. The Sig_*_Datum columns below are
            // datetime and keep the time as well.
            dbCreateInformation.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            dbCreateInformation.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            dbCreateInformation.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            // KundeNr and LieferantNr are both nullable references, so a Beleg may point to a
            // Kunde, to a Lieferant, to both or to neither. This entry follows the Kunde and
            // Lieferant entries so that both tables exist when the constraints are created.
            dbCreateInformation.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            dbCreateInformation.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            dbCreateInformation.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu refer back to Beleg itself. A self-reference
            // can be declared in its own CREATE TABLE, and because these columns are nullable, the
            // first Beleg can be inserted with NULL there. A Beleg that another row names in one
            // of these columns cannot be deleted under NO ACTION.
            dbCreateInformation.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            dbCreateInformation.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            dbCreateInformation.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            dbCreateInformation.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    AltbestandKey INT,\r\n";
            dbCreateInformation.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // This index lets a query that looks up Beleg rows by AnbruchZu seek directly on that
            // column. BelegNr is carried in the index, so such a query can read it without
            // touching the table.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // The keys are Jahr first and IstEBBeleg second. A filter on Jahr, or on Jahr and
            // IstEBBeleg, can seek and read BelegNr and Datum from the index alone. A filter on
            // IstEBBeleg by itself cannot seek, because it is not the leading key.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // IstEBBeleg leads this key, followed by Sig_Signator and then Jahr. A query that
            // filters all three, for example unsigned rows of one year with Sig_Signator IS NULL,
            // can seek and return BelegNr without reading the table.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // Keyed on Jahr alone, this index covers queries that list the BelegNr and LastChanged
            // values of one year.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // Keyed on BelegNr, with Jahr and LastChanged included. Comparing one Beleg's
            // LastChanged, or reading its Jahr, can be answered from this index.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            lstCreates.Add(dbCreateInformation);

            #endregion Beleg

            #region Position
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Position";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Position\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbCreateInformation.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            // BelegNr and StaerkeStueckNr are NOT NULL references, so a Position cannot be stored
            // without an existing Beleg and StaerkeStueck. Neither of those rows can be deleted
            // while a Position points to it. Both referenced tables are appended earlier in the
            // list.
            dbCreateInformation.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            dbCreateInformation.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            // Menge is required and uses DECIMAL(10,3), with a range up to 9999999.999 and three
            // decimal places. LagerstandSG3 has the same type but is declared NULL explicitly, so
            // it may be left empty.
            dbCreateInformation.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            dbCreateInformation.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            dbCreateInformation.CommandCreate += "    StueckVoll INTEGER,\r\n";
            dbCreateInformation.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL without a DEFAULT, so every insert must state it.
            dbCreateInformation.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbCreateInformation.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // AnbruchZu refers back to Position itself and is nullable, the same pattern Beleg
            // uses for its own AnbruchZu column.
            dbCreateInformation.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            dbCreateInformation.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dbCreateInformation.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // The keys BelegNr and then PositionNr return the positions of one Beleg already
            // ordered by PositionNr.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // StaerkeStueckNr, BelegNr and Menge are all keys. Summing Menge per StaerkeStueckNr,
            // optionally restricted to certain BelegNr values, can then be done from the index
            // without reading the Position rows.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // With BelegNr and LastChanged as keys, the rowversions of one Beleg's positions can
            // be compared without visiting the table.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // A single-column index for seeks on JournalNummer, which the table itself does not
            // index or constrain.
            dbCreateInformation.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            lstCreates.Add(dbCreateInformation);
            #endregion Position

            #region BelegConf
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "BelegConf";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE BelegConf\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BelegNr is a nullable reference to Beleg. The script pieces here are indented with
            // tabs, and the \t\r\n piece below adds only an empty line to the generated SQL.
            dbCreateInformation.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            dbCreateInformation.CommandCreate += "\t\r\n";
            // BuchungsDatum is NOT NULL with getdate() as its default, so it records the server
            // time of the insert unless a value is given. ConfStatus starts at 0 when omitted.
            dbCreateInformation.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            dbCreateInformation.CommandCreate += "\tConfDatum datetime,\r\n";
            dbCreateInformation.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            dbCreateInformation.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            dbCreateInformation.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId has the bigint type of UploadSystem's key, and UploadTries, FirstTry
            // and LastTry are nullable. A new row therefore starts with all four unset unless the
            // insert fills them.
            dbCreateInformation.CommandCreate += "\tUploadSystemId bigint,\r\n";
            dbCreateInformation.CommandCreate += "\tUploadTries int,\r\n";
            dbCreateInformation.CommandCreate += "\tFirstTry datetime,\r\n";
            dbCreateInformation.CommandCreate += "\tLastTry datetime,\r\n";
            dbCreateInformation.CommandCreate += "\tLastChanged timestamp\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region BelegOrigPosition
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "BelegOrigPosition";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Each row may point to a BelegConf row. BelegConf must exist before this table is
            // created, which is why its entry is appended first.
            dbCreateInformation.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dbCreateInformation.CommandCreate += "\t\r\n";
            dbCreateInformation.CommandCreate += "\tOrigPosNr INT,\r\n";
            dbCreateInformation.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            // Menge is the only required column besides the key. It uses the same DECIMAL(10,3)
            // range as Position.Menge.
            dbCreateInformation.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region BelegConfPosition
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "BelegConfPosition";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tBelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // This table has the same columns as BelegOrigPosition apart from the name of the key
            // column, and it references BelegConf in the same way. The two tables keep their own
            // IDENTITY counters.
            dbCreateInformation.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dbCreateInformation.CommandCreate += "\t\r\n";
            dbCreateInformation.CommandCreate += "\tOrigPosNr INT,\r\n";
            dbCreateInformation.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            dbCreateInformation.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #endregion

            #region Protokoll

            #region Protokoll
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "Protokoll";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Protokoll\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Zeitpunkt is NOT NULL with no DEFAULT, so the time must be supplied by the insert.
            // All the year, maximum and Typ columns are nullable integers.
            dbCreateInformation.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            // The user is stored as NVARCHAR(50) text rather than as a reference to Benutzer.
            // Protokoll rows are therefore not tied to a Benutzer row, and that user can be
            // deleted while the entries remain.
            dbCreateInformation.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            dbCreateInformation.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            dbCreateInformation.CommandCreate += "    Buchungsjahr INT,\r\n";
            dbCreateInformation.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            dbCreateInformation.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            dbCreateInformation.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            dbCreateInformation.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            dbCreateInformation.CommandCreate += "    Typ INTEGER\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region DokumentZuordnung
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "DokumentZuordnung";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // IstQueue is NOT NULL with no DEFAULT, so inserts must set it.
            dbCreateInformation.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // BelegNr, ProtokollNr and AbschlussNr are three nullable references, so a row may
            // point to any combination of Beleg, Protokoll and Abschluss. All three tables appear
            // earlier in the list.
            dbCreateInformation.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            dbCreateInformation.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            dbCreateInformation.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region DokumentDBInfo
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "DokumentDBInfo";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // Created, Jahr, DBGuid and Name are NOT NULL without defaults. The caller must, for
            // example, supply the uniqueidentifier itself, since no NEWID() default is declared.
            dbCreateInformation.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Jahr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region Dokument
            // Typ : DokumentDatenTyp
            // jpg
            // png
            // pdf
            dbCreateInformation = new DBDefinition();
            // Dokument refers to both DokumentZuordnung and DokumentDBInfo, so it is appended
            // after them.
            dbCreateInformation.Name = "Dokument";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE Dokument\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbCreateInformation.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            dbCreateInformation.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            // NVARCHAR(5) limits Typ to five characters. The value is required, with no default.
            dbCreateInformation.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            // Seiten is NOT NULL with no default. Rotation, IstGeloescht, IstDemo and ReorgFlag
            // fall back to 0 when an insert leaves them out.
            dbCreateInformation.CommandCreate += "    Seiten int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // The leading -- turns this piece into a SQL comment, so the table gets no Daten
            // column. The \r\n ends the comment, and the next column is still created.
            dbCreateInformation.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            // DokumentdatenId is a required integer with no REFERENCES clause. The database
            // accepts any value without checking it against another table.
            dbCreateInformation.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            dbCreateInformation.CommandIndex = "";
            // CREATE INDEX without CLUSTERED or NONCLUSTERED creates a nonclustered index in SQL
            // Server. The keys DokumentZuordnungNr and then DokumentNr, both ascending, list the
            // documents of one DokumentZuordnung in DokumentNr order.
            dbCreateInformation.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            dbCreateInformation.CommandIndex += "(\r\n";
            dbCreateInformation.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            dbCreateInformation.CommandIndex += "  DokumentNr ASC\r\n";
            dbCreateInformation.CommandIndex += ")\r\n";
            lstCreates.Add(dbCreateInformation);

            dbCreateInformation = new DBDefinition();
            lstCreates.Add(dbCreateInformation);
            #endregion

            #endregion

            #region Service

            #region TemporaryScan
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "TemporaryScan";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // Every column except the key and Rotation is nullable, so a row can be stored with
            // only some identifiers or images filled in.
            dbCreateInformation.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            dbCreateInformation.CommandCreate += "\tSortOrderId int,\r\n";
            dbCreateInformation.CommandCreate += "\tQueueId int,\r\n";
            // ClientAliveSystemId has the bigint type of ClientAliveSystem's key.
            dbCreateInformation.CommandCreate += "\tClientAliveSystemId bigint,\r\n";
            dbCreateInformation.CommandCreate += "\tTyp nvarchar(10),\r\n";
            dbCreateInformation.CommandCreate += "\tSVNr nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "\tRezeptNr nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "\tSGVignetteNr nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "\tNAR nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "\tHERNAR nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "\tRotation int NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "\tLastChanged timestamp,\r\n";
            // The three varbinary(max) columns can each hold binary data of up to 2 GB per row.
            dbCreateInformation.CommandCreate += "\tImageBytes varbinary(max),\r\n";
            dbCreateInformation.CommandCreate += "\tImageBytesLowRes varbinary(max),\r\n";
            dbCreateInformation.CommandCreate += "\tImageBytesHighRes varbinary(max),\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region TemporaryScanChangeset
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "TemporaryScanChangeset";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // As in ChangesetInformation, the key column has the same name as its table.
            dbCreateInformation.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbCreateInformation.CommandCreate += "\tChangeset bigint,\r\n";
            dbCreateInformation.CommandCreate += "\tZeilen int\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region TemporaryCheckDisable
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "TemporaryCheckDisable";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // Holds one nullable int per row. With no key, any number of rows and duplicate values
            // are accepted.
            dbCreateInformation.CommandCreate += "\tValue int\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region TempLockTable
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "TempLockTable(Id";
            dbCreateInformation.CommandCreate = "";
            // This script is a single line that creates a table with one nullable Id column and no
            // primary key.
            dbCreateInformation.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region UmbuchungTransaction
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "UmbuchungTransaction";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
            // Rueckgaengig defaults to 0 and Datum to getdate(). An insert that gives only
            // Beschreibung therefore still produces a complete row.
            dbCreateInformation.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region PosUmbuchungen
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "PosUmbuchungen";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            // The old and new ids, PositionNr and TransId are plain NOT NULL int columns without
            // REFERENCES. The database requires a value in each but does not check that a matching
            // Suchtmittel, StaerkeStueck, Position or UmbuchungTransaction row exists.
            dbCreateInformation.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tPositionNr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tIstEBBeleg bit NOT NULL,\r\n";
            // Menge is nullable here, unlike Position.Menge, but uses the same DECIMAL(10,3)
            // range.
            dbCreateInformation.CommandCreate += "\tMenge decimal(10,3),\r\n";
            dbCreateInformation.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region PosUmbuchungenEB
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "PosUmbuchungenEB";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            // BelegNr, Jahr, the Suchtmittel and StaerkeStueck ids and TransId are required. The
            // old and new position numbers and the three quantities may stay NULL.
            dbCreateInformation.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tJahr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tSumMenge decimal(10,3),\r\n";
            dbCreateInformation.CommandCreate += "\tOldPosNr int,\r\n";
            dbCreateInformation.CommandCreate += "\tOldMenge decimal(10,3),\r\n";
            dbCreateInformation.CommandCreate += "\tNewPosNr int,\r\n";
            dbCreateInformation.CommandCreate += "\tNewMenge decimal(10,3),\r\n";
            dbCreateInformation.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region UmbuchungOrigData
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "UmbuchungOrigData";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tDataType int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tOldId int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tTransId int NOT NULL,\r\n";
            // XMLInformation is nvarchar(max) text and not the xml type, so SQL Server does not
            // check that the stored text is well-formed XML.
            dbCreateInformation.CommandCreate += "\tXMLInformationDDVersion int,\r\n";
            dbCreateInformation.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region PosUmbuchungenLieferant
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "PosUmbuchungenLieferant";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // The key column is named PosUmbuchungId, as in PosUmbuchungen, but each table keeps
            // its own IDENTITY counter. Both tables can hold a row with PosUmbuchungId 1.
            dbCreateInformation.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region PZNBarcode
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "PZNBarcode";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // PZN and EAN are required, with room for at most 7 and 13 characters. The PZN columns
            // elsewhere allow 8.
            dbCreateInformation.CommandCreate += "\tPZN nvarchar(7) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
            // NOT NULL adds nothing a client has to supply here, because the server always fills a
            // timestamp column itself.
            dbCreateInformation.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region DatendienstInfo
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "DatendienstInfo";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbCreateInformation.CommandCreate += "\tTyp int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            // Einspieldatum defaults to the server time of the insert. Typ, Datum, Quelle and
            // Success are NOT NULL without defaults and must be provided.
            dbCreateInformation.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            dbCreateInformation.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tStatus nvarchar(100)\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region UploadSystem
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "UploadSystem";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            // ThreadStart and ThreadLastAlive are NOT NULL with no default, so the inserting code
            // has to set both. DeleteFlag starts at 0.
            dbCreateInformation.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "\tNode nvarchar(25),\r\n";
            dbCreateInformation.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region ClientAliveSystem
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "ClientAliveSystem";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // The bigint key can hold up to 9223372036854775807, far beyond int's 2147483647.
            dbCreateInformation.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dbCreateInformation.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tClientName nvarchar(50),\r\n";
            dbCreateInformation.CommandCreate += "\tNode nvarchar(25),\r\n";
            dbCreateInformation.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            // Scan and DeleteFlag both default to 0, so a newly inserted client row starts with
            // neither flag set.
            dbCreateInformation.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region UpdateInfo
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "UpdateInfo";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // bigint lets FileSize exceed 2147483647 bytes, the int limit of about 2 GB. Typ
            // char(1) holds exactly one character, padded with a space if given an empty string.
            dbCreateInformation.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #region LoginInfo
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "LoginInfo";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            dbCreateInformation.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // UserId is a nullable int without REFERENCES, so it is not tied to a Benutzer row.
            // LastLoginTime is required, with no default.
            dbCreateInformation.CommandCreate += "\tUserId int,\r\n";
            dbCreateInformation.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
            dbCreateInformation.CommandCreate += ")\r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion



            #region trgDebug
            dbCreateInformation = new DBDefinition();
            dbCreateInformation.Name = "trgDebug";
            dbCreateInformation.CommandCreate = "";
            dbCreateInformation.CommandCreate += "CREATE TABLE trgDebug\r\n";
            dbCreateInformation.CommandCreate += "(\r\n";
            // Apart from the identity key, every column is nullable, so rows can be stored with
            // any subset of CallId, QueueId, Before, TemporaryScanId and SortOrderId.
            dbCreateInformation.CommandCreate += "\ttrgDebugId INT IDENTITY(1,1) PRIMARY KEY NOT NULL,\r\n";
            dbCreateInformation.CommandCreate += "\tCallId int,\r\n";
            dbCreateInformation.CommandCreate += "\tQueueId int,\r\n";
            dbCreateInformation.CommandCreate += "\tBefore bit,\r\n";
            dbCreateInformation.CommandCreate += "\tTemporaryScanId int,\r\n";
            dbCreateInformation.CommandCreate += "\tSortOrderId int\r\n";
            dbCreateInformation.CommandCreate += ") \r\n";
            lstCreates.Add(dbCreateInformation);
            #endregion

            #endregion
        }
    }
}
