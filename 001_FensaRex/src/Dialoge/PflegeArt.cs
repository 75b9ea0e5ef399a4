/*
 * Declares four named modes for a dialog; no behavior is attached here.
 */
using DraleRia;
using DAL;
using System.Windows;

namespace FensaRex.Dialoge
{
    public enum PflegeArt
    {
        AddStaerkeStueckAndStaerke,
        AddStaerkeStueck,
        AddAnbruch,
        Default
    }
}
