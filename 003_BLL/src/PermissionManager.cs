/*
 * Holds the logged-in user in static state and answers permission checks against it, each of which
 * is false while no user is logged in. Login runs TryLogin, which looks the user up by
 * case-insensitive name in one of three entity contexts, rejects deactivated users and compares
 * the stored hash with GeneratePasswordHash over the given password and the user's salt. Only
 * success sets CurrentUser and LastPassword. CheckCreateSuperuser ensures a superuser with a fixed
 * hash exists and, when that is the only user, adds a default user with the default password.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DAL;
using DraleRia;
using System;

namespace BLL
{
	public static class PermissionManager
	{
		/// <summary>
		/// Stored as the superuser's password exactly as written; _ExistsSuperUser checks for it
		/// and _CreateSuperUser writes it, neither going through GeneratePasswordHash.
		/// </summary>
		private const string _SuperUserPasswordHash = "B7B0CA5AE14F64FF5B97A565E062A4DA06A057B25F9246BCF40FA19F5D6E62F5";
		public const string DEFAULT_PASSWORD = "123";
		public const string DEFAULT_USER = "Benutzer";
		public const string DEFAULT_USER_LOWERCASE = "benutzer";
		/// <summary>
		/// Plain-text password of the last successful login, also updated by ChangePassword when
		/// the current user's password changes.
		/// </summary>
		public static string LastPassword = "";
		public static Benutzer CurrentUser
		{
			get;
			set;
		}

		public static bool GetPermissionSignieren()
		{
			return (_CheckUser() && CurrentUser.Signieren);
		}
		
		public static bool GetPermissionBuchen()
		{
			return (_CheckUser() && CurrentUser.Buchen);
		}

		public static bool GetPermissionInventur()
		{
			return (_CheckUser() && CurrentUser.Inventur);
		}

		public static bool GetPermissionJahresabschluss()
		{
			return (_CheckUser() && CurrentUser.Jahresabschluss);
		}

		public static bool GetPermissionSuchtmittel()
		{
			return (_CheckUser() && CurrentUser.Suchtmittel);
		}

		public static bool GetPermissionGeschaeftspartner()
		{
			return (_CheckUser() && CurrentUser.GeschaeftsPartner);
		}

		public static bool GetPermissionSuperuser()
		{
			return (_CheckUser() && CurrentUser.IstSuperUser);
		}

		public static bool GetPermissionBridalinSuperuser()
		{
            // Besides the superuser flag, the name must be "superuser" in any casing; a null name
            // counts as empty and fails.
            return _CheckUser() && CurrentUser.IstSuperUser && (CurrentUser.BenutzerName?? "").ToLower() == "superuser";
        }

		public static bool GetIsLoggedIn()
		{
			return _CheckUser();
		}

		private static bool _CheckUser()
		{
			return CurrentUser != null;
		}

		/// <summary>
		/// versucht einzuloggen. 
		/// </summary>
		/// <param name="user"></param>
		/// <param name="password"></param>
		/// <returns>Item1= bOk, Item2=bDeaktiviert</returns>
		public static Tuple<bool,bool> Login(string user, string password)
		{
            Benutzer benutzer;
            bool bOk;
			bool bDeaktiviert;
            // A deactivated user yields (false, true) whatever the password, since TryLogin then
            // forces bOk to false.
            TryLogin(user, password, out benutzer, out bOk, out bDeaktiviert);
			if (bOk && !bDeaktiviert)
			{
				CurrentUser = benutzer;
				LastPassword = password;
			}
			return new Tuple<bool, bool>(bOk,bDeaktiviert);
		}

        public static void TryLogin(string user, string password, out Benutzer benutzer, out bool bOk, out bool bDeaktiviert, bool? bUebungsmodus = null)
        {
            bDeaktiviert = false;

            // Null reads from the shared DT.ASEntities context; true and false open short-lived
            // contexts from GetNewUebEntities and GetNewNormEntities, disposed before the hash
            // check, which only needs the already loaded properties.
            if (bUebungsmodus == null)
			{
                benutzer =  DT.ASEntities.Benutzer.FirstOrDefault(n => n.BenutzerName.ToLower() == user.ToLower());
				//39919
				//Bei einem Microsoft SQL Server hängt die Transaktion/der Isolationslevel damit zusammen, dass im SQL Server 2000 und 2005 READ_COMMITTED_SNAPSHOT deaktiviert ist.
				//Daher erhält der Insert-Befehl einen Beschreibungsjoker (um die zuletzt dafür eingefügte ID abzurufen). In das Entity Framework wird die vorherige INSERT-Abfrage für die Identitätswertabfrage nicht neu berechnet, da für vorherige SELECT-Abfragen in derselben Transaktion noch eine Sperre gehalten wird.

				if (benutzer != null) { DT.ASEntities.Refresh(System.Data.Objects.RefreshMode.StoreWins, benutzer); }//39919
			}
			else if (bUebungsmodus == true)
			{
				using (TORVANOREntities eUeb = DT.GetNewUebEntities())
				{
					benutzer = eUeb.Benutzer.FirstOrDefault(n => n.BenutzerName.ToLower() == user.ToLower());
					if (benutzer != null) { eUeb.Refresh(System.Data.Objects.RefreshMode.StoreWins, benutzer); }
				}
			}
			else
			{
				using (TORVANOREntities eNorm = DT.GetNewNormEntities())
				{
					benutzer = eNorm.Benutzer.FirstOrDefault(n => n.BenutzerName.ToLower() == user.ToLower());
					if (benutzer != null) { eNorm.Refresh(System.Data.Objects.RefreshMode.StoreWins, benutzer); }
				}
			}

			if (benutzer != null)
			{
				// bDeaktiviert is reported even when the password is wrong, so the caller can tell
				// a deactivated account apart from a failed login.
				if (benutzer.istDeaktiviert)
				{
					bDeaktiviert = true;
				}

				// The value is the computed hash, not a salt; it must match the stored Passwort
				// exactly, including upper-case hex.
				var salt = GeneratePasswordHash(password, benutzer.Salt);
				bOk = benutzer != null && benutzer.Passwort == salt && !bDeaktiviert;
			}
			else
			{
				bOk = false;
			}
        }

		public static void CheckCreateSuperuser()
		{
			if (!_ExistsSuperUser())
			{
				_CreateSuperUser();
			}

			_CheckCreateDefaultUser();

		}

		public static bool CheckPassword(string user, string password)
		{
			// First throws InvalidOperationException when no user has this name, unlike the null
			// handling in TryLogin.
			Benutzer benutzer = DT.ASEntities.Benutzer.Where(b => b.BenutzerName.ToLower() == user.ToLower()).First();
			return (benutzer.Passwort == GeneratePasswordHash(password,benutzer.Salt));
		}

		public static void ChangePassword(Benutzer user, string password)
		{
			// Only the entity property changes here; saving the context is up to the caller. The
			// name comparison below is case-sensitive.
			user.Passwort = GeneratePasswordHash(password,user.Salt);
			if (CurrentUser != null && CurrentUser.BenutzerName == user.BenutzerName)
			{
				LastPassword = password;
			}
		}

		/// <summary>
		/// Each of the 20 rounds hashes the password plus the previous round's result, salted with
		/// the round index put before the salt ("0"+salt up to "19"+salt). nix keeps the round
		/// before the last, so the result joins the last two rounds: two 32-character hex strings,
		/// 64 characters in all. The same password and salt always give the same string.
		/// </summary>
		public static string GeneratePasswordHash(string password, string salt)
		{
			string phase1 = password;
			string phase2 = password;
			string nix = "";
			
			//dummestes SicherheitsTamtam O.o
			for (int i = 0; i < 20; i++)
			{
				nix = phase2;
				phase2 = CalcSalted(phase1+phase2, i.ToString() + salt);
			}

			return nix + phase2;
		}

		private static string CalcSalted(string password, string salt)
		{
			MD5CryptoServiceProvider _MD5Provider = new MD5CryptoServiceProvider();

			// Characters outside ASCII are replaced by '?' in this encoding before hashing.
			byte[] _PWArray = Encoding.ASCII.GetBytes(salt + password + "Debug1.0.0.0");
			byte[] _Hash = _MD5Provider.ComputeHash(_PWArray);
			StringBuilder _HashBuilder = new StringBuilder(_Hash.Length);

			// Two upper-case hex digits per byte turn the 16-byte MD5 digest into 32 characters.
			for (int i = 0; i < _Hash.Length; i++)
				_HashBuilder.Append(_Hash[i].ToString("X2"));

			return _HashBuilder.ToString();
		}

		private static bool _ExistsSuperUser()
		{
			// Requires both the name, in any casing, and the fixed hash; a superuser whose
			// password was changed counts as missing and is reset by _CreateSuperUser.
			return DT.ASEntities.Benutzer.Where(b => b.BenutzerName.ToLower() == "superuser" && b.Passwort == _SuperUserPasswordHash).Any();
		}

		private static void _CreateSuperUser()
		{
			using (TORVANOREntities en = DT.GetNewEntities())
			{
				BenutzerBO bo = BusinessObjectFactory.CreateBenutzerBO(en);
				Benutzer superuser = en.Benutzer.Where(b => b.BenutzerName.ToLower() == "superuser").FirstOrDefault();
				// An existing superuser row is updated in place, so its rights and fixed password
				// are restored without creating a second row.
				bool bExists = superuser != null;
				if (superuser == null)
				{
					superuser = EntityObjectFactory.CreateBenutzer();
				}

				superuser.BenutzerName = "Superuser";
				superuser.Passwort = _SuperUserPasswordHash;
				superuser.IstSuperUser = true;

				superuser.Buchen = true;
				superuser.Signieren = true;
				superuser.Inventur = true;
				superuser.Jahresabschluss = true;
				superuser.Suchtmittel = true;
				superuser.GeschaeftsPartner = true;

				if (!bExists)
				{
					bo.AddBenutzer(superuser);
				}
				else
				{
					bo.UpdateBenutzer(superuser);
				}
			}
		}

		private static void _CheckCreateDefaultUser()
		{
			using (TORVANOREntities en = DT.GetNewEntities())
			{
				BenutzerBO bo = BusinessObjectFactory.CreateBenutzerBO(en);
				// Counts through DT.ASEntities, not en; exactly one user, e.g. a database holding
				// only the superuser ensured by CheckCreateSuperuser, triggers creating the
				// default user.
				if (DT.ASEntities.Benutzer.Count() == 1)
				{
					Benutzer superuser = en.Benutzer.Where(b => b.BenutzerName.ToLower() == DEFAULT_USER_LOWERCASE && b.istDeaktiviert == false).FirstOrDefault();
					if (superuser == null)
					{
						superuser = EntityObjectFactory.CreateBenutzer();

						// The salt is itself a 64-character hash of a random number with an empty
						// salt, so each new default user gets its own salt before the password
						// hash is computed from it.
						superuser.Salt = GeneratePasswordHash(_GetSecureRandomNumber().ToString(), "");
						superuser.BenutzerName = DEFAULT_USER;
						superuser.Passwort = GeneratePasswordHash(DEFAULT_PASSWORD,superuser.Salt);
						superuser.IstSuperUser = true;

						superuser.Buchen = true;
						superuser.Signieren = true;
						superuser.Inventur = true;
						superuser.Jahresabschluss = true;
						superuser.Suchtmittel = true;
						superuser.GeschaeftsPartner = true;

						bo.AddBenutzer(superuser);
					}
				}
			}
		}

		private static int _GetSecureRandomNumber()
		{
			byte[] bytes = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			// Masking with int.MaxValue clears the sign bit, giving 0 to 2147483647; e.g. bytes
			// read as -5 (0xFFFFFFFB) become 2147483643.
			return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
		}

		public static string GetCurrentUsername()
		{
			if (CurrentUser == null)
			{
				return "";
			}

			return CurrentUser.BenutzerName;
		}

		public static string GetCurrentUsernameFullname()
		{
			if (CurrentUser == null)
			{
				// Returns null here, while the other name getters return an empty string when
				// nobody is logged in.
				return null;
			}
			return CurrentUser.Titel + " " + CurrentUser.Vorname + " " +  CurrentUser.Nachname;
		}

		public static string GetCurrentUsernameForTitle()
		{
			if (CurrentUser == null)
			{
				return "";
			}

			// Trim removes the leading blank when Titel is empty; without a surname the login name
			// in parentheses is shown instead, e.g. "(Benutzer)".
			if (!string.IsNullOrEmpty(CurrentUser.Nachname))
			{
				return (CurrentUser.Titel + " " + CurrentUser.Vorname + " " + CurrentUser.Nachname).Trim();
			}
			return "(" + CurrentUser.BenutzerName + ")";
		}

		public static void Logout()
		{
			PermissionManager.CurrentUser = null;
		}

		public static bool GetPermissionSuchtmittelDeaktivieren()
		{
			// Deactivating and reactivating share one rule: superuser flag or the Suchtmittel
			// right.
			return GetPermissionSuperuser() || GetPermissionSuchtmittel();
		}

		public static bool GetPermissionSuchtmittelReaktivieren()
		{
			return GetPermissionSuperuser() || GetPermissionSuchtmittel();
		}

		public static bool GetPermissionBenutzerDeaktivieren()
		{
            return GetPermissionSuperuser();
        }

		public static bool GetPermissionBenutzerReaktivieren()
		{
            // Reactivating needs the stricter check of flag plus name, while deactivating needs
            // only the superuser flag.
            return GetPermissionBridalinSuperuser();
        }
    }
}
