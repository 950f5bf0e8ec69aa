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
        private readonly string service = "test" + Guid.NewGuid().ToString("N");
        private readonly DataHelper helper;

        public DataHelperTests()
        {
            DataHelper.DBConnectionString = "Data Source=localhost/" + service + ";User ID=APP_USER;Password=YOUR_PASSWORD";
            helper = new DataHelper();
            helper.ExecuteSQLTran(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")).Split(';'));
            helper.ExecuteSQLTran("create table items (id NUMBER, name VARCHAR2(50), price FLOAT, added DATE, note CLOB)",
                "insert into items (id, name, price) values (1, 'bolt', 0.5)",
                "insert into items (id, name, price) values (2, 'nut', 0.25)",
                "insert into items (id, name, price) values (3, 'washer', 0.25)");
        }

        public void Dispose()
        {
            DataHelper.DBConnectionString = null;
            File.Delete(service + ".db");
        }

        private static string[] Column(DataTable table, int column = 0)
        {
            return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        private string[] Names(string condition = "1=1")
        {
            return Column(helper.getFieldsDatasByCondition("items", new[] { "name" }, condition + " order by id"));
        }

        [Fact]
        public void CountsRows()
        {
            Assert.Equal(3, helper.getRowCount("items"));
            Assert.Equal(2, helper.getRowCount("items", "price = 0.25"));
            Assert.True(helper.CheckExist("items", "name = 'nut'"));
            Assert.False(helper.CheckExist("items", "name = 'pin'"));
            Assert.Equal(3, helper.GetDistinctRowCount("items", "name"));
        }

        [Fact]
        public void InsertsEachRowOfADataTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id");
            table.Columns.Add("name");
            table.Rows.Add("4", "pin");
            table.Rows.Add("5", "rivet");
            helper.InsertDataTable(table, "items");
            Assert.Equal(new[] { "pin", "rivet" }, Names("id > 3"));
        }

        [Fact]
        public void ExecutesEachKindOfStatementWithNamedParameters()
        {
            helper.ExecuteSql("insert into items (id, name) values (:id,:name)", "insert", "4", "bolt");
            Assert.Equal(2, helper.ExecuteSql("update items set price = :price where name = :name", "update", "2", "bolt"));
            Assert.Equal(new[] { "1", "4" }, Column((DataTable)helper.ExecuteSql("select id from items where price = :price order by id", "select", "2")));
            Assert.Equal(2, helper.ExecuteSql("delete from items where name = :name", "delete", "bolt"));
            Assert.Equal(1, helper.getRowCount("items", "name = 'nut'") + helper.getRowCount("items", "name = 'bolt'"));
        }

        [Fact]
        public void CallsAProcedureOnceOrOncePerRowOfValues()
        {
            // On the stand-in, a procedure is a view whose INSTEAD OF INSERT trigger is its body.
            helper.ExecuteSQLTran("create view add_item as select 0 as id, '' as name",
                "create trigger add_item_body instead of insert on add_item begin "
                    + "insert into items (id, name) values (coalesce(new.id, 9), coalesce(new.name, 'blank')); end");
            helper.CallProcedure("add_item");
            helper.CallProcedure("add_item", new object[] { "id", "name" }, new object[] { "4", "5" }, new object[] { "pin", "rivet" });
            Assert.Equal(new[] { "pin", "rivet", "blank" }, Names("id > 3"));
        }
    }
}
