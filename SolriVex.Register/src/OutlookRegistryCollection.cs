using System.Collections;
using System.Collections.Generic;

namespace SolriVex.Register;

/// <summary>
/// Each enumeration starts a fresh enumerator, so every pass walks all Office versions in both
/// registry views.
/// </summary>
public class OutlookRegistryCollection : IEnumerable<OutlookRegistryData>
{
  public IEnumerator<OutlookRegistryData> GetEnumerator() => 
    new OutlookRegistryEnumerator();
  
  IEnumerator IEnumerable.GetEnumerator() => 
    new OutlookRegistryEnumerator();
}
