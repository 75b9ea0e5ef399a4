using System.Windows;
using BLL;

namespace FensaRex
{
    /// <summary>
    /// Brings the main window in line with the rights of the logged-in user (BLL.PermissionManager):
    /// which ribbon tabs and commands are visible, which master data is read-only, and whether the
    /// login page is shown.
    /// </summary>
    public static class PermissionManagerUI
    {
        /// <summary>The main window whose controls are switched. Set by its constructor before the first call.</summary>
        public static Main MainWindow { get; set; }

        /// <summary>
        /// Collapsed rather than Hidden, so a control without the right takes no layout space in
        /// the ribbon.
        /// </summary>
        public static Visibility GetVB(bool bVisible)
        {
            return bVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Shows and selects the login page; UpdateAllPermissions hides what needs a logged-in user.</summary>
        public static void ShowLogin()
        {
            // MainWindow must be set before the first call; every method here dereferences it. The
            // tab item and the ribbon tab are both shown and selected so the two stay in step.
            Main m = MainWindow;
            m.tiStart.Visibility = Visibility.Visible;
            m.tiStart.IsSelected = true;
            m.rtStart.Visibility = Visibility.Visible;
            m.rtStart.IsSelected = true;
            // The password is cleared on both showing and hiding, so no earlier entry remains in
            // the box.
            m.txtPasswort.Password = "";
            m.txtBenutzer.Focus();
        }

        /// <summary>Hides the login page and opens the journal.</summary>
        public static void HideLogin()
        {
            // rtJournal is visible only while logged in (UpdateAllPermissions), so selecting it
            // assumes the login has already succeeded.
            Main m = MainWindow;
            m.rtStart.Visibility = Visibility.Collapsed;
            m.tiStart.Visibility = Visibility.Collapsed;
            m.txtPasswort.Password = "";
            m.rtJournal.IsSelected = true;
        }

        /// <summary>
        /// Every right is combined with bLoggedIn, so after logout all restricted parts are hidden
        /// whatever the rights still report. The master-data and list updates at the end read
        /// PermissionManager directly, without that combination.
        /// </summary>
        public static void UpdateAllPermissions()
        {
            Main m = MainWindow;
            bool bLoggedIn = PermissionManager.GetIsLoggedIn();
            bool bSuperuser = bLoggedIn && PermissionManager.GetPermissionSuperuser();
            bool bBuchen = bLoggedIn && PermissionManager.GetPermissionBuchen();
            bool bSignieren = bLoggedIn && PermissionManager.GetPermissionSignieren();
            bool bInventur = bLoggedIn && PermissionManager.GetPermissionInventur();
            bool bJahresabschluss = bLoggedIn && PermissionManager.GetPermissionJahresabschluss();

            m.rtJournal.Visibility = GetVB(bLoggedIn);
            m.rtListen.Visibility = GetVB(bLoggedIn);
            m.rtBuchen.Visibility = GetVB(bBuchen);
            m.rtSonderbuchungen.Visibility = GetVB(bBuchen);
            // The close tab appears when any of its pages may be used; the inventory and
            // annual-close buttons are then switched one by one.
            m.rtAbschluss.Visibility = GetVB(bInventur || bJahresabschluss || bSuperuser);
            m.rtStammdaten.Visibility = GetVB(bLoggedIn);
            m.rtSystem.Visibility = GetVB(bSuperuser);

            m.rrbInventur.Visibility = GetVB(bInventur);
            m.rrbJahresAbschluss.Visibility = GetVB(bJahresabschluss);
            m.rrbAbschlussAufheben.Visibility = GetVB(bSuperuser);
            m.rrbBenutzer.Visibility = GetVB(bSuperuser);

            m.rbJournalSignieren.Visibility = GetVB(bSignieren);
            m.rbJournalSignaturAlle.Visibility = GetVB(bSignieren);
            m.cmiSignaturSetzen.Visibility = GetVB(bSignieren);
            m.rbJournalBelegBearbeiten.Visibility = GetVB(bBuchen);
            m.rbJournalKorrekturBeleg.Visibility = GetVB(bBuchen);
            m.ccSpringezuBuchen.Visibility = GetVB(bBuchen);
            m.cmiBelegBearbeiten.Visibility = GetVB(bBuchen);
            m.cmiPositionKorrigieren.Visibility = GetVB(bBuchen);

            // Any logged-in user may open the parameters, but only a superuser may change them.
            m.ambParameter.IsDialogReadOnly = !bSuperuser;
            m.ambParameter.IsEnabled = bLoggedIn;
            m.ambKennwortAendern.IsEnabled = bLoggedIn;
            m.ambAbmelden.IsEnabled = bLoggedIn;

            SubUpdateStammdaten();
            SubUpdateListen();
        }

        public static void SubUpdateStammdaten()
        {
            SubUpdateSuchtmittelReadOnly();
            SubUpdateLieferantenReadOnly();
            SubUpdateKundenReadOnly();
            SubUpdateBenutzerReadOnly();
        }

        /// <summary>
        /// IsReadOnly and IsNotReadOnly are set from the same flag and must stay inverse.
        /// Deactivate and reactivate have rights of their own and are hidden, not just disabled.
        /// </summary>
        public static void SubUpdateSuchtmittelReadOnly()
        {
            Main m = MainWindow;
            bool bEdit = PermissionManager.GetPermissionSuchtmittel();
            m.detailsSuchtmittel.IsReadOnly = !bEdit;
            m.tiSuchtmittel.IsNotReadOnly = bEdit;
            m.cmiSuchtmittelNeu.IsEnabled = bEdit;
            m.cmiSuchtmittelBearbeiten.IsEnabled = bEdit;
            m.cmiSuchtmittelLoeschen.IsEnabled = bEdit;
            m.cmiSuchtmittelDeaktivieren.Visibility = GetVB(PermissionManager.GetPermissionSuchtmittelDeaktivieren());
            m.cmiSuchtmittelReaktivieren.Visibility = GetVB(PermissionManager.GetPermissionSuchtmittelReaktivieren());
            m.controlContainerSuchtmittelDatendienst.Visibility = GetVB(bEdit);
            m.controlContainerSuchtmittelschnittstelle.Visibility = GetVB(PermissionManager.GetPermissionSuperuser());
        }

        /// <summary>
        /// Suppliers and customers share the business-partner right; here deactivate and reactivate
        /// are only disabled, unlike the hidden commands for narcotics and users.
        /// </summary>
        public static void SubUpdateLieferantenReadOnly()
        {
            Main m = MainWindow;
            bool bEdit = PermissionManager.GetPermissionGeschaeftspartner();
            m.detailsLieferant.IsReadOnly = !bEdit;
            m.tiLieferanten.IsNotReadOnly = bEdit;
            m.cmiLieferantNeu.IsEnabled = bEdit;
            m.cmiLieferantBearbeiten.IsEnabled = bEdit;
            m.cmiLieferantLoeschen.IsEnabled = bEdit;
            m.cmiLieferantDeaktivieren.IsEnabled = bEdit;
            m.cmiLieferantReaktivieren.IsEnabled = bEdit;
        }

        public static void SubUpdateKundenReadOnly()
        {
            Main m = MainWindow;
            bool bEdit = PermissionManager.GetPermissionGeschaeftspartner();
            m.detailsKunde.IsReadOnly = !bEdit;
            m.tiKunden.IsNotReadOnly = bEdit;
            m.cmiKundeNeu.IsEnabled = bEdit;
            m.cmiKundeBearbeiten.IsEnabled = bEdit;
            m.cmiKundeLoeschen.IsEnabled = bEdit;
            m.cmiKundeDeaktivieren.IsEnabled = bEdit;
            m.cmiKundeReaktivieren.IsEnabled = bEdit;
        }

        /// <summary>
        /// Only a superuser may edit users; deactivating and reactivating are still governed by
        /// their own rights.
        /// </summary>
        public static void SubUpdateBenutzerReadOnly()
        {
            Main m = MainWindow;
            bool bEdit = PermissionManager.GetPermissionSuperuser();
            m.detailsBenutzer.IsReadOnly = !bEdit;
            m.tiBenutzer.IsNotReadOnly = bEdit;
            m.cmiBenutzerNeu.IsEnabled = bEdit;
            m.cmiBenutzerBearbeiten.IsEnabled = bEdit;
            m.cmiBenutzerLoeschen.IsEnabled = bEdit;
            m.cmiBenutzerKennwortRuecksetzen.IsEnabled = bEdit;
            m.cmiBenutzerDeaktivieren.Visibility = GetVB(PermissionManager.GetPermissionBenutzerDeaktivieren());
            m.cmiBenutzerReaktivieren.Visibility = GetVB(PermissionManager.GetPermissionBenutzerReaktivieren());
            m.controlContainerBenutzer.Visibility = GetVB(bEdit);
        }

        /// <summary>The prescription check list is only for users who may sign.</summary>
        public static void SubUpdateListen()
        {
            Main m = MainWindow;
            m.rrbRezeptkontrolle.Visibility = GetVB(PermissionManager.GetPermissionSignieren());
        }
    }
}
