using System;
using System.Data;
using System.Threading.Tasks;
using BrasaVik;
using Xunit;
using ZaldeVan;

namespace Tests.Interop
{
	public class QueryFormatterTests
	{
		[Fact]
		public void FormatsMandantQueryAsAlignedTable()
		{
			DataTable table = new DataTable();
			table.Columns.Add("CSD_MANDT_ID", typeof(int));
			table.Columns.Add("DRAMEVAN_R_MANDT_BEZ_1_R", typeof(string));
			table.Rows.Add(1, "Hauptapotheke");
			table.Rows.Add(12, DBNull.Value);

			string text = QueryFormatter.FormatQuery(table.CreateDataReader(),
				new[] { "Mandant-Id", "Bezeichnung" }, new[] { "CSD_MANDT_ID", "DRAMEVAN_R_MANDT_BEZ_1_R" });

			string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			// Each column is as wide as its widest cell plus three spaces: "Mandant-Id" (10) gives
			// 13, "Hauptapotheke" (13) gives 16, so every line ends in padding.
			Assert.Equal("Mandant-Id   Bezeichnung     ", lines[0]);
			Assert.Equal("----------   -------------   ", lines[1]);
			Assert.Equal("1            Hauptapotheke   ", lines[2]);
			// DBNull is printed as [NULL].
			Assert.Equal("12           [NULL]          ", lines[3]);
		}

		[Fact]
		public void RefusesColumnsThatDoNotMatchTheHeader()
		{
			DataTable table = new DataTable();
			table.Columns.Add("OWNER", typeof(string));
			// Two headers against one column: the formatter returns an error text rather than
			// throwing.
			Assert.StartsWith("Fehler bei der Ausgabe", QueryFormatter.FormatQuery(table.CreateDataReader(), new[] { "OWNER", "CNT" }, new[] { "OWNER" }));
		}
	}

	public class SharedMemTests
	{
		[Fact]
		public async Task RecordIsHandedOverAndAcknowledgedByEmptyingTheBlock()
		{
			// The /getait1stammdaten hand-over: the helper writes and waits, the program reads and empties the block.
			string memName = Guid.NewGuid().ToString("D");
			// Both sides open the same names; the helper side passes false, the program side true.
			using (var helperSide = new CSharedMem<SharedMemInterop.CInterOpDataStammdaten>("TORVANORConnectStammdaten", memName, false))
			using (var programSide = new CSharedMem<SharedMemInterop.CInterOpDataStammdaten>("TORVANORConnectStammdaten", memName, true))
			{
				var record = new SharedMemInterop.CInterOpDataStammdaten { m_strIDF = "1234567", m_strUsername = "apo", m_nIsNotEmpty = 1 };
				Task<bool> write = Task.Run(() => helperSide.WriteAndWaitOnRead(record));

				var read = default(SharedMemInterop.CInterOpDataStammdaten);
				// Polls up to 100 times 20 ms, about 2 s, until the record is marked as filled.
				for (int i = 0; i < 100 && read.m_nIsNotEmpty == 0; i++)
				{
					Assert.True(programSide.Read(ref read));
					await Task.Delay(20);
				}
				Assert.Equal("1234567", read.m_strIDF);
				Assert.Equal("apo", read.m_strUsername);
				// The writer stays blocked until the block is emptied.
				Assert.False(write.IsCompleted);

				// Writing an empty record is the acknowledgement that releases the writer.
				Assert.True(programSide.Write(new SharedMemInterop.CInterOpDataStammdaten()));
				Assert.True(await write);
			}
		}

		[Fact]
		public void OpeningABlockNobodyCreatedReadsNothing()
		{
			using (var programSide = new CSharedMem<SharedMemInterop.CInterOpDataRezept>("TORVANORConnect", Guid.NewGuid().ToString("D"), true))
			{
				SharedMemInterop.CInterOpDataRezept read = default(SharedMemInterop.CInterOpDataRezept);
				// Under a fresh name nobody created the block, so reading and writing both report
				// false instead of throwing.
				Assert.False(programSide.Read(ref read));
				Assert.False(programSide.Write(read));
			}
		}
	}
}
