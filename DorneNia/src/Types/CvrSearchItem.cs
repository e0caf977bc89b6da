/*
 * A page of search results: TotalElements and CurrentElements counts, plus the name and number
 * items on the page.
 */
using System.Collections.Generic;

namespace DorneNia.Types
{
  public class CvrSearchItem
  {
    public string Name { get; set; }
    public string CvrNumber { get; set; }
  }

  public class CvrSearchResult
  {
    public int TotalElements { get; set; }
    public int CurrentElements { get; set; }
    public List<CvrSearchItem> CvrSearchItems { get; set; }
  }
}
