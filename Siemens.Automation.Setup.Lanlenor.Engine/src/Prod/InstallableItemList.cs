using System;
using Microsoft.Win32;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod {
  /// <summary> 
  /// List of unique InstallableItem objects. 
  /// </summary>
  /// <seealso cref="InstallableItem"/> 
  public class InstallableItemList : NamedElements<InstallableItem> {

    #region AddRange - public
    /// <summary>
    /// adds a range to named elements collection 
    /// </summary>
    public bool AddRange(InstallableItemList iilistNew) {
      // Skips items already present, including repeats within iilistNew. Returns true only if at
      // least one item was added, so an empty input gives false.
      bool bRet = false;
      foreach (InstallableItem item in iilistNew) {
        if (!this.Contains(item)) {
          Add(item);
          bRet = true;
        }
      }
      return bRet;
    }
    #endregion

  }
}
