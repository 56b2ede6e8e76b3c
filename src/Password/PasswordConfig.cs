/*
 * Holds password rules as minimum counts of characters, uppercase letters, digits and symbols,
 * plus a maximum number of days. Validate runs every rule and gathers each failure as a message
 * instead of stopping at the first. GetConfigInfo renders the same rules as a display list.
 * ValidateMinimumConfig compares the config against a reference, by default the stricter preset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLia.Utilizadores.Password
{
  public class PasswordConfig
  {
    public string ID { get; set; }

    public int MinimoCaracteres { get; set; }
    public int MinimoMaisculas { get; set; }
    public int MinimoDigitos { get; set; }
    public int MinimoSimbolos { get; set; }
    /// <summary>
    /// Used as an upper bound when configs are compared in ValidateMinimumConfig; Validate does not
    /// use it.
    /// </summary>
    public int MaximoDiasAlterar { get; set; }

    public PasswordValidationResult Validate(string password)
    {
      const string Info_Caracteres = "{0} ter pelo menos {1} caracter(es).";
      const string Info_Maiusculas = "{0} ter pelo menos {1} maiúscula(s).";
      const string Info_Digitos = "{0} ter pelo menos {1} dígito(s).";
      const string Info_Simbolos = "{0} ter pelo menos {1} símbolo(s).";

      var validacao = new PasswordValidationResult();
      var padrao_inicial = "A password tem de";

      // Null or whitespace-only input is checked as an empty string, so it fails only the rules
      // whose minimum is above zero.
      if (string.IsNullOrWhiteSpace(password))
        password = "";


      // Any character outside printable ASCII 33–126 is rejected, including space and accented
      // letters; e.g. "pass word" fails because space is 32.
      if (password.Any(z => z < 33 || z > 126))
      {
        validacao.AddError("A password não pode conter caracteres inválidos.");
      }


      if (password.Length < MinimoCaracteres)
      {
        validacao.AddError(string.Format(Info_Caracteres, padrao_inicial, MinimoCaracteres));
      }

      // Counted even when invalid characters were found, so 'É' still counts as an uppercase
      // letter here.
      if (password.Count(z => char.IsUpper(z)) < MinimoMaisculas)
      {
        validacao.AddError(string.Format(Info_Maiusculas, padrao_inicial, MinimoMaisculas));
      }

      if (password.Count(z => char.IsDigit(z)) < MinimoDigitos)
      {
        validacao.AddError(string.Format(Info_Digitos, padrao_inicial, MinimoDigitos));
      }

      if (GetTotalSymbols(password) < MinimoSimbolos)
      {
        validacao.AddError(string.Format(Info_Simbolos, padrao_inicial, MinimoSimbolos));
      }
      return validacao;
    }

    private int GetTotalSymbols(string source)
    {
      var allowed = GetAllowedSymbols();
      return source.Count(x => allowed.Contains(x));
    }

    /// <summary>
    /// These are exactly the 32 printable ASCII punctuation characters, so every accepted character
    /// that is not a letter or digit counts as a symbol.
    /// </summary>
    private List<char> GetAllowedSymbols()
    {
      return new char[]{'!', '"', '#', '$', '%', '&', '\'', '(', ')', '*', '+', ',', '-', '.', '/', ':', ';', '<', '=', '>', '?', '@', '[', '\\', ']', '^', '_', '`', '{', '|', '}', '~'}.ToList();
    }

    public List<string> GetConfigInfo()
    {
      const string Info_Caracteres = "{0} ter pelo menos {1} caracter(es).";
      const string Info_Maiusculas = "{0} ter pelo menos {1} maiúscula(s).";
      const string Info_Digitos = "{0} ter pelo menos {1} dígito(s).";
      const string Info_Simbolos = "{0} ter pelo menos {1} símbolo(s).";

      var infos = new List<string>();
      var padrao_inicial = "-";

      // Rules with a zero minimum are left out; with MinimoCaracteres 10 the line reads "- ter
      // pelo menos 10 caracter(es).".
      if (MinimoCaracteres > 0)
      {
        infos.Add(string.Format(Info_Caracteres, padrao_inicial, MinimoCaracteres));
      }

      if (MinimoMaisculas > 0)
      {
        infos.Add(string.Format(Info_Maiusculas, padrao_inicial, MinimoMaisculas));
      }

      if (MinimoDigitos > 0)
      {
        infos.Add(string.Format(Info_Digitos, padrao_inicial, MinimoDigitos));
      }

      if (MinimoSimbolos > 0)
      {
        infos.Add(string.Format(Info_Simbolos, padrao_inicial, MinimoSimbolos));
      }

      if (!infos.Any())
      {
        infos.Add("Não existem regras de validação configuradas.");
      }

      return infos;
    }

    /// <summary>
    /// All minimums are zero, so Validate then only rejects characters outside 33–126 and an empty
    /// password passes; each call gets a new random ID.
    /// </summary>
    public static PasswordConfig GetDefault()
    {
      return new PasswordConfig()
      {
        ID = Guid.NewGuid().ToString(),
        MinimoCaracteres = 0,
        MinimoMaisculas = 0,
        MinimoDigitos = 0,
        MinimoSimbolos = 0,
        MaximoDiasAlterar = 365
      };
    }

    public static PasswordConfig GetDefaultNew()
    {
      return new PasswordConfig()
      {
        ID = Guid.NewGuid().ToString(),
        MinimoCaracteres = 10,
        MinimoMaisculas = 1,
        MinimoDigitos = 1,
        MinimoSimbolos = 1,
        MaximoDiasAlterar = 365
      };
    }

    public bool ValidateMinimumConfig()
    {
      return ValidateMinimumConfig(GetDefaultNew());
    }

    /// <summary>
    /// Each minimum must be at least the reference's and the day limit at most the reference's.
    /// E.g. 12, 1, 1, 1 and 180 days passes against GetDefaultNew, while 400 days or GetDefault's
    /// zeros fail.
    /// </summary>
    public bool ValidateMinimumConfig(PasswordConfig min)
    {
      return MinimoCaracteres >= min.MinimoCaracteres &&
             MinimoMaisculas >= min.MinimoMaisculas &&
             MinimoDigitos >= min.MinimoDigitos &&
             MinimoSimbolos >= min.MinimoSimbolos &&
             MaximoDiasAlterar <= min.MaximoDiasAlterar;
    }
  }

}
