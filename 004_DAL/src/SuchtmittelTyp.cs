/*
 * Byte-backed enum with two kinds, values 0 and 1.
 */
namespace DAL {
  public enum SuchtmittelTyp : byte {
    FertigArzneiMittel = 0,
    Substanz = 1,

  }
}
