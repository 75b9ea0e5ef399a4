/*
 * Builds the database schema for version 22 as an ordered series of steps, without running any SQL
 * itself. InitTables creates one DBDefinition per step and appends it to the inherited lstCreates
 * collection. Each step carries one kind of payload: a table Name plus a CREATE TABLE script in
 * CommandCreate, a bare data statement in CommandUpdate, or an index script in CommandIndex. The
 * append order matters: each table named in a REFERENCES clause is added before the tables that
 * point at it, and each group of indexes comes after the table it covers.
 */
namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion022 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Appends every step to lstCreates and never clears it, so a second call on the same
        /// instance queues the whole sequence again after the first. Reordering blocks must keep
        /// referenced tables ahead of their referencing tables, since SQL Server rejects a
        /// REFERENCES clause naming a table that does not exist yet.
        /// </summary>
        public void InitTables()
        {
            // Shared by every block, but each block assigns a fresh DBDefinition before setting
            // properties. Properties a block leaves unset therefore stay at their defaults and
            // never carry over from the previous step; dropping a "new DBDefinition()" line would
            // overwrite an object already added to the list.
            DBDefinition dbDef = null;
            #region DBVersion (20)
            // The version table is created first. It has no foreign keys, and the delete and
            // insert steps right after it need it to exist.
            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            // Every script starts from an empty string and is built by appending fragments. Each
            // fragment ends in CRLF, so the finished script has one column per line; that matters
            // wherever a fragment contains a "--" SQL comment.
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DBVersion\r\n";
            dbDef.CommandCreate += "(\r\n";
            // IDENTITY(1,1) gives the first inserted row the value 1 and each later row the next
            // integer (2, 3, ...), so ids never start at 0.
            dbDef.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            dbDef.CommandCreate += ")\r\n";
            this.lstCreates.Add(dbDef);
            #endregion
            #region DBVersion (20) DELETE
            // This step sets no Name and no CommandCreate, only CommandUpdate. That marks it as a
            // data statement rather than a table creation.
            dbDef = new DBDefinition();
            dbDef.CommandUpdate = "";
            // DELETE without a WHERE clause removes every row. Combined with the insert step that
            // follows, DBVersion ends up holding exactly one row, provided the steps run in list
            // order.
            dbDef.CommandUpdate += "DELETE FROM DBVersion\r\n";
            this.lstCreates.Add(dbDef);
            #endregion
            #region DBVersion (20) Insert
            dbDef = new DBDefinition();

            dbDef.CommandUpdate = "";
            // The integer literal 22 goes into the VARCHAR(100) Versionsnummer column. SQL Server
            // converts it implicitly, so the stored value is the text "22".
            dbDef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (22)\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region Changeset Information
            dbDef = new DBDefinition();
            // The key column shares the table's name. The two bigint columns have the same 8-byte
            // width as the timestamp columns defined on Beleg and Position further down, so such a
            // value fits without loss.
            dbDef.Name = "ChangesetInformation";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "    Jahr INT,\r\n";
            dbDef.CommandCreate += "    PosLastChanged bigint,\r\n";
            dbDef.CommandCreate += "    BelegLastChanged bigint,\r\n";
            dbDef.CommandCreate += "    PositionsCount int\r\n";
            dbDef.CommandCreate += ")\r\n";
            this.lstCreates.Add(dbDef);
            #endregion
            #region Übungsinformation
            dbDef = new DBDefinition();
            // Both flags are BIT NOT NULL DEFAULT 0. An insert that omits them stores 0 rather
            // than failing, and an insert with DEFAULT VALUES yields a row with both flags 0 and
            // the next identity number.
            dbDef.Name = "UebungsInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            dbDef.CommandCreate += ")\r\n";
            this.lstCreates.Add(dbDef);
            #endregion

            #region Suchtmittel (19 - SG2)
            // Suchtmittel must come before StaerkeStueck and SubstanzUmrechnung, because both
            // declare SuchtmittelNr REFERENCES Suchtmittel.
            dbDef = new DBDefinition();
            dbDef.Name = "Suchtmittel";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            dbDef.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            // Typ is TINYINT, which accepts only 0 to 255; a value such as 256 is rejected with an
            // overflow error.
            dbDef.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            dbDef.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            dbDef.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // DatendienstGuid is nullable, so rows can exist without one, while the DD_ flags
            // below are NOT NULL. DD_Eigenpflege is the one flag in this table that defaults to 1
            // rather than 0.
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dbDef.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
            // A TimeStamp column is SQL Server's rowversion. The server sets it on every insert
            // and update, and it cannot be given a value explicitly, so inserts must leave this
            // column out of their column list.
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region StaerkeStueck (19)
            // StaerkeStueck is referenced by Position.StaerkeStueckNr, so it must stay ahead of
            // Position in the list.
            dbDef = new DBDefinition();
            dbDef.Name = "StaerkeStueck";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // REFERENCES with only a table name binds to that table's primary key, here
            // Suchtmittel.SuchtmittelNr. Because the column is also NOT NULL, every row needs an
            // existing Suchtmittel row.
            dbDef.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // The "--" inside this string becomes a T-SQL line comment in the generated script.
            // The trailing CRLF ends that comment, so the next column is still parsed; without the
            // line break, every following column would be commented out.
            dbDef.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            dbDef.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    StueckZahl INTEGER,\r\n";
            dbDef.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            // Same pattern as above: the trailing "--" text is a SQL comment that ends at this
            // fragment's CRLF, so it has no effect on the IstNurAnbruch column that follows.
            dbDef.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            dbDef.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            dbDef.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region SubstanzUmrechnung (20)
            // SubstanzUmrechnung is the second table that depends on Suchtmittel, so it too must
            // come after that block.
            dbDef = new DBDefinition();
            dbDef.Name = "SubstanzUmrechnung";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            dbDef.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) holds 10 digits, 3 of them after the point. For example, 1234567.125
            // fits, but 12345678 needs eight integer digits and overflows.
            dbDef.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            dbDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dbDef.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region Benutzer (19)
            // Benutzer must precede Abschluss, Beleg and Position, whose Sig_Erfasser and
            // Sig_Signator columns all reference it.
            dbDef = new DBDefinition();
            dbDef.Name = "Benutzer";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Benutzer\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // BenutzerName is non-Unicode VARCHAR(20) and is limited to 20 characters. The name
            // columns that follow are Unicode NVARCHAR(50).
            dbDef.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            dbDef.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            dbDef.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // The permission flags are NOT NULL without defaults, so every insert must supply each
            // of them explicitly. Only Signieren and istDeaktiviert fall back to 0.
            dbDef.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // getdate() fills AngelegtAm with the server's local date and time at insert when no
            // value is given. The column is still nullable if NULL is passed explicitly.
            dbDef.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            dbDef.CommandCreate += "    LastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region Kunde (19)
            // Kunde must exist before Beleg, which references it through KundeNr.
            dbDef = new DBDefinition();
            dbDef.Name = "Kunde";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Kunde\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // SVNr is CHAR(10), fixed width, so a shorter value is stored right-padded with spaces
            // to 10 characters.
            dbDef.CommandCreate += "    SVNr CHAR(10),\r\n";
            dbDef.CommandCreate += "    Titel NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Vorname NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Nachname NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Name NVARCHAR(100),\r\n";
            dbDef.CommandCreate += "    Strasse NVARCHAR(80),\r\n";
            dbDef.CommandCreate += "    PLZ NVARCHAR(10),\r\n";
            dbDef.CommandCreate += "    Ort NVARCHAR(80),\r\n";
            dbDef.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Bemerkung NVARCHAR(255),\r\n";
            dbDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    AltbestandKey INT,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region Lieferant (20)
            // Lieferant must exist before Beleg, which references it through LieferantNr.
            dbDef = new DBDefinition();
            dbDef.Name = "Lieferant";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Lieferant\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    LieferantNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Name NVARCHAR(100) NOT NULL,\r\n";
            dbDef.CommandCreate += "    Anschrift NVARCHAR(80),\r\n";
            dbDef.CommandCreate += "    Telefon NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Mail NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dbDef.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // UniqueSearchKey carries no UNIQUE constraint here, so the table itself does not stop
            // duplicate values.
            dbDef.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
            dbDef.CommandCreate += "    AltbestandKey INT,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region Parameter (20)
            // Every NOT NULL column in Parameter has a default, and the identity and timestamp
            // columns fill themselves. As a result, INSERT INTO Parameter DEFAULT VALUES yields a
            // complete row: empty strings for the names, 0 for the integer fields, and 1 only for
            // SignaturAutomatisch.
            dbDef = new DBDefinition();
            dbDef.Name = "Parameter";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Parameter\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    ParameterNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Name NVARCHAR(100) NOT NULL DEFAULT '',\r\n";
            dbDef.CommandCreate += "    Strasse NVARCHAR(60) NOT NULL DEFAULT '',\r\n";
            dbDef.CommandCreate += "    Ort NVARCHAR(50) NOT NULL DEFAULT '',\r\n";
            dbDef.CommandCreate += "    LieferantenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    KundenBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    EntsorgungsBelegDatum INTEGER NOT NULL DEFAULT 0,\r\n";
            // This LieferantNr has no REFERENCES clause, so its default 0 is accepted. Lieferant
            // identity values start at 1, so 0 matches no Lieferant row.
            dbDef.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The leading "--" turns this fragment into a SQL comment, so no Signatur column is
            // created. The CRLF at its end keeps SignaturAutomatisch on a line of its own and
            // therefore active.
            dbDef.CommandCreate += "    --Signatur BIT NOT NULL DEFAULT 1,\r\n";
            dbDef.CommandCreate += "    SignaturAutomatisch BIT NOT NULL DEFAULT 1,\r\n";
            dbDef.CommandCreate += "    SignaturNachJederBuchung BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    DokumentenArchiv BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    DokumentenArchivPflicht BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Anbruch INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    ImportVerzeichnis nvarchar(300),\r\n";
            dbDef.CommandCreate += "    ImportVerzeichnisBackup nvarchar(300),\r\n";
            dbDef.CommandCreate += "    WebserviceURL nvarchar(500),\r\n";
            dbDef.CommandCreate += "    WebserviceUser nvarchar(50),\r\n";
            dbDef.CommandCreate += "    WebservicePassword nvarchar(50),\r\n";
            dbDef.CommandCreate += "    WebserviceIDF nvarchar(50),\r\n";
            dbDef.CommandCreate += "    StammURL nvarchar(500),\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region Abschluss (19)
            // Abschluss references Benutzer twice, and must itself precede DokumentZuordnung,
            // which references it.
            dbDef = new DBDefinition();
            dbDef.Name = "Abschluss";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Abschluss\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    AbschlussNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    JournalNummerVon INTEGER,\r\n";
            dbDef.CommandCreate += "    JournalNummerBis INTEGER,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            dbDef.CommandCreate += "    Status TINYINT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            dbDef.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
            // ReorgFlag is BIT NOT NULL DEFAULT 0, a pattern repeated on Beleg, Position,
            // DokumentZuordnung and Dokument. Inserts that omit it store 0.
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    AltbestandKey INT,\r\n";
            dbDef.CommandCreate += "    LastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region AbschlussCheck (20)
            // AbschlussCheck has one nullable BIT column and no key, so nothing limits how many
            // rows it holds or makes them distinct.
            dbDef = new DBDefinition();
            dbDef.Name = "AbschlussCheck";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  CanDo BIT\r\n";
            dbDef.CommandCreate += ")\r\n";
            this.lstCreates.Add(dbDef);
            #endregion

            #region Beleg (19)
            // Beleg references Kunde, Lieferant and Benutzer, which are all added above. It must
            // come before Position, BelegConf and DokumentZuordnung, which reference it.
            dbDef = new DBDefinition();
            dbDef.Name = "Beleg";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Beleg\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE, so any time of day passed in is dropped. Only
            // the signature timestamps keep the time, as datetime.
            dbDef.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            dbDef.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            dbDef.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            dbDef.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            dbDef.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu reference Beleg itself, which SQL Server
            // allows inside the table's own CREATE. They are nullable, so rows without a link are
            // valid, and any value given must be an existing BelegNr.
            dbDef.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            dbDef.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
            dbDef.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
            dbDef.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    AltbestandKey INT,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region Beleg Indices
            // Index steps set only CommandIndex, with no Name. They are appended after the Beleg
            // block because an index needs its table to exist.
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keyed on AnbruchZu, so finding the rows that point at a given Beleg through
            // AnbruchZu can seek instead of scanning the table.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Key order is Jahr then IstEBBeleg. A filter on Jahr, or on Jahr and IstEBBeleg
            // together, can seek; a filter on IstEBBeleg alone cannot. BelegNr and Datum are
            // stored in the leaf so those queries can read them without touching the table.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Key order is IstEBBeleg, Sig_Signator, Jahr. For example, WHERE IstEBBeleg = 0 AND
            // Sig_Signator IS NULL AND Jahr = @j seeks on all three key columns and reads BelegNr
            // from the index.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Two indexes cover Jahr, BelegNr and LastChanged from opposite directions. This one
            // seeks by Jahr and returns BelegNr and LastChanged; the next one seeks by BelegNr and
            // returns Jahr and LastChanged.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
            this.lstCreates.Add(dbDef);
            #endregion

            #region Position (19)
            // Position depends on Beleg, StaerkeStueck and Benutzer, all added above. Its
            // AnbruchZu column references Position itself.
            dbDef = new DBDefinition();
            dbDef.Name = "Position";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Position\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // JournalNummer is NOT NULL with no default and no uniqueness constraint, so the
            // writer must always supply it.
            dbDef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            dbDef.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            dbDef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
            // LagerstandSG3 uses the same DECIMAL(10,3) range as Menge but is explicitly NULL, so
            // positions may omit it.
            dbDef.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            dbDef.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            dbDef.CommandCreate += "    StueckVoll INTEGER,\r\n";
            dbDef.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL without a default, so inserts must give it explicitly.
            dbDef.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
            dbDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Self-reference to PositionNr of this same table. It is nullable, so only positions
            // that are linked carry a value.
            dbDef.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
            dbDef.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region Indices Position
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keyed on BelegNr then PositionNr, so reading all positions of one Beleg in
            // PositionNr order can be served by a range seek.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // StaerkeStueckNr, BelegNr and Menge are all key columns. A query such as summing
            // Menge per StaerkeStueckNr over chosen Belege can be answered from the index alone,
            // without reading Position rows.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Lets lookups by JournalNummer seek. The index is not UNIQUE, so duplicate journal
            // numbers are still accepted.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            this.lstCreates.Add(dbDef);
            #endregion

            #region BelegConf (21)
            // BelegConf references Beleg and must come before BelegOrigPosition and
            // BelegConfPosition, which both reference BelegConf.
            dbDef = new DBDefinition();
            dbDef.Name = "BelegConf";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE BelegConf\r\n";
            dbDef.CommandCreate += "(\r\n";
            // These fragments are tab-indented, and the "\t\r\n" lines further down add only blank
            // whitespace lines. SQL Server ignores both, so they do not change the table.
            dbDef.CommandCreate += "\tBelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "\tBelegNr INT REFERENCES Beleg, \r\n";
            dbDef.CommandCreate += "\t\r\n";
            // BuchungsDatum falls back to the server time at insert. ConfStatus falls back to 0,
            // and the remaining tracking columns start out NULL.
            dbDef.CommandCreate += "\tBuchungsDatum datetime NOT NULL default getdate(),\r\n";
            dbDef.CommandCreate += "\tConfDatum datetime,\r\n";
            dbDef.CommandCreate += "\tConfStatus INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "\tCustomerId NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "\tDeliveryNumber NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "\tAllPositionsOk BIT,\r\n";
            // UploadSystemId is bigint, the same type as the UploadSystem key, but it has no
            // REFERENCES clause. That is why UploadSystem can be created later in the list without
            // breaking this CREATE.
            dbDef.CommandCreate += "\tUploadSystemId bigint,\r\n";
            dbDef.CommandCreate += "\tUploadTries int,\r\n";
            dbDef.CommandCreate += "\tFirstTry datetime,\r\n";
            dbDef.CommandCreate += "\tLastTry datetime,\r\n";
            dbDef.CommandCreate += "\tLastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region BelegOrigPosition (21)
            // Has the same column layout as BelegConfPosition below apart from the key name. Both
            // hang off one BelegConf row through a nullable BelegConfNr.
            dbDef = new DBDefinition();
            dbDef.Name = "BelegOrigPosition";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tBelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\tOrigPosNr INT,\r\n";
            dbDef.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            // Menge is NOT NULL here while PZN and Bezeichnung are optional, so a row needs at
            // least a quantity.
            dbDef.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region BelegConfPosition (21)
            // Second child table of BelegConf with the same shape as BelegOrigPosition. It keeps
            // its own identity sequence, so the same OrigPosNr can appear in both tables.
            dbDef = new DBDefinition();
            dbDef.Name = "BelegConfPosition";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tBelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "\tBelegConfNr INT REFERENCES BelegConf,\r\n";
            dbDef.CommandCreate += "\t\r\n";
            dbDef.CommandCreate += "\tOrigPosNr INT,\r\n";
            dbDef.CommandCreate += "\tPZN NVARCHAR(8),\r\n";
            dbDef.CommandCreate += "\tMenge decimal(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tBezeichnung NVARCHAR(250)\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region Protokoll (19)
            // Protokoll has no foreign keys, but DokumentZuordnung references it, so it must stay
            // ahead of that block.
            dbDef = new DBDefinition();
            dbDef.Name = "Protokoll";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Protokoll\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            dbDef.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            dbDef.CommandCreate += "    Buchungsjahr INT,\r\n";
            dbDef.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            dbDef.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            dbDef.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            dbDef.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            dbDef.CommandCreate += "    Typ INTEGER\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region DokumentZuordnung (19)
            // DokumentZuordnung references Beleg, Protokoll and Abschluss, so all three must
            // already exist. Each link is nullable, which lets a row be tied to any one of them or
            // to none.
            dbDef = new DBDefinition();
            dbDef.Name = "DokumentZuordnung";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
            dbDef.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
            dbDef.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region DokumentDBInfo
            // DokumentDBInfo must be created before Dokument, whose DokumentDBInfoNr is NOT NULL
            // and references it. Its own DBVersion column falls back to 100 when omitted.
            dbDef = new DBDefinition();
            dbDef.Name = "DokumentDBInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DokumentDBInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    DokumentDBInfoNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Created DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    Jahr int NOT NULL,\r\n";
            dbDef.CommandCreate += "    DBGuid uniqueidentifier NOT NULL,\r\n";
            dbDef.CommandCreate += "    Name nvarchar(100) NOT NULL,\r\n";
            dbDef.CommandCreate += "    DBVersion INT NOT NULL DEFAULT 100\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region Dokument (19)
            // Dokument needs both DokumentZuordnung and DokumentDBInfo to exist first. Both
            // references are NOT NULL, so every document row points at an existing row in each.
            dbDef = new DBDefinition();
            dbDef.Name = "Dokument";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Dokument\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    DokumentNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    DokumentZuordnungNr INT NOT NULL REFERENCES DokumentZuordnung,\r\n";
            dbDef.CommandCreate += "    SortIndex INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Typ NVARCHAR(5) NOT NULL,\r\n";
            dbDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    Seiten int NOT NULL,\r\n";
            dbDef.CommandCreate += "    Rotation int NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstGeloescht BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstDemo BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            // This fragment is a SQL comment, so Dokument gets no data column. DokumentdatenId
            // below is a plain int without REFERENCES, so no constraint checks what it points at.
            dbDef.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            dbDef.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            dbDef.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            this.lstCreates.Add(dbDef);
            #endregion
            #region Dokument Indexes
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // CREATE INDEX without CLUSTERED creates a nonclustered index in SQL Server. Keyed on
            // DokumentZuordnungNr then DokumentNr, it returns one assignment's documents already
            // ordered by DokumentNr.
            dbDef.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            dbDef.CommandIndex += "(\r\n";
            dbDef.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            dbDef.CommandIndex += "  DokumentNr ASC\r\n";
            dbDef.CommandIndex += ")\r\n";
            this.lstCreates.Add(dbDef);
            dbDef = new DBDefinition();
            this.lstCreates.Add(dbDef);
            #endregion

            #region TemporaryScan (21)
            // TemporaryScan declares no foreign keys. ClientAliveSystemId matches the bigint key
            // of ClientAliveSystem, which is only created later, and that works because no
            // REFERENCES clause ties them.
            dbDef = new DBDefinition();
            dbDef.Name = "TemporaryScan";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tTemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "\tSortOrderId int,\r\n";
            dbDef.CommandCreate += "\tQueueId int,\r\n";
            dbDef.CommandCreate += "\tClientAliveSystemId bigint,\r\n";
            dbDef.CommandCreate += "\tTyp nvarchar(10),\r\n";
            dbDef.CommandCreate += "\tSVNr nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tRezeptNr nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tSGVignetteNr nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tNAR nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tHERNAR nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tRotation int NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "\tLastChanged timestamp,\r\n";
            // Each varbinary(max) column holds up to 2 GB, and the three image columns are all
            // nullable, so a row can carry any subset of them.
            dbDef.CommandCreate += "\tImageBytes varbinary(max),\r\n";
            dbDef.CommandCreate += "\tImageBytesLowRes varbinary(max),\r\n";
            dbDef.CommandCreate += "\tImageBytesHighRes varbinary(max),\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region TemporaryScanChangeset (21)
            dbDef = new DBDefinition();
            dbDef.Name = "TemporaryScanChangeset";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
            dbDef.CommandCreate += "(\r\n";
            // The key column reuses the table name. Changeset is bigint, the same width as the
            // timestamp columns elsewhere in this schema.
            dbDef.CommandCreate += "\tTemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tChangeset bigint,\r\n";
            dbDef.CommandCreate += "\tZeilen int\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region TemporaryCheckDisable (21)
            dbDef = new DBDefinition();
            dbDef.Name = "TemporaryCheckDisable";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
            dbDef.CommandCreate += "(\r\n";
            // Single nullable int column with no key, so any number of rows and duplicate values
            // are accepted.
            dbDef.CommandCreate += "\tValue int\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region TempLockTable (21)
            dbDef = new DBDefinition();
            dbDef.Name = "TempLockTable(Id";
            dbDef.CommandCreate = "";
            // The whole definition fits in one fragment, so CommandCreate is assigned a single
            // line here instead of one fragment per column.
            dbDef.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
            this.lstCreates.Add(dbDef);
            #endregion

            #region UmbuchungTransaction (21)
            // The TransId columns of the four tables that follow are plain int NOT NULL without
            // REFERENCES. No constraint links them to UmbuchungTransactionId, so deleting a
            // transaction row leaves their values untouched.
            dbDef = new DBDefinition();
            dbDef.Name = "UmbuchungTransaction";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tUmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tBeschreibung nvarchar(255),\r\n";
            // Rueckgaengig defaults to 0 and Datum to the server time at insert, so a new row
            // needs only Beschreibung, or nothing at all.
            dbDef.CommandCreate += "\tRueckgaengig bit NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "\tDatum datetime NOT NULL DEFAULT getdate()\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region PosUmbuchungen (21)
            // Records old and new Suchtmittel and StaerkeStueck ids per PositionNr as plain int
            // NOT NULL values. None of them carries a foreign key.
            dbDef = new DBDefinition();
            dbDef.Name = "PosUmbuchungen";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tPositionNr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tIstEBBeleg bit NOT NULL,\r\n";
            dbDef.CommandCreate += "\tMenge decimal(10,3),\r\n";
            dbDef.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region PosUmbuchungenEB (21)
            // Like PosUmbuchungen but per Beleg and Jahr. The old and new position numbers and
            // amounts are nullable, so either side of a pair may be missing.
            dbDef = new DBDefinition();
            dbDef.Name = "PosUmbuchungenEB";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tPosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tJahr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tSumMenge decimal(10,3),\r\n";
            dbDef.CommandCreate += "\tOldPosNr int,\r\n";
            dbDef.CommandCreate += "\tOldMenge decimal(10,3),\r\n";
            dbDef.CommandCreate += "\tNewPosNr int,\r\n";
            dbDef.CommandCreate += "\tNewMenge decimal(10,3),\r\n";
            dbDef.CommandCreate += "\tOldSuchtmittelId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tNewSuchtmittelId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tOldStaerkeStueckNr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tNewStaerkeStueckNr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region UmbuchungOrigData (21)

            // XMLInformation is nvarchar(max) and XMLInformationDDVersion is a nullable int.
            // DataType and OldId are required, and nothing here constrains which values they take.
            dbDef = new DBDefinition();
            dbDef.Name = "UmbuchungOrigData";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tUmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tDataType int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tOldId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tTransId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tXMLInformationDDVersion int,\r\n";
            dbDef.CommandCreate += "\tXMLInformation nvarchar(max)\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region  PosUmbuchungenLieferant (21)
            // Its key column is named PosUmbuchungId, as in PosUmbuchungen, but it is a separate
            // table with its own identity, so ids in the two tables can collide.
            dbDef = new DBDefinition();
            dbDef.Name = "PosUmbuchungenLieferant";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tPosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tOldLieferantId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tNewLieferantId int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tBelegNr int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tTransId int NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region PZNBarcode (21)
            dbDef = new DBDefinition();
            dbDef.Name = "PZNBarcode";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tPZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
            // PZN here allows 7 characters, while the PZN columns of StaerkeStueck,
            // SubstanzUmrechnung and the BelegConf child tables allow 8. An 8-character value fits
            // those columns but is rejected here.
            dbDef.CommandCreate += "\tPZN nvarchar(7) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tEAN nvarchar(13) NOT NULL,\r\n";
            // A timestamp column is filled by the server on every insert and update, so NOT NULL
            // adds no requirement on the caller.
            dbDef.CommandCreate += "\tLastChanged timestamp NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion


            #region DatendienstInfo (21)
            // Einspieldatum falls back to the server time at insert. Typ, Datum, Quelle and
            // Success must be supplied.
            dbDef = new DBDefinition();
            dbDef.Name = "DatendienstInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tDatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tTyp int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tDatum datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tDateiversion nvarchar(10),\r\n";
            dbDef.CommandCreate += "\tEinspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            dbDef.CommandCreate += "\tQuelle int NOT NULL,\r\n";
            dbDef.CommandCreate += "\tSuccess bit NOT NULL,\r\n";
            dbDef.CommandCreate += "\tStatus nvarchar(100)\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region UploadSystem
            // UploadSystemId is a bigint identity. BelegConf.UploadSystemId uses the same type but
            // has no constraint linking it here.
            dbDef = new DBDefinition();
            dbDef.Name = "UploadSystem";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UploadSystem\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tUploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tThreadStart datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tThreadLastAlive datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tThreadId nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tNode nvarchar(25),\r\n";
            // This is the last column, so its fragment has no trailing comma before the closing
            // parenthesis.
            dbDef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0\r\n";

            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region ClientAliveSystem
            // ClientAliveSystem is the bigint-keyed counterpart that
            // TemporaryScan.ClientAliveSystemId matches by type only. DeleteFlag and Scan both
            // start at 0.
            dbDef = new DBDefinition();
            dbDef.Name = "ClientAliveSystem";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tClientStart datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tClientLastAlive datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tClientName nvarchar(50),\r\n";
            dbDef.CommandCreate += "\tNode nvarchar(25),\r\n";
            dbDef.CommandCreate += "\tDeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "\tScan bit NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region UpdateInfo (Timer + PC ) (21)
            // Typ is char(1), so each row's type is exactly one character. FileSize is bigint, so
            // sizes above 2 GB fit.
            dbDef = new DBDefinition();
            dbDef.Name = "UpdateInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tUpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dbDef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tFileId nvarchar(50) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tFileInfoVersion nvarchar(50)\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
            #region LoginInfo (Autostart UPD-Konfiguration) (21)
            // UserId is a nullable int without REFERENCES, so it is not tied to
            // Benutzer.BenutzerNr by any constraint.
            dbDef = new DBDefinition();
            dbDef.Name = "LoginInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE LoginInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tLoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tUserId int,\r\n";
            dbDef.CommandCreate += "\tLastLoginTime datetime NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion

            #region DownloadInfo (21)
            // This is the final step appended by InitTables. Every column except ResultText is NOT
            // NULL without a default, so inserts must supply Typ, FileSize, LastModifiedDate and
            // CheckedTime.
            dbDef = new DBDefinition();
            dbDef.Name = "DownloadInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "\tDownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "\tTyp char(1) NOT NULL,\r\n";
            dbDef.CommandCreate += "\tFileSize bigint NOT NULL,\r\n";
            dbDef.CommandCreate += "\tLastModifiedDate datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tCheckedTime datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "\tResultText nvarchar(255)\r\n";
            dbDef.CommandCreate += ")\r\n";

            this.lstCreates.Add(dbDef);
            #endregion
        }
    }
}
