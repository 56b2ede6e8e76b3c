// Stand-in for the maker's MilaLia.Core library (not available here): the extension methods the
// project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace MilaLia.Core.Extensions
{
  public static class CoreExtensions
  {
    /// <summary>
    /// The [Description] text of an enum member, or its name where it has none.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
      var field = value.GetType().GetField(value.ToString());
      var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
      return attribute?.Description ?? value.ToString();
    }

    /// <summary>
    /// Doubles single quotes, as a SQL string literal needs.
    /// </summary>
    public static string EscapeToSql(this string value)
    {
      return value?.Replace("'", "''");
    }

    public static string To_yyyymmdd_ZeroPadded(this DateTime value)
    {
      return value.ToString("yyyyMMdd");
    }

    public static string FormatWith(this string format, params object[] args)
    {
      return string.Format(format, args);
    }
  }
}

namespace MilaLia.Core.Extensions.Data
{
  public static class DataExtensions
  {
    /// <summary>
    /// The first row's first cell, or the default where there is no row or the cell is null.
    /// </summary>
    public static T FirstCell<T>(this DataTable table, T defaultValue)
    {
      if (table.Rows.Count == 0)
        return defaultValue;
      return Convert(table.Rows[0][0], defaultValue);
    }

    /// <summary>
    /// The row's value in the column, or the default where the column is missing or null.
    /// </summary>
    public static T Try<T>(this DataRow row, string column, T defaultValue)
    {
      if (!row.Table.Columns.Contains(column))
        return defaultValue;
      return Convert(row[column], defaultValue);
    }

    /// <summary>
    /// The first column as key and the second as value.
    /// </summary>
    public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this DataTable table)
    {
      var result = new Dictionary<TKey, TValue>();
      foreach (DataRow row in table.Rows)
        result[Convert(row[0], default(TKey))] = Convert(row[1], default(TValue));
      return result;
    }

    /// <summary>
    /// The distinct non-null values of an integer column.
    /// </summary>
    public static IEnumerable<int> Distinct(this DataTable table, string column)
    {
      return table.Rows.Cast<DataRow>().Where(r => r[column] != DBNull.Value).Select(r => System.Convert.ToInt32(r[column])).Distinct().ToList();
    }

    private static T Convert<T>(object value, T defaultValue)
    {
      if (value == null || value == DBNull.Value)
        return defaultValue;
      return (T)System.Convert.ChangeType(value, typeof(T));
    }
  }
}
