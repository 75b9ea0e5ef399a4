using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Linq;
using DAL;
using DAL.WaWi;
using Xunit;

namespace Tests.DAL
{
	public class ModelTests
	{
		private static readonly XNamespace C = "http://schemas.microsoft.com/ado/2008/09/edm";
		private static readonly XNamespace S = "http://schemas.microsoft.com/ado/2009/02/edm/ssdl";
		private static readonly XNamespace M = "http://schemas.microsoft.com/ado/2008/09/mapping/cs";

		// The connection strings name res://*/AIT2Suchtmittelnachweis.csdl|ssdl|msl.
		private static XElement Res(string ext)
		{
			using (Stream st = typeof(TORVANOREntities).Assembly.GetManifestResourceStream("AIT2Suchtmittelnachweis." + ext))
			{
				Assert.NotNull(st);
				return XDocument.Load(st).Root;
			}
		}

		private static string Edm(Type t)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			return t == typeof(byte[]) ? "Binary" : t.Name;
		}

		private static XElement Named(IEnumerable<XElement> items, string name)
		{
			XElement e = items.FirstOrDefault(n => (string)n.Attribute("Name") == name);
			Assert.True(e != null, name + " fehlt");
			return e;
		}

		// EF loads the EntityObject classes against the shipped model and maps them onto the
		// service's tables; Mono's System.Data.Entity has no schema resources to load a model, so
		// the test checks what EF checks: every set, scalar and navigation property of the classes
		// and every association attribute is in the model and mapped onto existing columns.
		[Fact]
		public void ShippedModelMapsTheEntityClasses()
		{
			XElement csdl = Res("csdl"), ssdl = Res("ssdl"), msl = Res("msl");
			XElement cont = csdl.Element(C + "EntityContainer");
			Assert.Equal("TORVANOREntities", (string)cont.Attribute("Name"));
			var sets = typeof(TORVANOREntities).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(ObjectSet<>)).ToList();
			Assert.Equal(18, sets.Count);
			Assert.Equal(18, cont.Elements(C + "EntitySet").Count());
			XElement storeCont = ssdl.Element(S + "EntityContainer");
			XElement map = msl.Element(M + "EntityContainerMapping");

			foreach (PropertyInfo set in sets)
			{
				Type t = set.PropertyType.GetGenericArguments()[0];
				Assert.Equal("TORVANORModel." + t.Name, (string)Named(cont.Elements(C + "EntitySet"), set.Name).Attribute("EntityType"));
				Assert.Equal(t.Name, t.GetCustomAttribute<EdmEntityTypeAttribute>().Name);
				XElement type = Named(csdl.Elements(C + "EntityType"), t.Name);
				XElement frag = Named(map.Elements(M + "EntitySetMapping"), set.Name).Descendants(M + "MappingFragment").Single();
				string table = (string)frag.Attribute("StoreEntitySet");
				XElement storeType = Named(ssdl.Elements(S + "EntityType"), ((string)Named(storeCont.Elements(S + "EntitySet"), table).Attribute("EntityType")).Split('.').Last());

				int scalars = 0;
				foreach (PropertyInfo p in t.GetProperties())
				{
					var sc = p.GetCustomAttribute<EdmScalarPropertyAttribute>();
					if (sc != null)
					{
						scalars++;
						XElement cp = Named(type.Elements(C + "Property"), p.Name);
						Assert.Equal(Edm(p.PropertyType), (string)cp.Attribute("Type"));
						Assert.Equal(sc.IsNullable, (bool)cp.Attribute("Nullable"));
						Assert.Equal(sc.EntityKeyProperty, type.Element(C + "Key").Elements().Any(k => (string)k.Attribute("Name") == p.Name));
						string col = (string)Named(frag.Elements(M + "ScalarProperty"), p.Name).Attribute("ColumnName");
						Named(storeType.Elements(S + "Property"), col);
					}
					var nav = p.GetCustomAttribute<EdmRelationshipNavigationPropertyAttribute>();
					if (nav != null)
					{
						XElement cn = Named(type.Elements(C + "NavigationProperty"), p.Name);
						Assert.Equal("TORVANORModel." + nav.RelationshipName, (string)cn.Attribute("Relationship"));
						Assert.Equal(nav.TargetRoleName, (string)cn.Attribute("ToRole"));
					}
				}
				Assert.Equal(scalars, type.Elements(C + "Property").Count());
			}

			var rels = typeof(TORVANOREntities).Assembly.GetCustomAttributes<EdmRelationshipAttribute>().ToList();
			Assert.Equal(rels.Count, csdl.Elements(C + "Association").Count());
			foreach (EdmRelationshipAttribute rel in rels)
			{
				XElement[] ends = Named(csdl.Elements(C + "Association"), rel.RelationshipName).Elements(C + "End").ToArray();
				string[] mult = { "1", "*", "0..1" };
				Assert.Equal(new[] { rel.Role1Name, "TORVANORModel." + rel.Role1Type.Name, mult[(int)rel.Role1Multiplicity == 0 ? 2 : (int)rel.Role1Multiplicity - 1] },
					new[] { (string)ends[0].Attribute("Role"), (string)ends[0].Attribute("Type"), (string)ends[0].Attribute("Multiplicity") });
				Assert.Equal(new[] { rel.Role2Name, "TORVANORModel." + rel.Role2Type.Name, mult[(int)rel.Role2Multiplicity == 0 ? 2 : (int)rel.Role2Multiplicity - 1] },
					new[] { (string)ends[1].Attribute("Role"), (string)ends[1].Attribute("Type"), (string)ends[1].Attribute("Multiplicity") });

				// The association is stored in the table of one end, by that end's key and the
				// other end's foreign key column.
				Named(cont.Elements(C + "AssociationSet"), rel.RelationshipName);
				XElement asm = Named(map.Elements(M + "AssociationSetMapping"), rel.RelationshipName);
				XElement storeTable = Named(ssdl.Elements(S + "EntityType"), (string)asm.Attribute("StoreEntitySet"));
				foreach (XElement endProp in asm.Elements(M + "EndProperty"))
				{
					Type endType = (string)endProp.Attribute("Name") == rel.Role1Name ? rel.Role1Type : rel.Role2Type;
					XElement sp = endProp.Element(M + "ScalarProperty");
					Assert.True(endType.GetProperty((string)sp.Attribute("Name")).GetCustomAttribute<EdmScalarPropertyAttribute>().EntityKeyProperty);
					Named(storeTable.Elements(S + "Property"), (string)sp.Attribute("ColumnName"));
				}
			}
		}
	}

	public class ModelQueryTests
	{
		// Mono's System.Data.Entity ships without the schema and provider-manifest resources it
		// needs to load a model, so the shipped model is loaded by the served EF (6.4.4) here,
		// from the same resources and with the connection string the program builds; the SQL
		// Server behind it is never opened.
		private const string CONN = "metadata=res://*/AIT2Suchtmittelnachweis.csdl|res://*/AIT2Suchtmittelnachweis.ssdl|res://*/AIT2Suchtmittelnachweis.msl;"
			+ "provider=System.Data.SqlClient;provider connection string=\"Data Source=.;Initial Catalog=TORVANOR;Integrated Security=True;MultipleActiveResultSets=True\"";

		private class SqlConfig : System.Data.Entity.DbConfiguration
		{
			public SqlConfig()
			{
				SetProviderServices("System.Data.SqlClient", System.Data.Entity.SqlServer.SqlProviderServices.Instance);
			}
		}

		static ModelQueryTests()
		{
			System.Data.Entity.DbConfiguration.SetConfiguration(new SqlConfig());
		}

		private static string Sql(System.Data.Entity.Core.EntityClient.EntityConnection conn, string esql)
		{
			using (var cmd = new System.Data.Entity.Core.EntityClient.EntityCommand(esql, conn))
			{
				cmd.Parameters.AddWithValue("ba", (int)BelegArt.KundenBeleg);
				return cmd.ToTraceString();
			}
		}

		// Queries over the vouchers, their lines, the substances and the SAP confirmations
		// translate to SQL over the service's tables, and every set and association is mapped.
		[Fact]
		public void ModelTranslatesQueries()
		{
			// res://* searches the loaded assemblies: DAL.dll must be loaded first.
			typeof(TORVANOREntities).ToString();
			using (var conn = new System.Data.Entity.Core.EntityClient.EntityConnection(CONN))
			{
				var cont = conn.GetMetadataWorkspace().GetEntityContainer("TORVANOREntities", System.Data.Entity.Core.Metadata.Edm.DataSpace.CSpace);
				string pos = Sql(conn, "SELECT p.PositionNr, p.Menge, p.Beleg.BelegNummer, p.StaerkeStueck.Suchtmittel.Bezeichnung FROM TORVANOREntities.Position AS p "
					+ "WHERE p.Beleg.BelegArt = @ba AND NOT p.Storniert AND p.Beleg.Kunde.Nachname IS NOT NULL AND p.Beleg.AnbruchHaupt IS NULL");
				Assert.Contains("FROM   [dbo].[Position]", pos);
				Assert.Contains("INNER JOIN [dbo].[Kunde]", pos);
				Assert.Contains("LEFT OUTER JOIN [dbo].[StaerkeStueck]", pos);
				Assert.Contains("LEFT OUTER JOIN [dbo].[Suchtmittel]", pos);
				Assert.Contains("[AnbruchZu]", pos);

				string conf = Sql(conn, "SELECT c.BelegConfNr, c.WarehouseJobNumber, c.Beleg.BelegNummer FROM TORVANOREntities.BelegConf AS c "
					+ "WHERE EXISTS(SELECT 1 FROM c.BelegConfPosition AS cp WHERE cp.Menge > 0) AND EXISTS(SELECT 1 FROM c.BelegOrigPosition AS op) ORDER BY c.BuchungsDatum DESC");
				Assert.Contains("[dbo].[BelegConfPosition]", conf);
				Assert.Contains("[dbo].[BelegOrigPosition]", conf);

				var sets = cont.BaseEntitySets.OfType<System.Data.Entity.Core.Metadata.Edm.EntitySet>().ToList();
				Assert.Equal(18, sets.Count);
				foreach (var set in sets)
					Assert.Contains("[dbo].[" + set.Name + "]", Sql(conn, "SELECT VALUE x FROM TORVANOREntities." + set.Name + " AS x"));
				foreach (var aset in cont.BaseEntitySets.OfType<System.Data.Entity.Core.Metadata.Edm.AssociationSet>())
				{
					foreach (var from in aset.AssociationSetEnds)
					{
						var to = aset.AssociationSetEnds.First(n => n != from);
						Sql(conn, "SELECT VALUE NAVIGATE(x, TORVANORModel." + aset.Name + ", " + to.Name + ", " + from.Name + ") FROM TORVANOREntities." + from.EntitySet.Name + " AS x");
					}
				}
			}
		}
	}

	public class DALHTests
	{
		private static DataTableReader Reader()
		{
			DataTable t = new DataTable();
			t.Columns.Add("Nr", typeof(int));
			t.Columns.Add("Name", typeof(string));
			t.Rows.Add(DBNull.Value, DBNull.Value);
			t.Rows.Add(7, "Apo");
			return t.CreateDataReader();
		}

		// Readers hand DBNull on as default(T), or as "" (or the caller's text) for strings.
		[Fact]
		public void ReaderValuesMapDBNull()
		{
			using (DataTableReader dr = Reader())
			{
				dr.Read();
				Assert.Equal(0, dr.GetValue<int>("Nr"));
				Assert.Null(dr.GetValue<int?>(0));
				Assert.Null(dr.GetValue<string>("Name"));
				Assert.Equal("", dr.GetValueLeerstring<string>("Name"));
				Assert.Equal("", dr.GetValueLeerstring<string>(1));
				Assert.Equal("-", dr.GetValueLeerstring<string>("Name", "-"));
				dr.Read();
				Assert.Equal(7, DALH.GetValue<int>(dr, "Nr"));
				Assert.Equal("Apo", dr.GetValueLeerstring<string>("Name"));
				Assert.Throws<InvalidCastException>(() => dr.GetValue<long>("Nr"));
			}
		}

		[Fact]
		public void ByteArraysAndPZNs()
		{
			Assert.True(new byte[] { 1, 2 }.ByteArrayEquals(new byte[] { 1, 2 }));
			Assert.False(new byte[] { 1, 2 }.ByteArrayEquals(new byte[] { 1, 3 }));
			Assert.False(new byte[] { 1 }.ByteArrayEquals(null));
			Assert.True(((byte[])null).ByteArrayEquals(null));
			Assert.Equal("0012345", "12345".PadPZN());
			Assert.Equal("123456789", "123456789".PadPZN());
			Assert.Equal("", ((string)null).PadPZN());
			Assert.Equal("Apo", "Apotheke".TopChars(3));
			Assert.Equal("eke", "Apotheke".LastChars(3));
		}

		// Each character takes two output characters; the decoder refuses text the encoder cannot
		// have written.
		[Fact]
		public void MiniCryptRoundTrip()
		{
			string text = "Prüfwert 42 ;-)";
			string enc = MiniCrypt.EncodeString(text);
			Assert.Equal(2 * text.Length, enc.Length);
			Assert.NotEqual(text, enc);
			Assert.Equal(text, MiniCrypt.DecodeString(enc));
			MiniCrypt.TestString("t", enc, text);
			Assert.Throws<Exception>(() => MiniCrypt.TestString("t", enc, "anders"));
			Assert.Throws<Exception>(() => MiniCrypt.EncodeString("€"));
		}
	}

	public class LoggingTests
	{
		// A SoapException without detail is written like any other error.
		[Fact]
		public void ExceptionTextOfSoapFaultWithoutDetail()
		{
			// The tests reference no System.Web.Services, so the type is loaded by name.
			Type soap = Type.GetType("System.Web.Services.Protocols.SoapException, System.Web.Services, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", true);
			string text = Logging.GetExceptionText((Exception)Activator.CreateInstance(soap, "Fehler", System.Xml.XmlQualifiedName.Empty));
			Assert.Contains("[Exception][Message]: Fehler", text);
		}
	}

	public class WaWiTests
	{
		// A WaWi line becomes a customer; an anonymous customer keeps its data on later lines
		// and only gets a missing SVNr filled in.
		[Fact]
		public void LinesBecomeCustomers()
		{
			AnyLineData line = new AIT2LineData { KundeNr = "17", Nachname = " Huber ", Vorname = "Eva", SVNr = "1234010180", Ort = "Wien" };
			Kunde kd = AIT2Connection.CreateKunde(line);
			Assert.Equal("Huber", kd.Nachname);
			Assert.Equal("17", kd.KundenNummer);
			Assert.Equal("1234010180", kd.SVNr);

			Kunde anon = AIT2Connection.CreateKunde(new AIT2LineData { Nachname = "<Anonymus>" });
			AIT2Connection.UpdateKunde(new AIT2LineData { Nachname = "<ANONYMUS>", Ort = "Graz", SVNr = "9999010190" }, anon);
			Assert.Null(anon.Ort);
			Assert.Equal("9999010190", anon.SVNr);

			// DRAMEVAN cuts the fields to the column widths.
			Kunde dk = DRAMEVANConnection.CreateKunde(new DRAMEVANLineData { Nachname = new string('x', 120), PLZ = "12345678901", SVNr = " 1234010180 " });
			Assert.Equal(100, dk.Nachname.Length);
			Assert.Equal(10, dk.PLZ.Length);
			Assert.Equal("1234010180", dk.SVNr);
		}
	}

	public class LagerstandInfoTests
	{
		// The stock list shows a substance in its own unit, a single piece that cannot be ordered
		// (an opened pack) in the pack's unit, no unit for zero pieces and packs otherwise.
		[Fact]
		public void StockUnits()
		{
			Assert.Equal("g", LagerstandInfo.GetEinheit("g", 10, true, true, false));
			Assert.Equal("Stk", LagerstandInfo.GetEinheit("Stk", 1, false, false, true));
			Assert.Equal("PKG", LagerstandInfo.GetEinheit("Stk", 1, true, false, true));
			Assert.Equal("", LagerstandInfo.GetEinheit("Stk", 0, true, false, false));
		}
	}
}
