/*
 * Defines three fixed-layout structures that are copied byte for byte into shared memory, plus two
 * factories for the recipe structure. Each structure begins with the same four int fields:
 * version, magic, non-empty flag and type. Strings travel in fixed-size ANSI buffers. The recipe
 * structure's type field marks a record as empty, a query or a response.
 */
using System;
using System.Runtime.InteropServices;

namespace ZaldeVan
{
	public class SharedMemInterop
	{
		/// <summary>
		/// Sequential layout with Pack = 1 places fields back to back with no padding. Marshaled
		/// offsets therefore depend only on field order and size, so changing either changes the
		/// bytes another process sees.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CInterOpDataIODrivers
		{
			private const int m_nstr = 2000;
			public int m_nVersion;
			public int m_nMagic;
			public int m_nIsNotEmpty;
			public int m_nType;
			/// <summary>
			/// ByValTStr embeds a fixed 2000-byte ANSI buffer. The terminator uses one byte, so at
			/// most 1999 characters arrive and longer strings are cut.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstr)]
			public string m_strDriver;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstr)]
			public string m_ConnectedTo_Node;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstr)]
			public string m_ConnectedTo_Driver;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstr)]
			public string m_ConnectedTo_CLID;
			/// <summary>
			/// By default, decimal fields marshal as 16-byte DECIMAL values.
			/// </summary>
			public decimal m_CLID;

			public decimal m_Speed;
			public decimal m_Databits;
			public decimal m_Parity;
			public decimal m_Stopbits;
			public decimal m_Handshake;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CInterOpDataStammdaten
		{
			private const int m_nstrIDF = 100;
			private const int m_nstrUsername = 100;
			private const int m_nstrKennwort = 100;
			public int m_nVersion;
			public int m_nMagic;
			public int m_nIsNotEmpty;
			public int m_nType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstrIDF)]
			public string m_strIDF;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstrKennwort)]
			public string m_strKennwort;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstrUsername)]
			public string m_strUsername;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		public struct CInterOpDataRezept
		{
			private const int m_nstrRezeptNummer = 20;
			private const int m_nstrSGVignetteNummer = 20;
			private const int m_nstrSVNr = 20;
			private const int m_nstrMessage = 100;

			public int m_nVersion;
			public int m_nMagic;
			public int m_nIsNotEmpty;
			/// <summary>
			/// Holds one of the TYPE_ constants below. A value of 0 is the empty marker that
			/// SharedMemConnectHelper.Cleanup writes.
			/// </summary>
			public int m_nType;
			/// <summary>
			/// A "D"-format GUID is exactly 36 characters; the buffer holds them and the terminator.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
			public string m_str_GUID;
			public DateTime m_dt_Timestamp;

			/// <summary>
			/// Constants are not instance fields, so declaring them mid-struct adds nothing to the
			/// layout. The 1x codes belong to recipe queries and responses, and the 2x codes belong
			/// to customer queries and responses.
			/// </summary>
			public const int TYPE_REZEPTPOSABFRAGE_EMPTY = 0;
			public const int TYPE_REZEPTPOSABFRAGE_QUERY = 10;
			public const int TYPE_REZEPTABFRAGE_RESPONSE = 11;
			public const int TYPE_REZEPTABFRAGE_RESPONSE_END = 12;
			public const int TYPE_KUNDENABFRAGE_QUERY = 20;
			public const int TYPE_KUNDENABFRAGE_RESPONSE = 21;
			
			/// <summary>
			/// Each of the three 20-byte buffers holds at most 19 characters.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstrRezeptNummer)]
			public string m_strRezeptNummer;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstrSGVignetteNummer)]
			public string m_strSGVignetteNummer;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstrSVNr)]
			public string m_strSVNummer;

			public int m_nMandantId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
			public string m_TNS;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = m_nstrMessage)]
			public string m_strMessage;
			public DateTime m_dtDatum;

			/// <summary>
			/// The 15-byte buffers allow 14 characters, and the 75-byte name and address buffers
			/// allow 74.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
			public string RezeptNr;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
			public string RezeptPosNr;

			public decimal Menge;
			public decimal MengeStueck;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
			public string PZN;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
			public string KundeNr;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
			public string SVNr;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 75)]
			public string Nachname;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 75)]
			public string Vorname;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 75)]
			public string Titel;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
			public string PLZ;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 75)]
			public string Ort;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 75)]
			public string EMail;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 75)]
			public string Strasse;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 75)]
			public string Telefon;
			public int MagistralTyp;
			/// <summary>
			/// By default, a bool field marshals as a 4-byte Win32 BOOL, not as one byte.
			/// </summary>
			public bool IsMagistral;
		}

		/// <summary>
		/// Stamps a new 36-character GUID and the local time and marks the record non-empty.
		/// m_nType, m_nVersion and m_nMagic stay 0, and every other string stays null.
		/// </summary>
		public static CInterOpDataRezept CreateCInterOpDataRezept()
		{
			return new CInterOpDataRezept()
			{
				m_str_GUID = Guid.NewGuid().ToString("D"),
				m_dt_Timestamp = DateTime.Now,
				m_nIsNotEmpty = 1
			};
		}

		/// <summary>
		/// Works like the factory above but sets m_nIsNotEmpty to 0, so the record carries an
		/// identity and a time yet still counts as empty.
		/// </summary>
		public static CInterOpDataRezept CreateCInterOpDataRezept_Empty()
		{
			return new CInterOpDataRezept()
			{
				m_str_GUID = Guid.NewGuid().ToString("D"),
				m_dt_Timestamp = DateTime.Now,
				m_nIsNotEmpty = 0
			};
		}
	}
}
