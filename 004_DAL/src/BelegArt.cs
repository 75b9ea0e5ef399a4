namespace DAL {
  /// <summary>
  /// Numbers are not contiguous. 6 to 8 and 14 to 100 have no member, so a cast from those values
  /// yields an unnamed value.
  /// </summary>
  public enum BelegArt {
    LieferantenBeleg = 0,
    KundenBeleg = 1,
    Anbruch = 2,
    KorrekturLieferantenBeleg = 3,
    KorrekturKundenBeleg = 4,
    KorrekturAnbruch = 5,

    ErsterfassungsBeleg = 9,
    EntsorgungsBeleg = 10,

    KorrekturBeleg = 11,
    KorrekturEntsorgungsBeleg = 12,
    KorrekturErsterfassungsBeleg = 13,

    Inventur = 101,
    Jahresabschluss = 102,

    /// <summary>
    /// Each _EXT value is its base value plus 300: 101 becomes 401 and 102 becomes 402.
    /// </summary>
    Inventur_EXT = 401,
    Jahresabschluss_EXT = 402,


    //Wurde bislang in der Datenbank nicht gespeichert
    //Pseudo für Jahresabschluss aufheben:
    // ABGABE/BESTELLUNG:=NULL
    // KORREKTUR_BELEG:=NULL
    // AD: ITEMNO = 0
    // KORREKTUR_REFERENZ := NULL
    PSEUDO_AbschlussAufheben = 500,


    //Wurde bislang in der Datenbank nicht gespeichert
    //Pseudo für Korrekturbelege.
    //ITEMNO ist in den Korrekturbelegen auf 0 gesetzt, HCRemark wird ISTINSPECTED=HCRemark gesetzt,
    //Korrektur_Ref,Korrektur_Von werden ebenfalls auf die Belegnr abgesetzt. 
    //Einzig der erste Beleg hat die Nr der Korrektur-Referenz (als normaler Korrektur-Beleg) 
    PSEUDO_KorrekturBelegMitReferenz = 501,



    //Wurde bislang in der Datenbank nicht gespeichert
    //Pseudo für Belegerfasser wurde verschoben
    //-> Pseudo für Korrekturbelege.
    PSEUDO_Benutzer = 502,
  }
}
