using System;
using System.Collections;
using System.Collections.Generic;

namespace SolriVex.Register;

public class OutlookRegistryEnumerator : IEnumerator<OutlookRegistryData>
{
  /// <summary>
  /// -1 puts the enumerator before the first version until MoveNext is called.
  /// </summary>
  private int _versionIndex = -1;
  /// <summary>
  /// Each version is yielded twice: first the native path, then the Wow6432Node path.
  /// </summary>
  private bool _64bit = false;

  private OutlookRegistryData _currentCache;
  public OutlookRegistryData Current
  {
    get
    {
      // Built lazily once per position; null before the first MoveNext or past the end.
      if (_versionIndex >= 0 && _versionIndex < OutlookRegistryData.OFFICE_VERSIONS.Length && _currentCache == null)
      {
        if (_64bit)
        {
          _currentCache = new OutlookRegistryData
          {
            InstallRoot = String.Format(OutlookRegistryData.REG_INSTALLROOT_64, OutlookRegistryData.OFFICE_VERSIONS[_versionIndex]),
            UserSettings = String.Format(OutlookRegistryData.REG_USER_SETTINGS_64, OutlookRegistryData.OFFICE_VERSIONS[_versionIndex])
          };
        }
        else
        {
          _currentCache = new OutlookRegistryData
          {
            InstallRoot = String.Format(OutlookRegistryData.REG_INSTALLROOT, OutlookRegistryData.OFFICE_VERSIONS[_versionIndex]),
            UserSettings = String.Format(OutlookRegistryData.REG_USER_SETTINGS, OutlookRegistryData.OFFICE_VERSIONS[_versionIndex])
          };
        }
      }
      return _currentCache;
    }
  }

  public void Dispose() { }

  object IEnumerator.Current => Current;

  /// <summary>
  /// Sequence: index 0 native, index 0 Wow6432Node, index 1 native, and so on, so 8 versions give
  /// 16 items.
  /// </summary>
  public bool MoveNext()
  {
    _currentCache = null;
    if (!_64bit)
    {
      _versionIndex++;
      _64bit = true;
    }
    else
      _64bit = false;
    return _versionIndex < OutlookRegistryData.OFFICE_VERSIONS.Length;
  }

  public void Reset()
  {
    _versionIndex = -1;
    _64bit = false;
    _currentCache = null;
  }
}
