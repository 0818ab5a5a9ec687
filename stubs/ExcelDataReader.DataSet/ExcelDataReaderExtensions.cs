// Stands in for the ExcelDataReader.DataSet package: reads every sheet into a DataTable whose columns are Column0, Column1, ...
using System.Data;

namespace ExcelDataReader;

public static class ExcelDataReaderExtensions
{
    public static DataSet AsDataSet(this IExcelDataReader reader)
    {
        var result = new DataSet();
        do
        {
            var table = new DataTable(reader.Name);
            while (reader.Read())
            {
                for (int i = table.Columns.Count; i < reader.FieldCount; i++)
                    table.Columns.Add("Column" + i, typeof(object));
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                table.Rows.Add(values.Select(v => v ?? DBNull.Value).ToArray());
            }
            result.Tables.Add(table);
        } while (reader.NextResult());
        return result;
    }
}
