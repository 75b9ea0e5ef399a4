/*
 * Declares two byte-backed enums, AbschlussStatus starting at 0 and AbschlussTyp starting at 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace DAL {
  public enum AbschlussStatus : byte {
    Offen = 0,
    Abgeschlossen = 1,
  }

  public enum AbschlussTyp : byte {
    Inventur = 1,
    JahresAbschluss = 2,
  }
}
