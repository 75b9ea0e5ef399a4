/*
 * Declares a disposable connection contract with Init and DeInit around calls that return master
 * data and fill position data into a parameter object.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DAL {

  public interface IAnyConnection  : IDisposable {
    void Init();
    DAL.WaWi.AnyStammData GetStammdaten();
    void GetPositionData(DAL.WaWi.AnyParamData data);
    void DeInit();

    void SetSchreibeLog(DAL.AnyConnectionHelper.dlgSchreibeLog dlg);

    Kunde HelperCreateKunde(DAL.WaWi.AnyLineData line);
    void HelperUpdateKunde(DAL.WaWi.AnyLineData line, Kunde kd);

    string GetShortName();
    string GetShortNameDoublePoint();
  }
}
