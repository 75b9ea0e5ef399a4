using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BelveDex;
using DAL.ViewKlassen;

namespace FensaRex
{
    /// <summary>
    /// Links a radio button of a ribbon tab with the tab item it opens (in the tab control TC) and
    /// the focus manager of that page.
    /// </summary>
    public class TabZuordnung
    {
        public TabZuordnung(Ribbon.Ribbon.RibbonTab rt, Ribbon.RibbonRadioButton rrb, TabControl tc, TabItem ti)
        {
            RT = rt;
            RRB = rrb;
            TC = tc;
            TI = ti;
        }

        public Ribbon.Ribbon.RibbonTab RT { get; set; }
        public Ribbon.RibbonRadioButton RRB { get; set; }
        public TabControl TC { get; set; }
        public TabItem TI { get; set; }
        public QUAVABEXFocusManager FM { get; set; }
    }

    /// <summary>
    /// Result of saving a voucher: NoChanges when nothing was written, the temporary scan
    /// references that now belong to the voucher, or the vouchers whose number clashes with the
    /// new one (WarningNummerUnique) with the texts for the list of them.
    /// </summary>
    public class SaveBelegResult
    {
        public SaveBelegResult()
        {
        }

        public SaveBelegResult(bool bNoChanges)
        {
            NoChanges = bNoChanges;
        }

        public SaveBelegResult(List<int> lstTemporaryReferenceId)
        {
            ListTemporaryReferenceId = lstTemporaryReferenceId;
        }

        public bool NoChanges { get; set; }
        public List<int> ListTemporaryReferenceId { get; set; }

        public bool WarningNummerUnique { get; set; }
        public List<DBelegNummer> lstBelegeAuftrag { get; set; }
        public List<DBelegNummer> lstBelegeRezeptnummer { get; set; }
        public List<DBelegNummer> lstBelegeSGVignette { get; set; }
        public List<DBelegNummer> lstBelegeDoppeltAll { get; set; }
        public string BelegnummernText { get; set; }
        public string FilterText { get; set; }
    }

    public class ValidateBelegResult
    {
        public bool Result { get; set; }
        public FrameworkElement ToFocus { get; set; }
        public bool DokuBelegOhneDokument { get; set; }
        public bool KeineBelegPositionen { get; set; }
        public bool PossibleDokuBeleg { get; set; }
    }

    public class ValidatePositionResult
    {
        public bool Result { get; set; }
        public FrameworkElement ToFocus { get; set; }
        /// <summary>The user chose to start a documentation voucher instead of booking a position.</summary>
        public bool BeginDokumentationsBeleg { get; set; }
    }

    /// <summary>
    /// Result is true when the documents of the voucher changed; ListTemporaryReferenceId holds
    /// the temporary scans that were taken over.
    /// </summary>
    public class EnsureDokumentZuordnungResult
    {
        public EnsureDokumentZuordnungResult(bool bResult, List<int> lstTemporaryReferenceId = null)
        {
            Result = bResult;
            ListTemporaryReferenceId = lstTemporaryReferenceId;
        }

        public bool Result { get; }
        public List<int> ListTemporaryReferenceId { get; }
    }

    /// <summary>What the opened-package check found for one position.</summary>
    public class AnbruchsCheck
    {
        public int Teilersetzung { get; set; }
        public bool bCanSubstitute { get; set; }
        public bool bCanSubstitutePartial { get; set; }
    }

    /// <summary>Where an entry of the merge dialogs comes from (stored in the item's Tag).</summary>
    public enum TAG
    {
        Datendienst = 1,
        Lokal = 2
    }

    public enum TaskBarLocation
    {
        UNKNOWN,
        TOP_OR_BOTTOM,
        LEFT_OR_RIGHT
    }

    /// <summary>
    /// Logged when the Edge WebView of a voucher's document view is found damaged; the message
    /// names the kind of voucher.
    /// </summary>
    public class EdgeWebViewDamagedException : Exception
    {
        public EdgeWebViewDamagedException(string message)
            : base("Edge-WebView beschädigt: " + message)
        {
        }
    }
}
