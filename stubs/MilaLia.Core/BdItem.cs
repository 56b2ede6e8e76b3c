// Stand-in for the maker's MilaLia.Core library (not available here): the databases the project names.
// Each member's connection string is the config's connectionStrings entry of the same name.
namespace MilaLia.Core.Shared
{
  public enum BdItem
  {
    BdPassword,
    AirTrafficUtilizadores,
    AirTrafficImagensQuod
  }
}
