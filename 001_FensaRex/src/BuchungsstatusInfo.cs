/*
 * Keeps a list of Buchungsstatus entries and tracks which one is selected, found either by a
 * ribbon tab and radio button pair or by a TTabItem. Each successful selection increments that
 * entry's SelectedTick; a failed match sets Selected to null.
 */
using Ribbon;
using System.Collections.Generic;
using System.Linq;

namespace FensaRex
{
    public class BuchungsstatusInfo
    {
        public BuchungsstatusInfo()
        {
            // Starts empty, so any Select before AddBuchungsstatus yields null.
            lstBuchungsstatus = new List<Buchungsstatus>();
        }

        public void AddBuchungsstatus(Buchungsstatus bs)
        {
            lstBuchungsstatus.Add(bs);
        }
        public Buchungsstatus Selected
        {
            get;
            private set;
        }

        public void Unselect()
        {
            Selected = null;
        }

        public void Select(Ribbon.Ribbon.RibbonTab rt, RibbonRadioButton rrb)
        {
            // Both tab and button must match by ==; with duplicates, the first added entry wins.
            Selected = lstBuchungsstatus.FirstOrDefault(n => n.RibbonTab == rt && n.RibbonRadioButton == rrb);

            if (Selected != null)
                Selected.SelectedTick++;

            DumpSelected();
        }

        public void Select(TTabItem tabitem)
        {
            Selected = lstBuchungsstatus.FirstOrDefault(n => n.TTabItem == tabitem);

            if (Selected != null)
                Selected.SelectedTick++;

            DumpSelected();
        }

        private void DumpSelected()
        {
        }

        public List<Buchungsstatus> lstBuchungsstatus
        {
            get;
            set;
        }
    }
}
