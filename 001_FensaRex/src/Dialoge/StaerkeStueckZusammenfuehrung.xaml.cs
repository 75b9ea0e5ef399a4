/*
 * A WPF dialog where the user pairs leftover items of a DDZusammenfuehrung. The local items from
 * FromResteListe go in lbLokal, the Datendienst items from ToResteListe go in lbDatendienst, and
 * the pairs go as tuples in lbZusammengefuehrt. SetLists fills the three list boxes and must run
 * before OK is clicked, because btnOK_Click reads From and To from the stored _zus. If the
 * incoming FromToList is empty, items that match by PZN are paired automatically; otherwise the
 * existing pairs are shown. On OK, the current contents of the three list boxes are copied into a
 * new DDZusammenfuehrung, exposed through Zusammengefuehrt.
 */
using BLL;
using System;
using System.Linq;
using System.Windows;
using BelveDex;
using System.Collections.Generic;
namespace FensaRex.Dialoge
{
	public partial class StaerkeStueckZusammenfuehrung : Ribbon.TDialogWindow
	{

		/// <summary>
		/// Tag values written onto each item in SetLists to mark whether it came from ToResteListe
		/// or FromResteListe.
		/// </summary>
		const int DATENDIENST = 1;
		const int LOKAL = 2;

		DDZusammenfuehrung _zus;

		public StaerkeStueckZusammenfuehrung (bool isExport)
		{
			InitializeComponent();
			DoInit();
		}

		private void DoInit()
		{
			gridRoot.LayoutTransform = this.LayoutTransform;
		}

		public void SetLists(DDZusammenfuehrung zus, string sTitle)
		{
			txtBlockSuchtmittelName.Text = sTitle;

			lbDatendienst.Items.Clear();
			lbLokal.Items.Clear();
			lbZusammengefuehrt.Items.Clear();

			foreach (var dd in zus.ToResteListe)
			{
				dd.Tag = DATENDIENST;
				lbDatendienst.Items.Add(dd);
			}

			foreach (var dd in zus.FromResteListe)
			{
				dd.Tag = LOKAL;
				lbLokal.Items.Add(dd);
			}

			// Autocombine if there was no conflict
			if (zus.FromToList.Count == 0)
			{
				// Each local item is paired with the first remaining Datendienst item that has an
				// equal PZN, and that item is removed from lbDatendienst, so it is paired at most
				// once. For example, two local items share one matching PZN: the first is paired
				// and the second stays in lbLokal. Unlike the manual command, this path skips the
				// StueckZahl check.
				var lsLocal = zus.FromResteListe.ToList();
				foreach (var ssLeft in lsLocal)
				{
					var lDD = lbDatendienst.Items.OfType<DDStaerkeStueck>().FirstOrDefault(n => n.EqualsToByPZN(ssLeft));
					if (lDD != null)
					{
						DoZusammenfuehren(ssLeft, lDD);
					}
				}
			}
			else
			{
				foreach (var l in zus.FromToList)
				{
					lbZusammengefuehrt.Items.Add(l);
				}
			}
			// Kept so that btnOK_Click can carry From and To into the result.
			_zus = zus;
		}


		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// The warning appears only when both lists still hold items, since only then could
			// another pair be made; any answer but Yes leaves the dialog open.
			if (lbLokal.Items.Count > 0 && lbDatendienst.Items.Count > 0 )
			{
				if (TMessageBox.Show("Sie haben nicht alle Packungsgrößen zusammengeführt. Beachten Sie bitte, dass in diesem Fall die verbleibenden eigengepflegten Packungsgrößen erhalten bleiben.\r\n\r\nSind Sie sicher, dass nichts mehr zugeordnet werden kann?",
					"JALVORA Suchtmittelnachweis", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
				{
					return;
				}
			}

			// The result is a fresh object built from the list boxes, so the lists of _zus itself
			// are not replaced.
			var zus = new DDZusammenfuehrung();

			zus.From = _zus.From;
			zus.To = _zus.To;

			//////////////////////////
			//////////////////////////
			// From-Conflictlist
			zus.FromResteListe = new List<DDStaerkeStueck>();
			foreach (var ss in lbLokal.Items.OfType<DDStaerkeStueck>().ToList())
			{
				zus.FromResteListe.Add(ss);
			}
			//////////////////////////
			//////////////////////////
			// To-Conflictlist
			zus.ToResteListe = new List<DDStaerkeStueck>();
			foreach (var ss in lbDatendienst.Items.OfType<DDStaerkeStueck>().ToList())
			{
				zus.ToResteListe.Add(ss);
			}

			//////////////////////////
			//////////////////////////
			// Zusammengefuehrt
			zus.FromToList = new List<Tuple<DDStaerkeStueck, DDStaerkeStueck>>();
			foreach (var t in lbZusammengefuehrt.Items.OfType<Tuple<DDStaerkeStueck, DDStaerkeStueck>>().ToList())
			{
				var tuple = new Tuple<DDStaerkeStueck, DDStaerkeStueck>(t.Item1, t.Item2);
				zus.FromToList.Add(tuple);
			}
			//////////////////////////
			//////////////////////////
			this.Zusammengefuehrt = zus;
			// Zusammengefuehrt is set before DialogResult, so the caller can read it once
			// ShowDialog returns true.
			this.DialogResult = true;
			this.Close();
		}

		public DDZusammenfuehrung Zusammengefuehrt
		{
			get;
			private set;
		}

		private void btnAbbrechen_Click(object sender, RoutedEventArgs e)
		{
			// Closing here leaves Zusammengefuehrt unassigned.
			Close();
		}


		// cmdZusammenfuehren
		private void cmdZusammenfuehren_Click(object sender, RoutedEventArgs e)
		{
			var ssLokalSelected			= lbLokal.SelectedItem as DDStaerkeStueck;
			var ssDatendienstSelected	= lbDatendienst.SelectedItem as DDStaerkeStueck;
			if (ssLokalSelected != null && ssDatendienstSelected != null)
			{
				// Pairs whose StueckZahl differs are refused unless the local item's SMRef.Einheit
				// is "ML". For example, 20 and 50 may be paired in "ML", but not in any other
				// unit.
				if (ssLokalSelected.StueckZahl != ssDatendienstSelected.StueckZahl && ssLokalSelected.SMRef.Einheit != "ML")
				{
					TMessageBox.Show("Sie können keine Packungsgrößen mit unterschiedlichen Stückzahlen zusammenführen!");
					return;
				}
				DoZusammenfuehren(ssLokalSelected, ssDatendienstSelected);
			}
		}

		private void DoZusammenfuehren(DDStaerkeStueck ssLokal, DDStaerkeStueck ssDatendienst)
		{
			lbLokal.Items.Remove(ssLokal);
			lbDatendienst.Items.Remove(ssDatendienst);
			var ssTupel = new Tuple<DDStaerkeStueck, DDStaerkeStueck>(ssLokal, ssDatendienst);
			lbZusammengefuehrt.Items.Add(ssTupel);
		}

		// cmdAufheben
		private void cmdAufheben_Click(object sender, RoutedEventArgs e)
		{
			var selectedZus = lbZusammengefuehrt.SelectedItem as Tuple<DDStaerkeStueck, DDStaerkeStueck>;
			if (selectedZus != null)
			{
				lbZusammengefuehrt.Items.Remove(selectedZus);
				// Undoing a pair appends Item1 to lbLokal and Item2 to lbDatendienst rather than
				// restoring their former positions.
				lbLokal.Items.Add(selectedZus.Item1);
				lbDatendienst.Items.Add(selectedZus.Item2);
			}
		}


	}
}
