using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;

namespace DAL.ViewKlassen {
  public class DBelegNummer {



    public int BelegNr { get; set; }
    public int Jahr { get; set; }
    public DateTime Datum { get; set; }
    public string Rezeptnummer { get; set; }
    public string Vignettenummer { get; set; }
    public string AuftragsNummer { get; set; }
    public string LagerAuftragsNummer { get; set; }

    public long LastChanged { get; set; }
  }


  /// <summary>
  /// Each flag is nullable, giving three states: true, false, and null when not set.
  /// </summary>
  public class DInventurpruefungsErgebnis{
    public bool? CanDo { get; set; }

    public bool? DBLeer { get; set; }
    public bool? JahrAbgeschlossen { get; set; }
    public bool? NegativerBestand { get; set; }
    public bool? UnsignierteBelege { get; set; }


    public string Anmerkung { get; set; }
    public string Status { get; set; }

    public Brush AnmerkungColor { get; set; }
    public Brush StatusColor { get; set; }

  }


  /// <summary>
  /// Same layout as DInventurpruefungsErgebnis, plus six numbered checks and two internal year
  /// flags. All are nullable.
  /// </summary>
  public class DAbschlusspruefungsErgebnis  {
    public bool? CanDo { get; set; }

    public bool? Check_1_NAD_g_NULL { get; set; }
    public bool? Check_2_Heute_k_NAD { get; set; }
    public bool? Check_3_Heute_gl_NAD { get; set; }
    public bool? Check_4_Heute_g_NAD { get; set; }
    public bool? Check_5_neg_Bestand { get; set; }
    public bool? Check_6_unsig_Belege { get; set; }


    public string Anmerkung { get; set; }
    public string Status { get; set; }

    public Brush AnmerkungColor { get; set; }
    public Brush StatusColor { get; set; }

    public bool? Check_intern_LetztesJahrNichtAbgeschlossen { get; set; }
    public bool? Check_intern_AktuellesJahrAbgeschlossen { get; set; }
  }





  public class VWLagerstand {

    public int SuchtmittelNr { get; set; }
    public int StaerkeStueckNr { get; set; }
    public decimal Anzahl { get; set; }
    /// <summary>
    /// Not nullable, so an unset value reads as DateTime.MinValue.
    /// </summary>
    public DateTime LastOrder { get; set; }

    public string Bezeichnung { get; set; }

    public string GesamtBezeichnung { get; set; }

    public string Staerke { get; set; }
    public string StaerkeDisplay { get; set; }
    public int StueckZahlPkg { get; set; }

    public byte Typ { get; set; }
  }


  /// <summary>
  /// Klasse für das Journal
  /// </summary>
  public class VWJournal : VWJournalMinimal, INotifyPropertyChanged {

// ReSharper disable once IdentifierTypo
    public List<string> GroupHeaders { get; set; }



    //Dokumentation:
    //https://docs.microsoft.com/en-us/dotnet/api/system.componentmodel.propertychangedeventargs.propertyname?view=netframework-4.7.2#remarks
    //https://docs.microsoft.com/de-de/dotnet/api/system.componentmodel.inotifypropertychanged.propertychanged?view=netframework-4.7.2

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once NotAccessedField.Global
    public int JournalNr { get; set; }
    public int JournalNummerSort { get; set; }
    /// <summary>
    /// Computed from Datum on every read. It has no setter and no stored value.
    /// </summary>
    public string DatumFormatted { get { return Datum.ToDateString(); } } //Wird beim Serverzugriff ignoriert 
    public int? AbgabeStueck { get; set; }
    public int? StueckVoll { get; set; }
    public decimal? LagerstandSG3 { get; set; }
    public string TeilMenge { get; set; }
    public string EinheitTM { get; set; }
    public int Jahr { get; set; }

    public int PositionNr { get; set; }

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once NotAccessedField.Global
    public int BelegNr { get; set; }
    public string Erfasser { get; set; }
    public string Signator { get; set; }

    /// <summary>
    /// Korrigiert and KorrigiertVon hold numbers, and KorrigiertRef and KorrigiertVonRef hold
    /// objects. Nothing here keeps the two pairs in step.
    /// </summary>
    public int? Korrigiert { get; set; }
    public int? KorrigiertVon { get; set; }

    public string KorrigiertS { get; set; }
    public string KorrigiertVonS { get; set; }
    public string KorrigiertSSort { get; set; }
    public string KorrigiertVonSSort { get; set; }

    /// <summary>
    /// Two entries that reference each other form a cycle, so recursive walks over these references
    /// need a stop condition.
    /// </summary>
    public VWJournal KorrigiertRef { get; set; }
    public VWJournal KorrigiertVonRef { get; set; }

    public string RezeptNummer { get; set; }
    public string SGVignetteNummer { get; set; }

    public bool IsGestohlenChecked { get; set; }
    public bool IsGestohlen { get; set; }

    public string HCStatus { get; set; }

    public int HCStatusInt { get; set; }

    public int BelegConfNr { get; set; }

    public Brush Background { get; set; }

    public string Bemerkung { get; set; }
    public string BemerkungAufgehoben { get; set; }

    public string MengeGZ { get; set; }
    public string MengeKomma { get; set; }

    public bool HatDokument { get; set; }
    public string HatDokumentText { get; set; }

    /// <summary>
    /// Löst ein Event aus, um PL-Trigger neu rendern zu lassen 
    /// Früher wurden die PL-Trigger über die Inventur-Einsicht aktualisiert
    /// </summary>
    public void HCStatusChanged() {
      // The HCStatus setter raises nothing itself, so call this after changing it. No other
      // property in this class raises a notification, so bound views do not see changes to them.
      RaisePropertyChanged("HCStatus");
    }


    //Events: https://docs.microsoft.com/de-de/dotnet/api/system.componentmodel.propertychangedeventhandler?view=netframework-4.8
    //About Events: https://docs.microsoft.com/de-de/dotnet/standard/events/
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Löst ein Event aus, um PL-Trigger neu rendern zu lassen 
    /// Event wird ausgelöst, wenn (in DVWInventur) der Entrag in der Liste abgehakt wird.
    /// Bisher: Das anhaken des Items änderte nur IsGestohlenChecked, die PL-Trigger
    /// </summary>
    protected void RaisePropertyChanged(string propertyName) {
      // The handler is read once, so an unsubscribe between the check and the call cannot cause a
      // null reference.
      var handler = PropertyChanged;
      handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    public bool Status { get; set; }

    public Brush ForegroundBrush { get; set; }

    /// <summary>
    /// Collapsed only when both texts are null, empty or whitespace.
    /// </summary>
    public Visibility BemerkungenEmpty {
      get {
        if(string.IsNullOrWhiteSpace(Bemerkung) && string.IsNullOrWhiteSpace(BemerkungAufgehoben))
          return Visibility.Collapsed;
        else
          return Visibility.Visible;
      }
    }

    public string Bemerkungen {
      get {
        // Only CR and LF are trimmed, not spaces. A null concatenates as empty. Example: Bemerkung
        // "a" and a null BemerkungAufgehoben give "a\r\n", which trims to "a". Both null give "".
        var res = (Bemerkung + "\r\n" + BemerkungAufgehoben).Trim('\r', '\n');
        return res;
      }
    }


    public bool IstAnbruchZulaessig { get; set; }

    public bool IstBestellbar { get; set; }
    
    public bool IstDokuZeile { get; set; }
  }



  public class VWJournalMinimal {
    public bool IsSuchtmittelkontoDummy { get; set; }

    public int JournalNummer { get; set; }

    public DateTime Datum { get; set; }

    public int BelegArt { get; set; }


    /// <summary>
    /// Belegart im Klartext
    /// (Kann auch nur temporär genutzt werden)
    /// </summary>
    public string BelegTextSort { get; set; }

    /// <summary>
    /// Belegart im Klartext
    /// (Kann auch nur temporär genutzt werden)
    /// </summary>
    public string BelegText { get; set; }
    /// <summary>
    /// Gewünschter Endverbraucher (Nachname, Vorname) 
    /// </summary>
    public string GPName { get; set; }

    //Damit in TM-Abgabe, IHK, PL die Suche in der KundenNummer auch funktioniert, hier zusätzlich noch ein Hilfsfeld, wo diese Werte bereits zusammengeschlutzter sind
    public string GPNameSearchField { get; set; }


    //Damit in TM-Abgabe, IHK, PL die Suche in der KundenNummer auch funktioniert, hier zusätzlich noch ein Hilfsfeld, wo diese Werte bereits zusammengeschlutzter sind
    public string GPNameWithSVNr_KNr {
      get {
        // SVNr wins over KundenNummer, and whitespace-only values are skipped. Example: GPName "N"
        // with SVNr " 1234 " gives "N (1234)". A null GPName gives " (1234)" with a leading space.
        if(!String.IsNullOrEmpty(SVNr) && SVNr.Trim() != "")
          return GPName + " (" + SVNr.Trim() + ")";
        if(!String.IsNullOrEmpty(KundenNummer) && KundenNummer.Trim() != "")
          return GPName + " (" + KundenNummer.Trim() + ")";
        return GPName;
      }
    }


    /// <summary>
    /// Sozialversicherungsnummer
    /// </summary>
    public string SVNr { get; set; }


    /// <summary>
    /// Kundennummer (wird noch nirgends ausgewertet)
    /// </summary>
    public string KundenNummer { get; set; }


    /// <summary>
    /// Menge in StueckZahlPkg
    /// </summary>
    public decimal Menge { get; set; }
    public string Einheit { get; set; }

    /// <summary>
    /// Bezeichnung, wie sie in der TM-Liste angezeigt wird
    /// z.B. Morphin 30.0 mg
    /// </summary>
    public string GesamtBezeichnung { get; set; }


    /// <summary>
    /// Bezeichnung, die zu der Stärke gehört, die eingegeben wurde (z.B. Oramorph MSR)
    /// </summary>
    public string Bezeichnung { get; set; }

    public string Staerke { get; set; }

    /// <summary>
    /// Rezeptnummer
    /// (Wurde früher ausgewertet, wird nicht mehr verwendet, weil im Journal stehen keine Abgaben mehrr)
    /// </summary>
    public int BelegNummer { get; set; }
    public int StaerkeStueckNr { get; set; }
    public int StaerkeNr { get; set; }
    public int SuchtmittelNr { get; set; }
    public int StueckZahlPkg { get; set; }

    public int Typ { get; set; }

    public string BelegArtText { get; set; }

  }
}
