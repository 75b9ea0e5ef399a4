/*
 * Builds the whole schema of database version 23 as an ordered list of SQL scripts. InitTables
 * appends DBDefinition objects to lstCreates, a list it inherits from DBVersionBase and does not
 * create. An entry carries a table name with a CREATE TABLE script in CommandCreate, a data
 * statement in CommandUpdate, or a CREATE INDEX script in CommandIndex. Any table that a
 * REFERENCES clause names, other than a table pointing at itself, is appended before the table
 * that refers to it, and every index follows its table. So list order is also a valid creation
 * order, and the first three entries leave the version table holding the value 23.
 */
using System.Data.Common;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion023 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Only appends and never clears lstCreates, so each call adds the full set again. Nothing
        /// is executed here; the entries hold SQL text only. The single dbDef variable gets a new
        /// DBDefinition before each Add, so no two entries share one object, and changing one entry
        /// later does not touch another.
        /// </summary>
        public void InitTables()
        {
            DBDefinition dbDef;
            // The version table is listed first, so the DELETE and INSERT entries that follow have
            // a table to act on when the list is run in order.
            dbDef = new DBDefinition();
            dbDef.Name = "DBVersion";
            dbDef.CommandCreate = "";
            // Each fragment ends in \r\n, so the assembled script has one column per line. This
            // matters wherever a fragment carries a -- comment, because a T-SQL line comment runs
            // to the end of its line and would otherwise swallow the columns after it.
            dbDef.CommandCreate += "CREATE TABLE DBVersion\r\n";
            dbDef.CommandCreate += "(\r\n";
            // IDENTITY(1,1) lets SQL Server number the rows itself, starting at 1 and rising by 1,
            // so inserts leave this column out. Most keys below use the same pattern.
            dbDef.CommandCreate += "  DBVersionId INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "  Versionsnummer VARCHAR(100) NOT NULL,\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            // Has CommandUpdate only and no Name, so this entry carries a data statement rather
            // than a table. Run before the INSERT in the next entry, it leaves exactly one version
            // row, whatever the table held before.
            dbDef = new DBDefinition();
            dbDef.CommandUpdate = "";
            dbDef.CommandUpdate += "DELETE FROM DBVersion\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.CommandUpdate = "";
            // Versionsnummer is VARCHAR, so SQL Server converts the integer 23 to the text '23' on
            // insert.
            dbDef.CommandUpdate += "INSERT INTO DBVersion(VersionsNummer) VALUES (23)\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.Name = "ChangesetInformation";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE ChangesetInformation\r\n";
            dbDef.CommandCreate += "(\r\n";
            // The key column has the same name as the table. Both LastChanged counters are bigint,
            // which is 8 bytes, the same width as a SQL Server timestamp value.
            dbDef.CommandCreate += "    ChangesetInformation INT PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "    Jahr INT,\r\n";
            dbDef.CommandCreate += "    PosLastChanged bigint,\r\n";
            dbDef.CommandCreate += "    BelegLastChanged bigint,\r\n";
			dbDef.CommandCreate += "    PositionsCount int\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // UebungsInfo's two flags are NOT NULL but default to 0, so INSERT ... DEFAULT VALUES
            // gives a row with both flags false and the next identity number.
            dbDef.Name = "UebungsInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE UebungsInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  UebungsInfoNr INT IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "  UebungsDatenbank BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "  Dirty BIT NOT NULL DEFAULT 0\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            // Created before StaerkeStueck and SubstanzUmrechnung, because both declare
            // SuchtmittelNr REFERENCES Suchtmittel. A REFERENCES clause without a column list
            // points at the referenced table's primary key, here SuchtmittelNr.
            dbDef.Name = "Suchtmittel";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Suchtmittel\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    SuchtmittelNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Bezeichnung NVARCHAR(100) NOT NULL,\r\n";
            dbDef.CommandCreate += "    EinheitStaerke NVARCHAR(25),\r\n";
            dbDef.CommandCreate += "    Typ TINYINT NOT NULL,\r\n";
            // SG2_Kz, Typ, Einheit and ManuelleAnlage are NOT NULL without a DEFAULT, so every
            // INSERT must give them. The other flags fall back to their defaults: DD_Eigenpflege
            // to 1 and the rest to 0.
            dbDef.CommandCreate += "    SG2_Kz BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Flunitrazepam BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Einheit NVARCHAR(10) NOT NULL,\r\n";
            dbDef.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
            // DatendienstGuid is nullable, so a row can exist with no value in it.
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    DD_Eigenpflege BIT NOT NULL DEFAULT 1,\r\n";
            dbDef.CommandCreate += "    DD_Exportiert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    IstAnbruchZulaessig BIT NOT NULL DEFAULT 0,\r\n";
			// A timestamp (rowversion) column is filled by SQL Server and changes on every insert
			// and every update of the row. An INSERT must not supply it, and a table can have only
			// one. Every LastChanged column below behaves the same way.
			dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.Name = "StaerkeStueck";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE StaerkeStueck\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    StaerkeStueckNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            // The foreign key means no StaerkeStueck row can name a SuchtmittelNr that does not
            // exist. It also blocks deleting a Suchtmittel row that still has StaerkeStueck rows.
            dbDef.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            // "--UPD durch SP" is a T-SQL line comment inside the script. It ends at this
            // fragment's \r\n, so the next columns still take effect. The same holds for the
            // comments on IstAktiv and IstNurAnbruch.
            dbDef.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), --UPD durch SP\r\n";
            dbDef.CommandCreate += "    HatStueckZahl BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    StueckZahl INTEGER,\r\n";
            dbDef.CommandCreate += "    Staerke NVARCHAR(50),\r\n";
            // StaerkeNr is NOT NULL with no DEFAULT, so each INSERT must supply it. HatStueckZahl
            // and the three Ist flags default to 0.
            dbDef.CommandCreate += "    StaerkeNr INTEGER NOT NULL,\r\n";
            // PZN takes at most 8 characters. With the usual ANSI_WARNINGS setting, a longer value
            // makes the INSERT fail instead of being cut.
            dbDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dbDef.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0, --IstZulässig\r\n";
            dbDef.CommandCreate += "    IstNurAnbruch BIT NOT NULL DEFAULT 0, --IstAnbruch\r\n";
            dbDef.CommandCreate += "    IstBestellbar BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    StaerkeDisplay NVARCHAR(100),\r\n";
			dbDef.CommandCreate += "    AltbestandKey INTEGER,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.Name = "SubstanzUmrechnung";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE SubstanzUmrechnung\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    SubstanzUmrechnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    SuchtmittelNr INTEGER NOT NULL REFERENCES Suchtmittel,\r\n";
            dbDef.CommandCreate += "    GesamtBezeichnung NVARCHAR(250), \r\n";
            // DECIMAL(10,3) stores up to 10 digits, 3 of them after the decimal point, so the
            // largest value is 9999999.999 and 2.5 is stored exactly as 2.500. The Menge columns
            // further down use the same type.
            dbDef.CommandCreate += "    Mengeninhalt DECIMAL(10,3),\r\n";
            dbDef.CommandCreate += "    PZN NVARCHAR(8),\r\n";
            dbDef.CommandCreate += "    IstAktiv BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    DatendienstGuid uniqueidentifier,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            // Benutzer comes before Abschluss, Beleg, Position and DokumentZuordnung, which all
            // have columns that reference it.
            dbDef.Name = "Benutzer";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Benutzer\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    BenutzerNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    BenutzerName VARCHAR(20) NOT NULL,\r\n";
            dbDef.CommandCreate += "    Titel NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Nachname NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Vorname NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    Salt NVARCHAR(200),\r\n";
            dbDef.CommandCreate += "    Passwort NVARCHAR(200) NOT NULL,\r\n";
            // The rights flags from IstSuperUser to GeschaeftsPartner are NOT NULL without a
            // DEFAULT, so an INSERT must set each of them. Signieren and istDeaktiviert fall back
            // to 0.
            dbDef.CommandCreate += "    IstSuperUser BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Buchen BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Inventur BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Jahresabschluss BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Suchtmittel BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    GeschaeftsPartner BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Signieren BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    istDeaktiviert BIT NOT NULL DEFAULT 0,\r\n";
            // When an INSERT omits AngelegtAm, it takes getdate(), the server's local date and
            // time at that moment.
            dbDef.CommandCreate += "    AngelegtAm datetime DEFAULT getdate(),\r\n";
            dbDef.CommandCreate += "    LastLoginWithVersion NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    LastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Kunde must exist before Beleg, whose KundeNr references it.
            dbDef.Name = "Kunde";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Kunde\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    KundeNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    KundenNummer NVARCHAR(15),\r\n";
            // CHAR(10) is fixed width, so a shorter SVNr is stored padded with trailing spaces to
            // 10 characters.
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
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            // Lieferant must exist before Beleg, whose LieferantNr references it.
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
            // ManuelleAnlage has no DEFAULT here, unlike the DD_ flags before it, so inserts must
            // supply it.
            dbDef.CommandCreate += "    ManuelleAnlage BIT NOT NULL,\r\n";
			dbDef.CommandCreate += "    UniqueSearchKey nvarchar(50),\r\n";
			dbDef.CommandCreate += "    AltbestandKey INT,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Every column except the key, Lizenz, the import and web-service text columns and
            // LastChanged is NOT NULL with a DEFAULT. So a row inserted with DEFAULT VALUES is
            // complete.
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
            // This LieferantNr has no REFERENCES clause and defaults to 0, a number IDENTITY(1,1)
            // never hands out. The database does not tie it to a Lieferant row.
            dbDef.CommandCreate += "    LieferantNr INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    BemerkungAktiv INTEGER NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    Lizenz NVARCHAR(100),\r\n";
            // The leading -- turns this whole fragment into a comment, so no Signatur column is
            // created. Only the two columns after it exist.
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
			dbDef.CommandCreate += "    DisableAutoRotate INT NOT NULL DEFAULT 0,\r\n";
			// Defaults to -1, unlike the other integer settings in this table, which default to 0.
			dbDef.CommandCreate += "    DRAMEVANMandantId INT NOT NULL DEFAULT -1,\r\n";
			dbDef.CommandCreate += "    AVSTNS nvarchar(50) NOT NULL DEFAULT 'avsprod.world',\r\n";
			dbDef.CommandCreate += "    WawiTyp INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    LastChanged TimeStamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Abschluss comes after Benutzer, because Sig_Erfasser and Sig_Signator reference it.
            // Both may stay NULL, and their dates are kept in separate nullable columns.
            dbDef.Name = "Abschluss";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Abschluss\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    AbschlussNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    DatumStichtag DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    DatumErfassung DATETIME NOT NULL,\r\n";
            // AbschlussNummer and JournalNummer must be given on insert. The range columns
            // JournalNummerVon and JournalNummerBis may be left NULL.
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
			// NVARCHAR(MAX) holds text of up to 2 GB, so there is no length limit to check for
			// these remarks.
			dbDef.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
			dbDef.CommandCreate += "    BemerkungAufgehoben NVARCHAR(MAX),\r\n";
			dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			dbDef.CommandCreate += "    AltbestandKey INT,\r\n";
            dbDef.CommandCreate += "    LastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            // A single nullable bit column with no key, so nothing in the schema limits it to one
            // row.
            dbDef.Name = "AbschlussCheck";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE AbschlussCheck\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "  CanDo BIT\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Comes after Kunde, Lieferant and Benutzer, because KundeNr, LieferantNr and the two
            // Sig_ columns reference them.
            dbDef.Name = "Beleg";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Beleg\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    BelegNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Jahr INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegArt INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegNummer INTEGER NOT NULL,\r\n";
            // Datum and ErfassungsDatum are DATE and keep no time of day. The Sig_ dates are
            // datetime and do keep one.
            dbDef.CommandCreate += "    Datum DATE NOT NULL,\r\n";
            dbDef.CommandCreate += "    RezeptNummer NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    SGVignetteNummer NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    Auftragsnummer NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    LagerAuftragsNummer NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "    KundeNr INTEGER REFERENCES Kunde,\r\n";
            dbDef.CommandCreate += "    LieferantNr INTEGER REFERENCES Lieferant,\r\n";
            dbDef.CommandCreate += "    ErfassungsDatum DATE NOT NULL,\r\n";
            dbDef.CommandCreate += "    IstEBBeleg BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			dbDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			dbDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			dbDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
            // Korrigiert, KorrigiertVon and AnbruchZu point back into Beleg itself, which SQL
            // Server accepts inside the table's own CREATE. Each value must name an existing
            // BelegNr when written, so a link to a row not yet inserted has to stay NULL until
            // that row exists.
            dbDef.CommandCreate += "    Korrigiert INTEGER REFERENCES Beleg,  \r\n";
            dbDef.CommandCreate += "    KorrigiertVon INTEGER REFERENCES Beleg,\r\n";
			dbDef.CommandCreate += "    AnbruchZu INTEGER REFERENCES Beleg,  \r\n";
			dbDef.CommandCreate += "    IstAltbestand BIT NOT NULL DEFAULT 0,\r\n";
			dbDef.CommandCreate += "    AltbestandKey INT,\r\n";
			dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			dbDef.CommandIndex = "";
			// The index entries come right after Beleg, because CREATE INDEX needs its table.
			// INCLUDE puts BelegNr into the index leaf, so a lookup by AnbruchZu that only needs
			// BelegNr is answered from the index alone.
			dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBelegAnbruchZu ON Beleg (AnbruchZu) INCLUDE(BelegNr)\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // The key order is Jahr, then IstEBBeleg, so a search on Jahr alone can seek in this
            // index but a search on IstEBBeleg alone cannot. Datum and BelegNr come along without
            // a lookup into the table.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_EBBeleg ON [dbo].[Beleg] ([Jahr],[IstEBBeleg]) INCLUDE ([BelegNr],[Datum])\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Seeks need IstEBBeleg first, then Sig_Signator, then Jahr. A filter such as
            // IstEBBeleg = 1 with a NULL or specific Sig_Signator in one Jahr reaches BelegNr from
            // the index alone.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_EBBeleg_Signator_Jahr_BelegNr ON [dbo].[Beleg] ([IstEBBeleg],[Sig_Signator],[Jahr]) INCLUDE ([BelegNr])\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keyed on Jahr only. BelegNr and LastChanged sit in the leaf, so the rows of one year
            // and their change stamps can be read without touching the table.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_Jahr_BelegNr_LastChanged ON [dbo].[Beleg] ([Jahr]) INCLUDE ([BelegNr],[LastChanged])\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			dbDef.CommandIndex = "";
			// The primary key already orders rows by BelegNr. This index holds only BelegNr, Jahr
			// and LastChanged, so reading those three across many rows touches fewer pages than
			// the full table.
			dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indBeleg_BelegNr_Jahr_LastChanged ON [dbo].[Beleg] (BelegNr) INCLUDE (Jahr,[LastChanged])\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
            // Comes after Beleg, StaerkeStueck and Benutzer, which it references.
            dbDef.Name = "Position";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Position\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    PositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    JournalNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    BelegNr INTEGER NOT NULL REFERENCES Beleg,\r\n";
            dbDef.CommandCreate += "    PositionsNummer INTEGER NOT NULL,\r\n";
            dbDef.CommandCreate += "    StaerkeStueckNr INTEGER NOT NULL REFERENCES StaerkeStueck,\r\n";
            // Menge must always be given. LagerstandSG3 is declared NULL explicitly and may stay
            // empty.
            dbDef.CommandCreate += "    Menge DECIMAL(10,3) NOT NULL,\r\n";
			dbDef.CommandCreate += "    LagerstandSG3 DECIMAL(10,3) NULL,\r\n";
            dbDef.CommandCreate += "    AbgabeStueck INTEGER,\r\n";
            dbDef.CommandCreate += "    StueckVoll INTEGER,\r\n";
            dbDef.CommandCreate += "    Bemerkung NVARCHAR(MAX),\r\n";
            // Storniert is NOT NULL without a DEFAULT, so every insert must state it. ReorgFlag
            // falls back to 0.
            dbDef.CommandCreate += "    Storniert BIT NOT NULL,\r\n";
            dbDef.CommandCreate += "    Sig_Erfasser INTEGER REFERENCES Benutzer,\r\n";
			dbDef.CommandCreate += "    Sig_Signator INTEGER REFERENCES Benutzer,\r\n";
			dbDef.CommandCreate += "    Sig_Erfasser_Datum datetime,\r\n";
			dbDef.CommandCreate += "    Sig_Signator_Datum datetime,\r\n";
			// AnbruchZu refers to another Position row of the same table, under the same rule as
			// the Beleg self links: the target must exist when the value is written.
			dbDef.CommandCreate += "    AnbruchZu INTEGER REFERENCES Position,\r\n";
			dbDef.CommandCreate += "    AltbestandKey INTEGER,\r\n";
			dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "    LastChanged TIMESTAMP\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keyed on BelegNr then PositionNr, so the positions of one Beleg can be read from
            // this index already ordered by PositionNr.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_BelegNr ON [dbo].[Position] ([BelegNr], PositionNr)\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // StaerkeStueckNr, BelegNr and Menge are all key columns. A query filtering on
            // StaerkeStueckNr that reads only BelegNr and Menge is served from the index without
            // reading Position rows.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_Lagerstand ON [dbo].[Position] ([StaerkeStueckNr], [BelegNr], [Menge])\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keyed on BelegNr then LastChanged, so the change stamps of one Beleg's positions can
            // be compared without reading the wide rows.
            dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_LastChanged ON [dbo].[Position] (BelegNr, LastChanged)\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
			// A plain key on JournalNummer for lookups by journal number, which is not unique in
			// the schema.
			dbDef.CommandIndex += "CREATE NONCLUSTERED INDEX indPosition_JournalNummer ON [dbo].[Position] (JournalNummer)\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            // BelegConf needs Beleg to exist. Its BelegNr is nullable, so a row may be stored
            // without a linked Beleg.
            dbDef.Name = "BelegConf";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE BelegConf\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "	BelegConfNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "	BelegNr INT REFERENCES Beleg, \r\n";
            dbDef.CommandCreate += "	\r\n";
            // BuchungsDatum takes getdate() and ConfStatus takes 0 when an INSERT omits them.
            dbDef.CommandCreate += "	BuchungsDatum datetime NOT NULL default getdate(),\r\n";
            dbDef.CommandCreate += "	ConfDatum datetime,\r\n";
            dbDef.CommandCreate += "	ConfStatus INT NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "	CustomerId NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "	DeliveryNumber NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "	WarehouseJobNumber NVARCHAR(20),\r\n";
            dbDef.CommandCreate += "	AllPositionsOk BIT,\r\n";
			// UploadSystemId has the bigint type of UploadSystem's key but no REFERENCES clause,
			// so the link is not checked by the database. UploadSystem is created further down.
			dbDef.CommandCreate += "	UploadSystemId bigint,\r\n";
			dbDef.CommandCreate += "	UploadTries int,\r\n";
			dbDef.CommandCreate += "	FirstTry datetime,\r\n";
			dbDef.CommandCreate += "	LastTry datetime,\r\n";
            dbDef.CommandCreate += "	LastChanged timestamp\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
            
            dbDef = new DBDefinition();
            // BelegOrigPosition and BelegConfPosition have the same column layout, and both hang
            // off BelegConf, which therefore has to be created first.
            dbDef.Name = "BelegOrigPosition";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE BelegOrigPosition\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "	BelegOrigPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            dbDef.CommandCreate += "	\r\n";
            dbDef.CommandCreate += "	OrigPosNr INT,\r\n";
            dbDef.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            dbDef.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.Name = "BelegConfPosition";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE BelegConfPosition\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "	BelegConfPositionNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "	BelegConfNr INT REFERENCES BelegConf,\r\n";
            dbDef.CommandCreate += "	\r\n";
            dbDef.CommandCreate += "	OrigPosNr INT,\r\n";
            dbDef.CommandCreate += "	PZN NVARCHAR(8),\r\n";
            dbDef.CommandCreate += "	Menge decimal(10,3) NOT NULL,\r\n";
            dbDef.CommandCreate += "	Bezeichnung NVARCHAR(250)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Protokoll must exist before DokumentZuordnung, whose ProtokollNr references it.
            dbDef.Name = "Protokoll";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE Protokoll\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "    ProtokollNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
            dbDef.CommandCreate += "    Zeitpunkt DATETIME NOT NULL,\r\n";
            dbDef.CommandCreate += "    Detailtext NVARCHAR(MAX),\r\n";
            dbDef.CommandCreate += "    Node NVARCHAR(16),\r\n";
            dbDef.CommandCreate += "    BenutzerName NVARCHAR(50),\r\n";
            dbDef.CommandCreate += "    ErstesOffenesJahr INT,\r\n";
            dbDef.CommandCreate += "    Buchungsjahr INT,\r\n";
            dbDef.CommandCreate += "    MaxPositionNrOffenesJahr INT,\r\n";
            dbDef.CommandCreate += "    MaxPositionNrBuchungsJahr INT,\r\n";
            dbDef.CommandCreate += "    MaxJournalNummerOffenesJahr INT,\r\n";
            dbDef.CommandCreate += "    MaxJournalNummerBuchungsJahr INT,\r\n";
            dbDef.CommandCreate += "    Typ INTEGER\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// DokumentZuordnung references Beleg, Protokoll, Abschluss and Benutzer, all created
			// above. Each link is nullable, so a row may point at any subset of them. IstQueue has
			// no default and must be given.
			dbDef.Name = "DokumentZuordnung";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE DokumentZuordnung\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "    DokumentZuordnungNr INTEGER IDENTITY(1,1) PRIMARY KEY,\r\n";
			dbDef.CommandCreate += "    IstQueue BIT NOT NULL,\r\n";
			dbDef.CommandCreate += "    ReorgFlag BIT NOT NULL DEFAULT 0,\r\n";
			dbDef.CommandCreate += "    BelegNr INT REFERENCES Beleg,\r\n";
			dbDef.CommandCreate += "    ProtokollNr INT REFERENCES Protokoll, \r\n";
			dbDef.CommandCreate += "    AbschlussNr INT REFERENCES Abschluss,\r\n";
            dbDef.CommandCreate += "    BenutzerNr INT REFERENCES Benutzer\r\n";
			dbDef.CommandCreate += ")\r\n";
			lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Must precede Dokument, whose DokumentDBInfoNr references it. DBGuid and Name are
            // required, and DBVersion defaults to 100 when omitted.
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
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Comes after DokumentZuordnung and DokumentDBInfo, which it references with NOT NULL
            // columns, so every Dokument row belongs to one of each.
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
			// The leading -- makes this fragment a comment, so no Daten column exists. A Dokument
			// row holds no bytes itself, only the numbers in DokumentDBInfoNr and DokumentdatenId.
			dbDef.CommandCreate += "    --Daten VARBINARY(MAX) NOT NULL,\r\n";
            dbDef.CommandCreate += "    DokumentDBInfoNr INT NOT NULL REFERENCES DokumentDBInfo,\r\n";
            dbDef.CommandCreate += "    DokumentdatenId INT NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            dbDef.CommandIndex = "";
            // Keyed on DokumentZuordnungNr then DokumentNr, both ascending, so the documents of
            // one Zuordnung come out in DokumentNr order.
            dbDef.CommandIndex += "CREATE INDEX indDokument_DokumentZuordnung ON Dokument\r\n";
            dbDef.CommandIndex += "(\r\n";
            dbDef.CommandIndex += "  DokumentZuordnungNr ASC,\r\n";
            dbDef.CommandIndex += "  DokumentNr ASC\r\n";
            dbDef.CommandIndex += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Three varbinary(max) columns can each hold up to 2 GB per row. QueueId and
            // ClientAliveSystemId carry no REFERENCES clause, so they are not checked against
            // other tables.
            dbDef.Name = "TemporaryScan";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE TemporaryScan\r\n";
            dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	TemporaryScanId int identity(1,1) PRIMARY KEY,\r\n";
			dbDef.CommandCreate += "	SortOrderId int,\r\n";
			dbDef.CommandCreate += "	QueueId int,\r\n";
			dbDef.CommandCreate += "	ClientAliveSystemId bigint,\r\n";
			dbDef.CommandCreate += "	Typ nvarchar(10),\r\n";
			dbDef.CommandCreate += "	SVNr nvarchar(50),\r\n";
			dbDef.CommandCreate += "	RezeptNr nvarchar(50),\r\n";
			dbDef.CommandCreate += "	SGVignetteNr nvarchar(50),\r\n";
			dbDef.CommandCreate += "	NAR nvarchar(50),\r\n";
			dbDef.CommandCreate += "	HERNAR nvarchar(50),\r\n";
			dbDef.CommandCreate += "	Rotation int NOT NULL DEFAULT 0,\r\n";
			dbDef.CommandCreate += "	LastChanged timestamp,\r\n";
			dbDef.CommandCreate += "	ImageBytes varbinary(max),\r\n";
			dbDef.CommandCreate += "	ImageBytesLowRes varbinary(max),\r\n";
			dbDef.CommandCreate += "	ImageBytesHighRes varbinary(max),\r\n";
			dbDef.CommandCreate += ")\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// The key column has the table's name. Changeset is bigint, the same 8-byte width as a
			// timestamp value.
			dbDef.Name = "TemporaryScanChangeset";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE TemporaryScanChangeset\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	TemporaryScanChangeset int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbDef.CommandCreate += "	Changeset bigint,\r\n";
			dbDef.CommandCreate += "	Zeilen int\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			// One nullable int column and no key, so the table can hold any number of rows,
			// including none.
			dbDef.Name = "TemporaryCheckDisable";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE TemporaryCheckDisable\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	Value int\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			dbDef.Name = "TempLockTable(Id";
			dbDef.CommandCreate = "";
			// Defined in a single statement with one nullable INT column and no key.
			dbDef.CommandCreate += "CREATE TABLE TempLockTable(Id INT)\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// Rueckgaengig starts at 0 and Datum at getdate() when an INSERT leaves them out.
			// Beschreibung is optional.
			dbDef.Name = "UmbuchungTransaction";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE UmbuchungTransaction\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	UmbuchungTransactionId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			dbDef.CommandCreate += "	Beschreibung nvarchar(255),\r\n";
			dbDef.CommandCreate += "	Rueckgaengig bit NOT NULL DEFAULT 0,\r\n";
			dbDef.CommandCreate += "	Datum datetime NOT NULL DEFAULT getdate()\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			// TransId is NOT NULL but has no REFERENCES clause, so the database does not check it
			// against UmbuchungTransaction. The same holds for the other Umbuchung tables below.
			dbDef.Name = "PosUmbuchungen";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE PosUmbuchungen\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			dbDef.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	PositionNr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	IstEBBeleg bit NOT NULL,\r\n";
			dbDef.CommandCreate += "	Menge decimal(10,3),\r\n";
			dbDef.CommandCreate += "	TransId int NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			// Old and new SuchtmittelId and StaerkeStueckNr values are required. The position
			// numbers and quantities on both sides may be NULL.
			dbDef.Name = "PosUmbuchungenEB";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE PosUmbuchungenEB\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	PosUmbuchungenEBId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			dbDef.CommandCreate += "	BelegNr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	Jahr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	SumMenge decimal(10,3),\r\n";
			dbDef.CommandCreate += "	OldPosNr int,\r\n";
			dbDef.CommandCreate += "	OldMenge decimal(10,3),\r\n";
			dbDef.CommandCreate += "	NewPosNr int,\r\n";
			dbDef.CommandCreate += "	NewMenge decimal(10,3),\r\n";
			dbDef.CommandCreate += "	OldSuchtmittelId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	NewSuchtmittelId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	OldStaerkeStueckNr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	NewStaerkeStueckNr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	TransId int NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			// XMLInformation is nvarchar(max), so the stored text has no practical size limit. Its
			// version column is optional.
			dbDef.Name = "UmbuchungOrigData";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE UmbuchungOrigData\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	UmbuchungOrigDataId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			dbDef.CommandCreate += "	DataType int NOT NULL,\r\n";
			dbDef.CommandCreate += "	OldId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	TransId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	XMLInformationDDVersion int,\r\n";
			dbDef.CommandCreate += "	XMLInformation nvarchar(max)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			// Records a supplier change per BelegNr. All four id columns must be given, with no
			// foreign keys enforced.
			dbDef.Name = "PosUmbuchungenLieferant";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE PosUmbuchungenLieferant\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	PosUmbuchungId int PRIMARY KEY IDENTITY(1,1) NOT NULL,\r\n";
			dbDef.CommandCreate += "	OldLieferantId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	NewLieferantId int NOT NULL,\r\n";
			dbDef.CommandCreate += "	BelegNr int NOT NULL,\r\n";
			dbDef.CommandCreate += "	TransId int NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
			// PZN holds up to 7 and EAN up to 13 characters, and both are required. Declaring the
			// timestamp NOT NULL changes nothing, since SQL Server always fills it.
			dbDef.Name = "PZNBarcode";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE PZNBarcode\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	PZNBarcodeId int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbDef.CommandCreate += "	PZN nvarchar(7) NOT NULL,\r\n";
			dbDef.CommandCreate += "	EAN nvarchar(13) NOT NULL,\r\n";
			dbDef.CommandCreate += "	LastChanged timestamp NOT NULL\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

            dbDef = new DBDefinition();
            // Einspieldatum defaults to getdate(). Typ, Datum, Quelle and Success have no default
            // and must be supplied.
            dbDef.Name = "DatendienstInfo";
            dbDef.CommandCreate = "";
            dbDef.CommandCreate += "CREATE TABLE DatendienstInfo\r\n";
            dbDef.CommandCreate += "(\r\n";
            dbDef.CommandCreate += "	DatendienstInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
            dbDef.CommandCreate += "	Typ int NOT NULL,\r\n";
            dbDef.CommandCreate += "	Datum datetime NOT NULL,\r\n";
            dbDef.CommandCreate += "	Dateiversion nvarchar(10),\r\n";
            dbDef.CommandCreate += "	Einspieldatum datetime NOT NULL DEFAULT getdate(),\r\n";
            dbDef.CommandCreate += "	Quelle int NOT NULL,\r\n";
            dbDef.CommandCreate += "	Success bit NOT NULL,\r\n";
            dbDef.CommandCreate += "	Status nvarchar(100)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// ThreadStart and ThreadLastAlive are required on every insert. DeleteFlag starts at
			// 0.
			dbDef.Name = "UploadSystem";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE UploadSystem\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	UploadSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			dbDef.CommandCreate += "	ThreadStart datetime NOT NULL,\r\n";
			dbDef.CommandCreate += "	ThreadLastAlive datetime NOT NULL,\r\n";
			dbDef.CommandCreate += "	ThreadId nvarchar(50),\r\n";
			dbDef.CommandCreate += "	Node nvarchar(25),\r\n";
			dbDef.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0\r\n";
			dbDef.CommandCreate += ")\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// Same shape as UploadSystem, plus a Scan flag. TemporaryScan.ClientAliveSystemId uses
			// its bigint key type.
			dbDef.Name = "ClientAliveSystem";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE ClientAliveSystem\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	ClientAliveSystemId bigint PRIMARY KEY IDENTITY(1,1),\r\n";
			dbDef.CommandCreate += "	ClientStart datetime NOT NULL,\r\n";
			dbDef.CommandCreate += "	ClientLastAlive datetime NOT NULL,\r\n";
			dbDef.CommandCreate += "	ClientName nvarchar(50),\r\n";
			dbDef.CommandCreate += "	Node nvarchar(25),\r\n";
            dbDef.CommandCreate += "	DeleteFlag bit NOT NULL DEFAULT 0,\r\n";
            dbDef.CommandCreate += "	Scan bit NOT NULL DEFAULT 0,\r\n";
			dbDef.CommandCreate += ")\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// Typ is CHAR(1), so exactly one character is stored. FileSize is bigint, which covers
			// file sizes above 2 GB.
			dbDef.Name = "UpdateInfo";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE UpdateInfo\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	UpdateInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbDef.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
			dbDef.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
			dbDef.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
			dbDef.CommandCreate += "	FileId nvarchar(50) NOT NULL,\r\n";
			dbDef.CommandCreate += "	FileInfoVersion nvarchar(50)\r\n";
			dbDef.CommandCreate += ")\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// UserId has no REFERENCES clause and may be NULL. LastLoginTime is required.
			dbDef.Name = "LoginInfo";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE LoginInfo\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	LoginInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbDef.CommandCreate += "	UserId int,\r\n";
			dbDef.CommandCreate += "	LastLoginTime datetime NOT NULL\r\n";
			dbDef.CommandCreate += ")\r\n";
			lstCreates.Add(dbDef);

			dbDef = new DBDefinition();
			// The last entry. No REFERENCES clause anywhere in the list names this table, so its
			// place at the end does not matter for the other tables.
			dbDef.Name = "DownloadInfo";
			dbDef.CommandCreate = "";
			dbDef.CommandCreate += "CREATE TABLE DownloadInfo\r\n";
			dbDef.CommandCreate += "(\r\n";
			dbDef.CommandCreate += "	DownloadInfoId int PRIMARY KEY IDENTITY(1,1),\r\n";
			dbDef.CommandCreate += "	Typ char(1) NOT NULL,\r\n";
			dbDef.CommandCreate += "	FileSize bigint NOT NULL,\r\n";
			dbDef.CommandCreate += "	LastModifiedDate datetime NOT NULL,\r\n";
			dbDef.CommandCreate += "	CheckedTime datetime NOT NULL,\r\n";
			dbDef.CommandCreate += "	ResultText nvarchar(255)\r\n";
            dbDef.CommandCreate += ")\r\n";
            lstCreates.Add(dbDef);
        }
    }
}
