/*
 * Holds one row of the `eRezSGLog` table and loads it from a `SqlDataReader` via the `DALH`
 * helpers. `GetLastWithXPS` fetches the newest row for an eRezId that has XPS data, either on its
 * own connection or on a caller's connection and transaction. Status is a single character from
 * two groups of codes (retrieval and report). `GetStatusUI` turns it into display text, and
 * `GetForLog` packs the row into one log line.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;

namespace SuchtmittelnachweisService.DAL
{
  public class DeRezSGLog
  {
    /// <summary>
    /// Status codes are stored as one character; the `ABRUF_` set and the `MELDUNG_` set share the
    /// same `Status` field.
    /// </summary>
    public const char Status_ABRUF_EINGELOEST = 'E';
    public const char Status_ABRUF_INBESTELLUNG = 'I';
    public const char Status_ABRUF_OFFEN = 'O';
    public const char Status_ABRUF_ABGELAUFEN = 'X';
    public const char Status_ABRUF_STORNIERT = 'S';
    public const char Status_MELDUNG_ABGABE = 'A';
    public const char Status_MELDUNG_AENDERN = 'C';
    public const char Status_MELDUNG_STORNO = 'D';
    public const char Status_MELDUNG_ANDERE = 'M';

    public string eRezId { get; set; }
    public DateTime At { get; set; }
    public byte[] XPSData { get; set; }
    public int eRezSGLogId { get; set; }
    public DateTime? Ausstellung { get; set; }
    public char Status { get; set; }
    public int LogVersion { get; set; }
    public char eRezTyp { get; set; }
    public int? MaxAbgabeId { get; set; }
    public int? MaxGesamtAbgabeId { get; set; }
    public bool? IBFlag { get; set; }
    public bool? TeilFlag { get; set; }

    public static DeRezSGLog Get(SqlDataReader dr)
    {
      DeRezSGLog l = new DeRezSGLog();

      l.eRezSGLogId = DALH.GetValueLeerstring<int>(dr, "eRezSGLogId");
      l.eRezId = DALH.GetValueLeerstring<String>(dr, "eRezId");
      l.At = DALH.GetValueLeerstring<DateTime>(dr, "At");
      // Only the first character is kept, so an empty string returned here would throw on `[0]`;
      // the same holds for `eRezTyp`.
      l.Status = DALH.GetValueLeerstring<String>(dr, "Status")[0];
      l.Ausstellung = DALH.GetValueLeerstring<DateTime?>(dr, "Ausstellung");
      l.LogVersion = DALH.GetValue<int>(dr, "LogVersion");
      l.eRezTyp = DALH.GetValueLeerstring<String>(dr, "eRezTyp")[0];
      l.MaxAbgabeId = DALH.GetValue<int?>(dr, "MaxAbgabeId");
      l.MaxGesamtAbgabeId = DALH.GetValue<int?>(dr, "MaxGesamtAbgabeId");
      l.XPSData = DALH.GetValueLeerstring<byte[]>(dr, "XPSData");
      // The flags are read only when the result set has these columns, so readers from queries
      // without them still work, and the flags stay null.
      if (DALH.HasColumn(dr, "IBFlag")) l.IBFlag = DALH.GetValue<bool?>(dr, "IBFlag");
      if (DALH.HasColumn(dr, "TeilFlag")) l.TeilFlag = DALH.GetValue<bool?>(dr, "TeilFlag");

      return l;
    }

    public bool XPSVorhanden
    {
      // False for both null and zero-length data.
      get { return XPSData != null && XPSData.Length > 0; }
    }
    public bool StatusFuerBuchungsvorschlag
    {
      // True only for the Abgabe ('A') and Änderung ('C') report codes.
      get { return Status == Status_MELDUNG_ABGABE || Status == Status_MELDUNG_AENDERN; }
    }

    public static DeRezSGLog GetLastWithXPS(string eRezId, string ConnStr)
    {
      // The connection is disposed once the inner overload returns, so the row is fully read into
      // the object before it closes.
      using (SqlConnection cn = new SqlConnection(ConnStr))
      {
        cn.Open();
        return GetLastWithXPS(cn, null, eRezId);
      }
    }

    /// <summary>
    /// With `st` null the command runs outside a transaction; a non-null `st` must belong to `cn`.
    /// </summary>
    public static DeRezSGLog GetLastWithXPS(SqlConnection cn, SqlTransaction st, string eRezId)
    {
      using (SqlCommand cmd = new SqlCommand())
      {
        cmd.Connection = cn;
        cmd.Transaction = st;
        cmd.Parameters.Add("@eRezId", SqlDbType.NVarChar, 12).Value = eRezId;

        // Forces the `eRezSGLog_Id` index and orders by `At` descending, so `TOP 1` is the latest
        // entry carrying XPS data.
        cmd.CommandText =
                 @"SELECT TOP 1 * " +
                 @"FROM eRezSGLog with(index(eRezSGLog_Id)) " +
                 @"WHERE eRezId = @eRezId " +
                 @"AND XPSData IS NOT NULL " +
                 @"ORDER BY At DESC";

        using (SqlDataReader dr = cmd.ExecuteReader())
        {
          // Returns on the first row; when no row matches, control falls through to return null.
          while (dr.Read())
          {
            return Get(dr);
          }
        }
      }

      return null;
    }

    public string GetStatusUI()
    {
      // Storno ('D') shares the text "Änderung", and Offen/Abgelaufen share "In Bestellung". Any
      // other character yields "Status unbek.".
      if (Status == DeRezSGLog.Status_MELDUNG_ABGABE) return "Abgabe";
      if (Status == DeRezSGLog.Status_MELDUNG_AENDERN) return "Änderung";
      if (Status == DeRezSGLog.Status_MELDUNG_STORNO) return "Änderung";
      if (Status == DeRezSGLog.Status_MELDUNG_ANDERE) return "Unbekannt";

      if (Status == DeRezSGLog.Status_ABRUF_EINGELOEST) return "Eingelöst";
      if (Status == DeRezSGLog.Status_ABRUF_INBESTELLUNG) return "In Bestellung";
      if (Status == DeRezSGLog.Status_ABRUF_OFFEN) return "In Bestellung";
      if (Status == DeRezSGLog.Status_ABRUF_ABGELAUFEN) return "In Bestellung";
      if (Status == DeRezSGLog.Status_ABRUF_STORNIERT) return "Storniert";
      return "Status unbek.";
    }

    internal string GetForLog()
    {
      // Produces e.g. "ID_5 V2 <eRezId> <At> E Eingelöst IB: … Teil: …". `At` uses the current
      // culture's default format.
      return "ID_" + eRezSGLogId.ToString() + " V" + LogVersion.ToString() + " " + eRezId + " " + At.ToString() + " " + Status.ToString() + " " + GetStatusUI() + " IB: " + DALH.ToJN(IBFlag) + " Teil: " + DALH.ToJN(TeilFlag);
    }
  }
}
