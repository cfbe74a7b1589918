/*
 * Key and value string pair. The parameterless constructor leaves both null, and the other
 * constructor sets both.
 */
namespace Lorvodor.Ecr.FiscalizationHR20.Net4.Com.Models
{
  public class ComDictionary
  {
    public string Key { get; set; }

    public string Value { get; set; }

    public ComDictionary()
    {
    }

    public ComDictionary(string key, string value)
    {
      this.Key = key;
      this.Value = value;
    }
  }
}
