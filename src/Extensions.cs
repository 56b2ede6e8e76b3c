using System;
using System.Data;
using System.Linq;
using System.ComponentModel;

namespace MilaLia.Utilizadores
{
  internal static class Extensions
  {
    /// <summary>
    /// Pede uma 'substring' contra falhas em alguns dos valores.
    /// </summary>
    /// <param name="value">string.</param>
    /// <param name="length">tamanho máximo da substring.</param>
    /// <returns></returns>
    public static string ToSafeSubstring(this string value, int length)
    {
      return ToSafeSubstring(value, 0, length);
    }
    /// <summary>
    /// Pede uma 'substring' contra falhas em alguns dos valores.
    /// </summary>
    /// <param name="value">string.</param>
    /// <param name="startIndex">indice da substring.</param>
    /// <param name="length">tamanho máximo da substring.</param>
    /// <returns></returns>
    public static string ToSafeSubstring(this string value, int startIndex, int length)
    {
      if (string.IsNullOrEmpty(value))
        return string.Empty;

      // The length is clamped to what is left after the start index and never below zero, so "abc"
      // with length 10 gives "abc".
      var subLength = Math.Min(length, value.Length - startIndex);
      if (subLength < 0)
        subLength = 0;

      return value.Substring(startIndex, subLength);
    }

    /// <summary>
    /// Finds the enum member whose Description attribute equals the text, or default(T) if none
    /// does. If two members share a description, SingleOrDefault throws.
    /// </summary>
    public static T GetEnumValueFromDescription<T>(this string description)
    {
      var type = typeof(T);
      if (!type.IsEnum)
        throw new ArgumentException();
      var field = type.GetFields()
                      .SelectMany(f => f.GetCustomAttributes(typeof(DescriptionAttribute), false), (f, a) => new { Field = f, Att = a })
                      .Where(a => ((DescriptionAttribute)a.Att).Description == description).SingleOrDefault();
      return field == null ? default(T) : (T)field.Field.GetRawConstantValue();
    }
  }
}
