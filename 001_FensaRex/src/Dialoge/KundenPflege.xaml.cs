/*
 * Creates or edits a customer record through the form control p. Each constructor opens its own
 * entities context and business object. The parameterless one prepares an empty "new customer"
 * form. The search constructor also prefills names and SVNr. The Kunde constructor reloads that
 * customer in the dialog's context and copies its fields into the form. On OK the input is
 * validated, the form values are written into the entity while a change log is collected, and the
 * record is inserted or updated, logged and the dialog closed. When creation or saving fails,
 * pending Kunde changes in the context are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLL;
using BelveDex.PflegeControls;
using BelveDex;
using Ribbon;
using System.Windows;

namespace FensaRex.Dialoge
{
    /// <summary>
    /// Interaction logic for KundenPflege.xaml
    /// </summary>
    public partial class KundenPflege : TDialogWindow
    {
        /// <summary>
        /// Business object built on en, so inserts and updates go through the dialog's own context.
        /// </summary>
        private GeschaeftspartnerBO gpbo;
        private DAL.TORVANOREntities en;

        /// <summary>
        /// Null means create mode; otherwise the customer being edited, tracked by en.
        /// </summary>
        private DAL.Kunde _k;
        private DAL.Kunde _kOrig;

        public KundenPflege()
        {
            InitializeComponent();
            DoInit();
            en = BLL.DT.GetNewEntities();
            this.gpbo = new GeschaeftspartnerBO(en);
            this.topTitle.Text = "Neuer Kunde";
            this.topDescription.Text = "Hier können Sie einen neuen Kunden anlegen.";
            this.topImage.Fill = (System.Windows.Media.Brush)this.FindResource( "imgKundeNeu" );
            p.txtTitel.Focus();
        }

        /// <summary>
        /// The search text is split on single spaces. Exactly two parts become first name and
        /// surname; anything else goes whole into the surname. Example: "max müller" gives "Max"
        /// and "Müller", "anna maria b" gives surname "Anna maria b", and null gives an empty
        /// surname.
        /// </summary>
        public KundenPflege(string SearchText, string SVNr): this()
        {
            en = BLL.DT.GetNewEntities();
            this.gpbo = new GeschaeftspartnerBO(en);

            var sA = (SearchText ?? "").Split(' ');
            if (sA.Length == 2)
            {
                p.txtVorname.Text = UppercaseFirst(sA[0]);
                p.txtNachname.Text = UppercaseFirst(sA[1]);
            }
            else
                p.txtNachname.Text = UppercaseFirst(SearchText);

            if (SVNr != null)
                p.txtSVNR.Text = SVNr;
        }

        private void DoInit()
        {
            this.gridRoot.LayoutTransform = this.LayoutTransform;
        }

        /// <summary>
        /// Upper-cases the first character and lower-cases the rest, for example "mÜLLER" becomes
        /// "Müller". Null or empty returns "".
        /// </summary>
        private static string UppercaseFirst(string s)
        {
            // Check for empty string.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Return char and concat substring.
            return char.ToUpper(s[0]) + s.Substring(1).ToLower();
        }

        /// <summary>
        /// If no customer with that KundeNr is found, _k stays null: the form stays empty and OK
        /// takes the create branch.
        /// </summary>
        public KundenPflege(DAL.Kunde k)
        {
            this._kOrig = k;
            en = BLL.DT.GetNewEntities();
            this.gpbo = new GeschaeftspartnerBO( en );
            _k = en.Kunde.FirstOrDefault( n => n.KundeNr == k.KundeNr );

            InitializeComponent();
            DoInit();
            InitializeFields( _k, p );
            this.topTitle.Text = "Kunde bearbeiten";
            this.topDescription.Text = "Hier können Sie den ausgewählten Kunden bearbeiten.";
            this.topImage.Fill = (System.Windows.Media.Brush)this.FindResource( "imgKundeAendern" );
            p.txtTitel.Focus();
        }

        /// <summary>
        /// Null values become "" so no text box receives null, and SVNr and customer number are
        /// trimmed. A null customer leaves the form untouched.
        /// </summary>
        public static void InitializeFields( DAL.Kunde k, KundenPflegeControl p )
        {
            if (k != null)
            {
                p.txtTitel.Text = k.Titel ?? "";
                p.txtVorname.Text = k.Vorname ?? "";
                p.txtNachname.Text = k.Nachname ?? "";
                p.txtSVNR.Text = (k.SVNr ?? "").Trim();
                p.txtKundennummer.Text = (k.KundenNummer ?? "").Trim();
                p.txtStrasse.Text = k.Strasse ?? "";
                p.txtPLZ.Text = k.PLZ ?? "";
                p.txtOrt.Text = k.Ort ?? "";
                p.txtTelefon.Text = k.Telefon ?? "";
                p.txtMail.Text = k.Mail ?? "";
                p.txtBemerkung.Text = k.Bemerkung ?? "";
                p.KundenNummer = k.KundeNr;
                // OriginChanged is reset only after all boxes are filled, just before CheckSVNr
                // runs.
                p.OriginChanged = false;
                p.CheckSVNr();
            }
        }

        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            // Moves focus off the text box being edited before the form values are read.
            this.btnOK.Focus();
            if (this._k == null)
            {
                try
                {
                    if (ValidateKundendaten())
                    {
                        // The new entity is created only after validation passes, so an invalid
                        // form leaves nothing to insert.
                        _k = new DAL.Kunde();
                        var log = FillKundenFields( _k, p );

                        this.gpbo.InsertKunde( _k );
                        NewCreated = _k;
                        Utils.LogWithNewEntities( "Kunden-Neuanlage: " + _k.NameDisplay + "\r\n" + log, Utils.LogEintragTyp.Mitarbeiter, -1, -1 );
                        this.Close();
                        // The context is disposed only on the successful path, after the window is
                        // closed.
                        en.Dispose();
                    }
                    else
                    {
                        // Resetting _k keeps the next OK click in create mode.
                        _k = null;
                        BLL.DT.RejectChanges<DAL.Kunde>(en);
                    }
                }
                catch (Exception ex)
                {
                    _k = null;
                    BLL.DT.RejectChanges<DAL.Kunde>(en);
                    TMessageBox.ShowError( ex, "JALVORA Suchtmittelnachweis" );
                }
            }
            else
            {
                
                try
                {
                    if (ValidateKundendaten())
                    {
                        var log = FillKundenFields( this._k, p );
                        this.gpbo.UpdateKunde( this._k );
                        Utils.LogWithNewEntities( "Kunden-Aktualisierung: " + _k.NameDisplay + "\r\n" + log, Utils.LogEintragTyp.Kunde, -1, -1 );
                        this.Close();
                        en.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // In edit mode _k stays set, so a retry updates the same entity after its
                    // pending changes were rejected.
                    BLL.DT.RejectChanges<DAL.Kunde>(en);
                    TMessageBox.ShowError( ex, "JALVORA Suchtmittelnachweis" );
                }
            }
        }

        /// <summary>
        /// Collects all errors before showing them together. Because of the ?? assignments, focus
        /// goes to the first failing control in check order: SVNr, customer number, e-mail,
        /// surname. Example: a duplicate SVNr plus an empty surname shows both messages and focuses
        /// the SVNr box.
        /// </summary>
        private bool ValidateKundendaten()
        {
            var errors = new List<string>();
            bool ok = true;
            FrameworkElement ctrl = null;
            if (p.txtSVNR.Text.Trim().Length > 0)
            {
                DAL.Kunde kdi = null;

                // The customer's own KundeNr is excluded (-1 in create mode). An active duplicate
                // is looked up only when no deactivated one is found, so at most one SVNr message
                // appears.
                kdi = gpbo.CheckKundeDuplicateInactive(p.txtSVNR.Text ?? "", _k != null ? _k.KundeNr : -1);
                if (kdi != null)
                {
                    errors.Add("Die SVNr '" + p.txtSVNR.Text + "' wurde bereits dem deaktivierten Kunden '" + kdi.GetFullName() + "' zugeordnet!");
                    ok = false;
                    ctrl = ctrl ?? p.txtSVNR;
                }
                else
                {
                    kdi = gpbo.CheckKundeDuplicateActive(p.txtSVNR.Text ?? "", _k != null ? _k.KundeNr : -1);
                    if (kdi != null)
                    {
                        errors.Add("Die SVNr '" + p.txtSVNR.Text + "' wurde bereits dem Kunden '" + kdi.GetFullName() + "' zugeordnet!");
                        ok = false;
                        ctrl = ctrl ?? p.txtSVNR;
                    }
                }
            }

            if (p.txtKundennummer.Text.Trim().Length > 0)
            {
                // The customer number is trimmed before the lookup, while SVNr is passed
                // untrimmed.
                var k = gpbo.CheckKundeKundennummer(p.txtKundennummer.Text.Trim(), _k != null ? _k.KundeNr : -1);
                if (k != null)
                {
                    // Deactivated or active only changes the wording; either match fails
                    // validation.
                    if (k.istDeaktiviert)
                    {
                        errors.Add("Die Kundennummer '" + p.txtKundennummer.Text + "' wurde bereits dem deaktivierten Kunden '" + k.GetFullName() + "' zugeordnet!");
                        
                    }
                    else
                    {
                        errors.Add("Die Kundennummer '" + p.txtKundennummer.Text + "' wurde bereits dem Kunden '" + k.GetFullName() + "' zugeordnet!");
                    }
                        ok = false;
                        ctrl = ctrl ?? p.txtKundennummer;
                    
                }
            }

            if (p.txtMail.Text.Trim().Length > 0)
            {
                // The untrimmed text is tested, so surrounding spaces make an otherwise valid
                // address fail.
                if (!KundenPflege.isEmail(p.txtMail.Text ))
                {
                    errors.Add("Die E-Mail Addresse ist ungültig.");
                    ok = false;
                    ctrl = ctrl ?? p.txtMail;
                }
            }

            if (p.txtNachname.Text.Trim().Length == 0)
            {
                errors.Add("Bitte geben Sie einen Nachnamen an.");
                ok = false;
                ctrl = ctrl ?? p.txtNachname;
            }
            if (ctrl != null)
                ctrl.Focus();

            if (!ok)
                ShowErrorMessageBox( errors );

            return ok;
        }

        /// <summary>
        /// Shows all messages in one modal box centred on this dialog.
        /// </summary>
        private void ShowErrorMessageBox( List<string> messages )
        {
            ErrorMessageBox emb = new ErrorMessageBox();
            messages.ForEach(s => {
                emb.AddErrorMessage( s );
            });
            emb.EndAddingErrorMessage();

            emb.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            emb.Owner = this;
            emb.ShowDialog();
        }

        /// <summary>
        /// Each property is replaced by the return value of Utils.GetChanges for the form text and
        /// the current value. res is passed by ref to build the change text, which the caller logs.
        /// A null customer yields "".
        /// </summary>
        private static String FillKundenFields( DAL.Kunde k, KundenPflegeControl p )
        {
            String res = "";
            if (k != null)
            {
                var name = k.GetFullName();
                k.Titel = Utils.GetChanges( "Titel", p.txtTitel.Text ?? "", k.Titel, ref res );
                k.Vorname = Utils.GetChanges( "Vorname", p.txtVorname.Text ?? "", k.Vorname, ref res );
                k.Nachname = Utils.GetChanges( "Nachname", p.txtNachname.Text ?? "", k.Nachname, ref res );
                k.SVNr = Utils.GetChanges( "SVNr", p.txtSVNR.Text ?? "", k.SVNr, ref res );
                k.KundenNummer = Utils.GetChanges( "Kundennummer", p.txtKundennummer.Text ?? "", k.KundenNummer, ref res );
                k.Strasse = Utils.GetChanges( "Strasse", p.txtStrasse.Text ?? "", k.Strasse, ref res );
                k.PLZ = Utils.GetChanges( "PLZ", p.txtPLZ.Text ?? "", k.PLZ, ref res );
                k.Ort = Utils.GetChanges( "Ort", p.txtOrt.Text ?? "", k.Ort, ref res );
                k.Telefon = Utils.GetChanges( "Telefon", p.txtTelefon.Text ?? "", k.Telefon, ref res );
                k.Mail = Utils.GetChanges( "E-Mail", p.txtMail.Text ?? "", k.Mail, ref res );
                k.Bemerkung = Utils.GetChanges( "Bemerkung", p.txtBemerkung.Text ?? "", k.Bemerkung, ref res );
            }
            return res;
        }


        public static bool isEmail( string inputEmail )
        {
            inputEmail = inputEmail ?? "";
            System.Text.RegularExpressions.Regex re =
                new System.Text.RegularExpressions.Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
                @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
                @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
            if (re.IsMatch(inputEmail))
                return true;
            else
                return false;
        }

        private void btnAbbrechen_Click( object sender, RoutedEventArgs e )
        {
            // Only disposes the dialog's context; nothing pending in it is saved.
            this.en.Dispose();
        }

    }
}
