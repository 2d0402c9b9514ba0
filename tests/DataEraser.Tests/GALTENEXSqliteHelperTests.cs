using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using GALTENEX.Common.Data;
using Xunit;

namespace DataEraser.Tests
{
	// Part 003: job L6 (GALTENEX.Common.Data.SqliteHelper: rows to objects through DataSerializer).
	public class GALTENEXSqliteHelperTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "GALTENEXSqlite" + Guid.NewGuid().ToString("N"));

		public GALTENEXSqliteHelperTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		public class Note
		{
			public long Id;
			public string Title { get; set; }
			public string Missing;
		}

		[Fact]
		public void RowsBecomeObjects()
		{
			string path = Path.Combine(folder, "notes.sqlite");
			Assert.True(SqliteHelper.CreateNewDB(path));
			using (var helper = new SqliteHelper(path))
			{
				helper.ExecuteNonQuery("CREATE TABLE ZNOTE (Id INTEGER PRIMARY KEY, Title TEXT)");
				helper.ExecuteNonQuery("INSERT INTO ZNOTE (Id, Title) VALUES (@id, @title)",
					new SQLiteParameter("@id", 7), new SQLiteParameter("@title", "shopping"));
				helper.ExecuteNonQuery("INSERT INTO ZNOTE (Id, Title) VALUES (8, NULL)");

				var notes = helper.ExecuteDataList<Note>("SELECT Id, Title FROM ZNOTE ORDER BY Id");
				Assert.Equal(2, notes.Count);
				Assert.Equal(7, notes[0].Id);
				Assert.Equal("shopping", notes[0].Title);
				Assert.Null(notes[0].Missing);
				Assert.Null(notes[1].Title);

				Assert.Equal(8, helper.ExecuteDataItem<Note>("SELECT Id FROM ZNOTE WHERE Title IS NULL").Id);
				Assert.Null(helper.ExecuteDataItem<Note>("SELECT Id FROM ZNOTE WHERE Id = 99"));
				Assert.True(helper.TableExists("ZNOTE"));
				Assert.False(helper.TableExists("ZNOTEBODY"));
			}

			bool exists;
			Assert.False(SqliteHelper.IsEncryptedDB(path, out exists));
			Assert.True(exists);
		}

		[Fact]
		public void UpdateDataListInsertsTheListsRows()
		{
			string path = Path.Combine(folder, "notes.sqlite");
			Assert.True(SqliteHelper.CreateNewDB(path));
			using (var helper = new SqliteHelper(path))
			{
				helper.ExecuteNonQuery("CREATE TABLE ZNOTE (Id INTEGER PRIMARY KEY, Title TEXT)");
				Assert.Equal(2, helper.UpdateDataList("ZNOTE", new List<Note> { new Note { Id = 1, Title = "a" }, new Note { Id = 2, Title = "b" } }));
				Assert.Equal(2, helper.ExecuteDataList<Note>("SELECT Id, Title FROM ZNOTE").Count);
			}
		}

		[Fact]
		public void CachedQueriesAndTablesWorkAgainAfterDisConnect()
		{
			string path = Path.Combine(folder, "notes.sqlite");
			Assert.True(SqliteHelper.CreateNewDB(path));
			using (var helper = new SqliteHelper(path))
			{
				helper.ExecuteNonQuery("CREATE TABLE ZNOTE (Id INTEGER PRIMARY KEY, Title TEXT)");
				Assert.Equal(1, helper.UpdateDataList("ZNOTE", new List<Note> { new Note { Id = 1, Title = "a" } }));
				Assert.Single(helper.ExecuteDataList<Note>("SELECT Id, Title FROM ZNOTE"));
				helper.DisConnect();
				Assert.Equal(1, helper.UpdateDataList("ZNOTE", new List<Note> { new Note { Id = 2, Title = "b" } }));
				Assert.Equal(2, helper.ExecuteDataList<Note>("SELECT Id, Title FROM ZNOTE").Count);
			}
		}

		[Fact]
		public void UpdateDataTableAsTheFirstUpdateInsertsTheCallersRow()
		{
			string path = Path.Combine(folder, "notes.sqlite");
			Assert.True(SqliteHelper.CreateNewDB(path));
			using (var helper = new SqliteHelper(path))
			{
				helper.ExecuteNonQuery("CREATE TABLE ZNOTE (Id INTEGER PRIMARY KEY, Title TEXT)");
				var table = helper.ExecuteDataTable("SELECT * FROM ZNOTE LIMIT 0");
				table.Rows.Add(3L, "c");
				Assert.Equal(1, helper.UpdateDataTable("ZNOTE", table));
				Assert.Equal("c", helper.ExecuteDataItem<Note>("SELECT Id, Title FROM ZNOTE WHERE Id = 3").Title);
			}
		}

		[Fact]
		public void AFailingCommandInExecuteRollsBackTheCommandsBeforeIt()
		{
			string path = Path.Combine(folder, "notes.sqlite");
			Assert.True(SqliteHelper.CreateNewDB(path));
			using (var helper = new SqliteHelper(path))
			{
				helper.ExecuteNonQuery("CREATE TABLE ZNOTE (Id INTEGER PRIMARY KEY, Title TEXT)");
				Assert.Throws<SQLiteException>(() => helper.Execute(new[] { "INSERT INTO ZNOTE (Id, Title) VALUES (1, 'a')", "INSERT INTO ZNOBODY VALUES (1)" }, null));
				Assert.Equal(0, helper.ExecuteDataList<Note>("SELECT Id, Title FROM ZNOTE").Count);
			}
		}

		[Fact]
		public void AFileThatIsNoDatabaseIsRefused()
		{
			string path = Path.Combine(folder, "text.sqlite");
			File.WriteAllText(path, "This file is not a database, only some text in it.");

			bool exists;
			Assert.True(SqliteHelper.IsEncryptedDB(path, out exists));
			Assert.True(exists);
			Assert.False(SqliteHelper.IsEncryptedDB(Path.Combine(folder, "none.sqlite"), out exists));
			Assert.False(exists);

			using (var helper = new SqliteHelper(path))
			{
				var error = Assert.Throws<SQLiteException>(() => helper.ExecuteDataTable("SELECT * FROM sqlite_master"));
				Assert.Equal(SQLiteErrorCode.NotADb, error.ResultCode);
			}
		}
	}
}
