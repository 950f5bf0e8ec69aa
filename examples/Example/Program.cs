// A short use of WFDataHelper.DataHelper: a product list configured for the caller "Product".
using System;
using System.Data;
using System.IO;
using System.Linq;

WFDataHelper.DataHelper helper = new WFDataHelper.DataHelper();
// cols lists every table's columns by upper-case TABLE_NAME, so this asks whether the CONFIGS
// table from schema.sql exists yet.
if (!helper.CheckExist("cols", "table_name = 'CONFIGS'"))
{
    // Splitting on ';' gives each statement of schema.sql to ExecuteSQLTran, which runs them all
    // in one transaction.
    helper.ExecuteSQLTran(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")).Split(';'));
}
if (!helper.CheckExist("cols", "table_name = 'PRODUCTS'"))
{
    helper.ExecuteSQLTran("create table products (pr_id NUMBER, pr_code VARCHAR2(20), pr_name VARCHAR2(50))");
}

// The same rows and configuration on every run.
helper.ExecuteSql("delete from products", "delete");
// The first array names the parameters, and each later array holds one parameter's values in that
// order; element k of every array makes row k, so three rows go in.
helper.BatchInsert("insert into products (pr_id, pr_code, pr_name) values (:id, :code, :name)",
    new object[] { "id", "code", "name" }, new object[] { "1", "2", "3" },
    new object[] { "P-001", "P-002", "P-003" }, new object[] { "Bolt", "Nut", "Washer" });
// After the kind of statement come the values, bound in order to the names in the SQL.
helper.ExecuteSql("delete from datalistdetail where dld_caller = :caller", "delete", "Product");
helper.BatchInsert("insert into datalistdetail (dld_id, dld_caller, dld_field, dld_caption, dld_table) values (:id, :caller, :field, :caption, :tab)",
    new object[] { "id", "caller", "field", "caption", "tab" }, new object[] { "1", "2" }, new object[] { "Product", "Product" },
    new object[] { "pr_code", "pr_name" }, new object[] { "Code", "Name" }, new object[] { "products", "products" });
helper.ExecuteSql("delete from configs where caller = :caller", "delete", "Product");
helper.ExecuteSql("insert into configs (code, caller, data) values (:code, :caller, :data)", "insert", "pageSize", "Product", "20");
helper.ExecuteSql("delete from MaxNumbers where mn_tablename = :caller", "delete", "Product");
helper.ExecuteSql("insert into MaxNumbers (mn_tablename, mn_number) values (:caller, :num)", "insert", "Product", "1001");

// Prints the caller's datalistdetail fields joined by commas in dld_id order, here
// pr_code,pr_name.
Console.WriteLine("GetDataList: " + helper.GetDataList("products", "Product"));
DataTable list = helper.GetConfigureData("Product", "DATALIST");
Console.WriteLine("GetConfigureData: " + string.Join(" | ", list.Columns.Cast<DataColumn>().Select(col => col.ColumnName)));
foreach (DataRow row in list.Rows)
{
    Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
}
Console.WriteLine("GetConfig: " + helper.GetConfig("pageSize", "Product"));
// Prints 1001 and counts the stored number up to 1002; the delete and insert above put it back to
// 1001 on every run.
Console.WriteLine("GetSerialNumberByCaller: " + helper.GetSerialNumberByCaller("Product"));
