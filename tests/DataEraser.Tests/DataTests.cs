using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;

namespace DataEraser.Tests
{
	// Part 002: jobs L6 (SQLite helper, rows <-> objects) and L7 (data items with change tracking).
	public class DataTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "DataTests" + Guid.NewGuid().ToString("N"));

		public DataTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		public class Person
		{
			public long Id;
			public string Name { get; set; }
			public int Age;
		}

		public class Rec : DataRecord
		{
			public string Name;
		}

		public class Item : DataItem<Rec>
		{
			public Item(string name) : base(new Rec { Name = name }) { }
		}

		[Fact]
		public void SqliteHelperWritesAnObjectAndReadsRowsBackAsObjects()
		{
			using (var helper = new SqliteHelper(Path.Combine(folder, "people.db")))
			{
				helper.ExecuteNonQuery("create table person (Id integer primary key, Name text, Age integer)");
				helper.ExecuteNonQuery("insert into person (Name, Age) values (@n, @a)", new SQLiteParameter("@n", "Ann"), new SQLiteParameter("@a", 31));
				Assert.Equal(1, helper.UpdateTableByDataItem("person", DataItemState.Added, new Person { Id = 2, Name = "Bob", Age = 40 }));

				List<Person> people = helper.ExecuteDataList<Person>("select * from person order by Id");
				Assert.Equal(new[] { "Ann", "Bob" }, people.Select(p => p.Name));
				Assert.Equal(new[] { 31, 40 }, people.Select(p => p.Age));
				Assert.Equal(2L, helper.ExecuteInt64Scalar("select count(*) from person"));
				Assert.True(helper.TableExists("person"));
				Assert.False(helper.TableExists("nothing"));
			}
		}

		[Fact]
		public void UpdateDataListInsertsTheListsRows()
		{
			using (var helper = new SqliteHelper(Path.Combine(folder, "people.db")))
			{
				helper.ExecuteNonQuery("create table person (Id integer primary key, Name text, Age integer)");
				var people = new List<Person> { new Person { Id = 1, Name = "Ann", Age = 31 }, new Person { Id = 2, Name = "Bob", Age = 40 } };
				Assert.Equal(2, helper.UpdateDataList("person", people));
				Assert.Equal(new[] { "Ann", "Bob" }, helper.ExecuteDataList<Person>("select * from person order by Id").Select(p => p.Name));
			}
		}

		[Fact]
		public void UpdateDataTableAsTheFirstUpdateInsertsTheCallersRow()
		{
			using (var helper = new SqliteHelper(Path.Combine(folder, "people.db")))
			{
				helper.ExecuteNonQuery("create table person (Id integer primary key, Name text, Age integer)");
				var table = helper.ExecuteDataTable("select * from person limit 0");
				table.Rows.Add(1L, "Ann", 31L);
				Assert.Equal(1, helper.UpdateDataTable("person", table));
				Assert.Equal("Ann", helper.ExecuteDataList<Person>("select * from person").Single().Name);
			}
		}

		[Fact]
		public void AStringPropertyIsWrittenToABlobColumnAsText()
		{
			using (var helper = new SqliteHelper(Path.Combine(folder, "people.db")))
			{
				helper.ExecuteNonQuery("create table person (Id integer primary key, Name blob, Age integer)");
				Assert.Equal(1, helper.UpdateTableByDataItem("person", DataItemState.Added, new Person { Id = 1, Name = "Ann", Age = 31 }));
				Assert.Equal("Ann", helper.ExecuteDataList<Person>("select * from person").Single().Name);
			}
		}

		[Fact]
		public void AFailingCommandInExecuteRollsBackTheCommandsBeforeIt()
		{
			using (var helper = new SqliteHelper(Path.Combine(folder, "people.db")))
			{
				helper.ExecuteNonQuery("create table person (Id integer primary key, Name text, Age integer)");
				Assert.Throws<SQLiteException>(() => helper.Execute(new[] { "insert into person (Id, Name) values (1, 'Ann')", "insert into nobody values (1)" }, null));
				Assert.Equal(0L, helper.ExecuteInt64Scalar("select count(*) from person"));
			}
		}

		[Fact]
		public void ADeletedItemDeletesItsRow()
		{
			using (var helper = new SqliteHelper(Path.Combine(folder, "people.db")))
			{
				helper.ExecuteNonQuery("create table person (Id integer primary key, Name text, Age integer)");
				helper.ExecuteNonQuery("insert into person (Id, Name, Age) values (1, 'Ann', 31)");
				Assert.Equal(1, helper.UpdateTableByDataItem("person", DataItemState.Deleted, new Person { Id = 1, Name = "Ann", Age = 31 }));
				Assert.Equal(0L, helper.ExecuteInt64Scalar("select count(*) from person"));
			}
		}

		[Fact]
		public void AFileThatIsNotADatabaseFailsWithNotADb()
		{
			string path = Path.Combine(folder, "notes.db");
			File.WriteAllText(path, "plain notes, certainly not an SQLite file");
			bool exists;
			Assert.True(SqliteHelper.IsEncryptedDB(path, out exists));
			Assert.True(exists);
			using (var helper = new SqliteHelper(path))
			{
				var error = Assert.Throws<SQLiteException>(() => helper.ExecuteScalar("select count(*) from sqlite_master"));
				Assert.Equal(SQLiteErrorCode.NotADb, error.ResultCode);
			}
		}

		[Fact]
		public void EditingAnItemRaisesChangingAndChangedAndRejectRestoresIt()
		{
			var list = new DataItemList<Item, IDataItem>();
			var events = new List<string>();
			list.ItemChanging += (s, e) => events.Add("changing " + e.Action);
			list.ItemChanged += (s, e) => events.Add("changed " + e.Action);
			var item = new Item("old");
			list.Add(item);
			Assert.Equal(DataItemState.Added, item.ItemState);
			item.AcceptChanges();
			Assert.Equal(DataItemState.Unchanged, item.ItemState);

			events.Clear();
			item.BeginEdit();
			item.Record.Name = "new";
			item.EndEdit();
			Assert.Equal(new[] { "changing Change", "changed Change" }, events);
			Assert.Equal(DataItemState.Modified, item.ItemState);
			Assert.Equal("old", item.OriginalRecord.Name);
			Assert.True(list.Modified);

			item.RejectChanges();
			Assert.Equal("old", item.Record.Name);
			Assert.Equal(DataItemState.Unchanged, item.ItemState);

			item.BeginEdit();
			item.Record.Name = "newer";
			item.EndEdit();
			item.AcceptChanges();
			Assert.Equal("newer", item.OriginalRecord.Name);
			Assert.False(list.Modified);
		}

		[Fact]
		public void CancelEditUndoesARecordAssignedDuringTheEdit()
		{
			var list = new DataItemList<Item, IDataItem>();
			var item = new Item("old");
			list.Add(item);
			item.AcceptChanges();
			item.BeginEdit();
			item.Record = new Rec { Name = "new" };
			item.CancelEdit();
			Assert.Equal("old", item.Record.Name);
			Assert.Equal(DataItemState.Unchanged, item.ItemState);
		}

		[Fact]
		public void RejectingAnAddedItemOrAcceptingADeletedOneRemovesIt()
		{
			var list = new DataItemList<Item, IDataItem>();
			var added = new Item("added");
			var deleted = new Item("deleted");
			list.Add(added);
			list.Add(deleted);
			deleted.AcceptChanges();
			deleted.Delete();
			Assert.Equal(DataItemState.Deleted, deleted.ItemState);
			Assert.Equal(2, list.GetChanges().Length);

			added.RejectChanges();
			deleted.AcceptChanges();
			Assert.Empty(list);
		}

		[Fact]
		public void ASyncItemTaskAcceptsTheItemOnlyWhenItSucceeds()
		{
			var list = new DataItemList<Item, IDataItem>();
			var item = new Item("a");
			list.Add(item);
			item.AcceptChanges();
			item.BeginEdit();
			item.Record.Name = "b";
			item.EndEdit();

			SyncItemCompletedEventArgs done = null;
			Assert.False(new SyncItemAsyncTask((t, s) => false, null, null, null, (s, e) => done = e, item).Run());
			Assert.Equal(SyncResult.Failure, done.Result);
			Assert.Equal(DataItemState.Modified, item.ItemState);

			Assert.True(new SyncItemAsyncTask((t, s) => true, null, null, null, (s, e) => done = e, item).Run());
			Assert.Equal(SyncItemAction.Modify, done.Action);
			Assert.Equal(SyncResult.Succeeded, done.Result);
			Assert.Same(item, done.DataItem);
			Assert.Equal(DataItemState.Unchanged, item.ItemState);
		}
	}
}
