/*
 * xUnit tests that check DataHelper's results against a small items table with rows 1 bolt 0.5, 2
 * nut 0.25 and 3 washer 0.25. DataHelper reads the static DBConnectionString when it is
 * constructed, so the test constructor sets that string first, then builds the helper and loads
 * the schema and rows through it. Dispose clears the shared string and deletes the database file.
 * Column and Names turn result cells into strings, which lets the asserts compare plain arrays.
 * Several tests first insert configuration rows into schema.sql's tables (dbfindsetui,
 * datalistdetail, form, configs, MaxNumbers) and then read them back through the helper.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using WFDataHelper;
using Xunit;

namespace WFDataHelper.Tests
{
    // Each test gets a fresh database (a new service on the stand-in) with schema.sql and a table of its own.
    public class DataHelperTests : IDisposable
    {
        /// <summary>
        /// The GUID's "N" format is 32 hex digits with no dashes, so each instance gets a file name
        /// of its own, test plus those digits plus .db, in the working directory.
        /// </summary>
        private readonly string service = "test" + Guid.NewGuid().ToString("N");
        private readonly DataHelper helper;

        public DataHelperTests()
        {
            DataHelper.DBConnectionString = "Data Source=localhost/" + service + ";User ID=APP_USER;Password=YOUR_PASSWORD";
            helper = new DataHelper();
            helper.ExecuteSQLTran(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")).Split(';'));
            // The added and note columns stay null in every row, and later asserts rely on these
            // three rows and their order by id.
            helper.ExecuteSQLTran("create table items (id NUMBER, name VARCHAR2(50), price FLOAT, added DATE, note CLOB)",
                "insert into items (id, name, price) values (1, 'bolt', 0.5)",
                "insert into items (id, name, price) values (2, 'nut', 0.25)",
                "insert into items (id, name, price) values (3, 'washer', 0.25)");
        }

        public void Dispose()
        {
            // The field is static, so it is reset here to keep the next helper from reusing this
            // test's database.
            DataHelper.DBConnectionString = null;
            File.Delete(service + ".db");
        }

        private static string[] Column(DataTable table, int column = 0)
        {
            // row[column].ToString() turns DBNull into "" and numbers into their default text,
            // such as 0.25 into "0.25".
            return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        private string[] Names(string condition = "1=1")
        {
            // The condition is pasted before " order by id", so it goes raw into the where clause;
            // the default 1=1 gives every name in id order.
            return Column(helper.getFieldsDatasByCondition("items", new[] { "name" }, condition + " order by id"));
        }

        [Fact]
        public void ConnectsToTheConfigFileUnlessSetAndPrintsAFailure()
        {
            DataHelper.DBConnectionString = null;
            // With no string set, the helper reaches the database named in the config file, which
            // has no ITEMS table.
            Assert.False(new DataHelper().CheckExist("cols", "table_name = 'ITEMS'"));

            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            DataHelper.DBConnectionString = "Data Source=localhost/no/such/folder;User ID=APP_USER;Password=YOUR_PASSWORD";
            new DataHelper();
            // Console output is restored before asserting, so the assert's own output is not
            // captured.
            Console.SetOut(console);
            Assert.NotEqual("", printed.ToString().Trim());
        }

        [Fact]
        public void GivesColumnTypesAndASampleRowOfThem()
        {
            DataTable types = helper.GetColumnDataType("items");
            Assert.Equal(new[] { "ID", "NAME", "PRICE", "ADDED", "NOTE" }, Column(types, 0));
            // The cols view upper-cases names and cuts each type at '(', so VARCHAR2(50) reads as
            // VARCHAR2.
            Assert.Equal(new[] { "NUMBER", "VARCHAR2", "FLOAT", "DATE", "CLOB" }, Column(types, 1));

            DataTable sample = helper.DataTypeColumnToDataTable(types);
            // The sample row holds a fixed placeholder for each type: "0" for NUMBER, "1" for
            // FLOAT, today's date as yyyy-MM-dd for DATE, and fixed texts for VARCHAR2 and CLOB.
            Assert.Equal(new object[] { "0", "这是一段文字", "1", DateTime.Now.ToString("yyyy-MM-dd"), "一段长文字" }, sample.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void GivesTheFirstValueOrEmptyWhenNoRowMatches()
        {
            // Two rows match price = 0.25 and only the first, nut, comes back; no match gives ""
            // rather than null.
            Assert.Equal("nut", helper.getFieldDataByCondition("items", "name", "price = 0.25"));
            Assert.Equal("", helper.getFieldDataByCondition("items", "name", "id = 9"));
        }

        [Fact]
        public void BindsEachQuestionMarkOrRefusesSqlWithoutOne()
        {
            // Each ? is bound in order, 0.25 and then 2, so only id 3 with price 0.25 matches.
            DataTable rows = (DataTable)helper.ExecutePrintSQL("select name from items where price = ? and id > ?", "0.25", "2");
            Assert.Equal(new[] { "washer" }, Column(rows));
            // Without a ? the method returns a message string instead of a DataTable, which is why
            // its result is typed object.
            Assert.Equal("参数错误，请检查SQL语句", helper.ExecutePrintSQL("select name from items"));
        }

        [Fact]
        public void CountsRows()
        {
            Assert.Equal(3, helper.getRowCount("items"));
            Assert.Equal(2, helper.getRowCount("items", "price = 0.25"));
            Assert.True(helper.CheckExist("items", "name = 'nut'"));
            Assert.False(helper.CheckExist("items", "name = 'pin'"));
            // The distinct prices are 0.5 and 0.25, which makes two.
            Assert.Equal(2, helper.GetDistinctRowCount("items", "price"));
        }

        [Fact]
        public void GivesAtMostOneRowForTheFirstRow()
        {
            DataTable row = helper.getFieldsDataByCondition("items", new[] { "id", "name" }, "price = 0.25");
            Assert.Equal(new object[] { 2L, "nut" }, row.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void GivesRowsByConditionAndAllRowsOfFields()
        {
            Assert.Equal(new[] { "nut", "washer" }, Names("price = 0.25"));
            // This overload takes its fields as one comma-separated string, not an array.
            DataTable all = helper.getFieldsDatas("items", "id,name");
            Assert.Equal(new[] { "1", "2", "3" }, Column(all, 0));
            Assert.Equal(new[] { "bolt", "nut", "washer" }, Column(all, 1));
        }

        [Fact]
        public void GivesAPageNamedByAliasesAndCaptionedByColumns()
        {
            // The first number is the page and the second its size: page 2 of size 2 holds only
            // the third row, washer. Each alias becomes the column name and the expression before
            // "as" its caption, while price has no alias and keeps its own name for both.
            DataTable page = helper.getFieldsDatasByPageing("items", "id as Code, name as Class, price", 2, 2, "Item");
            Assert.Equal(new[] { "Code", "Class", "price" }, page.Columns.Cast<DataColumn>().Select(col => col.ColumnName));
            Assert.Equal(new[] { "id", "name", "price" }, page.Columns.Cast<DataColumn>().Select(col => col.Caption));
            Assert.Equal(new[] { "washer" }, Column(page, 1));

            // The filter leaves nut and washer, and page 2 of size 1 holds washer alone.
            DataTable filtered = helper.getFieldsDatasByPageing("items", "id as Code, name as Title", 2, 1, "Item", "price = 0.25");
            Assert.Equal(new[] { "washer" }, Column(filtered, 1));
        }

        [Fact]
        public void InsertsEachRowOfADataTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id");
            table.Columns.Add("name");
            table.Rows.Add("4", "pin");
            table.Rows.Add("5", "rivet");
            // The DataTable's column names are used as the items columns, so ids 4 and 5 are
            // added.
            helper.InsertDataTable(table, "items");
            Assert.Equal(new[] { "pin", "rivet" }, Names("id > 3"));
        }

        [Fact]
        public void SavesAnEditedGrid()
        {
            DataTable grid = helper.getFieldsDatasByCondition("items", new[] { "id", "name" }, "id <= 2");
            grid.Columns.Add("nam");
            grid.Rows[0]["name"] = "big bolt";
            grid.Rows.Add(DBNull.Value, "screw", "x");
            // Row 0 was edited, so it is updated by its id. The added row has no id, so it goes
            // through the insert SQL, whose subquery gives max(id) + 1 = 4, and only :name is
            // bound from it. The nam column is not in items, so it is removed from the grid and
            // its "x" is dropped.
            helper.UpDateTableByCondition(grid, "items", "id", "insert into items (id, name) values ((select max(id) + 1 from items), :name)");
            Assert.False(grid.Columns.Contains("nam"));
            Assert.Equal(new[] { "big bolt", "nut", "washer", "screw" }, Names());

            // A table made by hand: its rows are new to the DataTable, and a text may read as a date.
            DataTable made = new DataTable();
            made.Columns.Add("id");
            made.Columns.Add("name");
            made.Rows.Add("2", "nut");
            made.Rows.Add("3", "2024-01-05");
            helper.UpDateTableByCondition(made, "items", "id");
            // Both rows carry ids that already exist, so they update ids 2 and 3 instead of adding
            // rows: nut stays as it is, washer becomes "2024-01-05", and screw keeps id 4.
            Assert.Equal(new[] { "big bolt", "nut", "2024-01-05", "screw" }, Names());

            helper.UpDateTableByCondition(null, "items", "id");
            // A null table changes nothing, so the four rows remain.
            Assert.Equal(4, helper.getRowCount("items"));
        }

        [Fact]
        public void GivesFindWindowColumnsOrNull()
        {
            // The values are caller, field, captions, column names and table. Captions are
            // separated by '#' and only the text before each ',' is kept, so "Code,x#Name,y" gives
            // Code and Name for the columns id and name.
            helper.ExecuteSQLTran("insert into dbfindsetui values ('Item', 'supplier', 'Code,x#Name,y', 'id#name', 'items')");
            DataTable find = helper.GetDbFindDataTable("supplier", "Item");
            Assert.Equal(new[] { "id", "name" }, find.Columns.Cast<DataColumn>().Select(col => col.ColumnName));
            Assert.Equal(new[] { "Code", "Name" }, find.Columns.Cast<DataColumn>().Select(col => col.Caption));
            // With no row for the field buyer, the result is null.
            Assert.Null(helper.GetDbFindDataTable("buyer", "Item"));
        }

        [Fact]
        public void GivesConfiguredDataNamedByCaption()
        {
            helper.ExecuteSQLTran("insert into datalistdetail values (1, 'Item', 'id', 'Code', 'items')",
                "insert into datalistdetail values (2, 'Item', 'name', 'Title', 'items')",
                "insert into form values (10, 'Item')", "insert into formdetail values (10, 'name', 'Title', 'items')",
                "insert into detailgrid values ('Item', 'price', 'Price', 'items')");
            // Here the caption becomes the column name and the field becomes the caption, the
            // reverse of the find table above.
            DataTable list = helper.GetConfigureData("Item", "DATALIST");
            Assert.Equal(new[] { "Code", "Title" }, list.Columns.Cast<DataColumn>().Select(col => col.ColumnName));
            Assert.Equal(new[] { "id", "name" }, list.Columns.Cast<DataColumn>().Select(col => col.Caption));
            Assert.Equal(new[] { "bolt", "nut", "washer" }, Column(list, 1));

            // FORM joins form to formdetail on 10 for the caller Item; the condition id = 2
            // selects nut.
            Assert.Equal(new[] { "nut" }, Column(helper.GetConfigureData("Item", "FORM", "id = 2")));
            DataTable grid = helper.GetConfigureData("Item", "DETAILGRID");
            Assert.Equal("Price", grid.Columns[0].ColumnName);
            Assert.Equal(new[] { "0.5", "0.25", "0.25" }, Column(grid));
            // An unknown caller gives a table with no columns rather than null, for DATALIST and
            // for FORM alike.
            Assert.Empty(helper.GetConfigureData("Order", "DATALIST").Columns);
            Assert.Empty(helper.GetConfigureData("Order", "FORM", "id = 2").Columns);
        }

        [Fact]
        public void ExecutesEachKindOfStatementWithNamedParameters()
        {
            // The values bind in order to the names as they appear in the SQL, here :id and then
            // :name.
            helper.ExecuteSql("insert into items (id, name) values (:id,:name)", "insert", "4", "bolt");
            // Both the new row 4 and row 1 are named bolt, so two rows change and the count 2 is
            // returned.
            Assert.Equal(2, helper.ExecuteSql("update items set price = :price where name = :name", "update", "2", "bolt"));
            // A select returns a DataTable, while update and delete return the number of affected
            // rows.
            Assert.Equal(new[] { "1", "4" }, Column((DataTable)helper.ExecuteSql("select id from items where price = :price order by id", "select", "2")));
            Assert.Equal(2, helper.ExecuteSql("delete from items where name = :name", "delete", "bolt"));
            // Both bolts are gone and nut stays, so the counts add up to 1.
            Assert.Equal(1, helper.getRowCount("items", "name = 'nut'") + helper.getRowCount("items", "name = 'bolt'"));
        }

        [Fact]
        public void ChecksAStatementByRunningIt()
        {
            // Row 1 still reads bolt after the check, so the check leaves the data unchanged; an
            // unknown table throws.
            helper.CheckSQL("update items set name = ? where id = 1 or name = ?");
            Assert.Equal("bolt", helper.getFieldDataByCondition("items", "name", "id = 1"));
            Assert.ThrowsAny<Exception>(() => helper.CheckSQL("select * from nowhere"));
        }

        [Fact]
        public void GivesTheSerialNumberThenCountsItUp()
        {
            helper.ExecuteSQLTran("insert into MaxNumbers values ('Item', 7)");
            // The stored number is returned first and then counted up; a caller with no MaxNumbers
            // row gives "".
            Assert.Equal("7", helper.GetSerialNumberByCaller("Item"));
            Assert.Equal("8", helper.GetSerialNumberByCaller("Item"));
            Assert.Equal("", helper.GetSerialNumberByCaller("Order"));
        }

        [Fact]
        public void DeletesRowsById()
        {
            helper.DeleteDataByID("items", "id", new[] { "1", "3" });
            Assert.Equal(new[] { "nut" }, Names());
        }

        [Fact]
        public void GivesTheNextValueOfASequence()
        {
            Assert.Equal("1", helper.GetSEQ("item_seq"));
            Assert.Equal("2", helper.GetSEQ("item_seq"));
        }

        [Fact]
        public void InsertsOneRowForEachElementOfTheValues()
        {
            string insert = "insert into items (id, name) values (:id, :name)";
            // BatchInsert takes the names as object[] and BatchInsertDataTable takes them as
            // string[]; in both, element k of every value array makes row k.
            helper.BatchInsert(insert, new object[] { "id", "name" }, new object[] { "4", "5" }, new object[] { "pin", "rivet" });
            helper.BatchInsertDataTable(insert, new[] { "id", "name" }, new object[] { "6", "7" }, new object[] { "nail", "screw" });
            Assert.Equal(new[] { "pin", "rivet", "nail", "screw" }, Names("id > 3"));
        }

        [Fact]
        public void GivesTheCallersDataListFieldsInOrder()
        {
            helper.ExecuteSQLTran("insert into datalistdetail values (2, 'Item', 'name', 'Title', 'items')",
                "insert into datalistdetail values (1, 'Item', 'id', 'Code', 'items')",
                "insert into datalistdetail values (3, 'Order', 'price', 'Price', 'items')");
            // The fields come in dld_id order, not in the order they were inserted, and the Order
            // caller's row is left out.
            Assert.Equal("id,name", helper.GetDataList("items", "Item"));
        }

        [Fact]
        public void GivesAConfigurationValueOrEmpty()
        {
            helper.ExecuteSQLTran("insert into configs values ('pageSize', 'Item', '20')");
            Assert.Equal("20", helper.GetConfig("pageSize", "Item"));
            Assert.Equal("", helper.GetConfig("pageSize", "Order"));
        }

        [Fact]
        public void UpdatesByCondition()
        {
            // The arguments are table, set clause and where clause, so both rows priced 0.25
            // become 1 and print as "1".
            helper.UpdateByCondition("items", "price = 1", "price = 0.25");
            Assert.Equal(new[] { "0.5", "1", "1" }, Column(helper.getFieldsDatasByCondition("items", new[] { "price" }, "1=1 order by id")));
        }

        [Fact]
        public void CallsAProcedureOnceOrOncePerRowOfValues()
        {
            // On the stand-in, a procedure is a view whose INSTEAD OF INSERT trigger is its body.
            helper.ExecuteSQLTran("create view add_item as select 0 as id, '' as name",
                "create trigger add_item_body instead of insert on add_item begin "
                    + "insert into items (id, name) values (coalesce(new.id, 9), coalesce(new.name, 'blank')); end");
            helper.CallProcedure("add_item");
            // With array values the procedure runs once per element, adding 4 pin and 5 rivet; in
            // id order the names read pin, rivet, blank.
            helper.CallProcedure("add_item", new object[] { "id", "name" }, new object[] { "4", "5" }, new object[] { "pin", "rivet" });
            Assert.Equal(new[] { "pin", "rivet", "blank" }, Names("id > 3"));
        }

        [Fact]
        public void RollsBackATransactionWhenAStatementFails()
        {
            // The failure comes back as a plain Exception carrying the database message, and the
            // delete before it is rolled back, so all three rows remain.
            Exception failure = Assert.Throws<Exception>(() => helper.ExecuteSQLTran("delete from items", "insert into nowhere values (1)"));
            Assert.Contains("nowhere", failure.Message);
            Assert.Equal(3, helper.getRowCount("items"));
        }

        [Fact]
        public void ReadsParameterNamesFromSql()
        {
            // Names are read after each ':' in the order they appear, with or without a space
            // before them.
            Assert.Equal(new[] { "id", "name", "price" }, DataHelper.GetParamFromSQL("insert into items values (:id,:name, :price)"));
        }
    }
}
