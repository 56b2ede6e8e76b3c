/*
 * Collects validation error messages. The result is valid only while no error has been added, and
 * the errors join into one text, one message per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLia.Utilizadores.Password
{
  public class PasswordValidationResult
  {
    public List<string> ErrorList { get; set; }

    public PasswordValidationResult()
    {
      ErrorList = new List<string>();
    }

    internal void AddError(string erro)
    {
      ErrorList.Add(erro);
    }

    public bool IsValid()
    {
      return !ErrorList.Any();
    }

    public string GetErrorsToString()
    {
      return string.Join(Environment.NewLine, ErrorList.ToArray());
    }
  }

}
