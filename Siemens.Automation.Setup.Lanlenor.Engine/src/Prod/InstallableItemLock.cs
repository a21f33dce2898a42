/*
 * Records one reason an item is locked: a flag level saying whether the lock comes from a relation
 * or a condition, plus free text describing the lock.
 */
using System; 
using Siemens.Automation.Setup.Core; 



namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod {
  public class InstallableItemLock {
    [Flags]
    public enum LockLevel { unknown= 0x0, relation=0x01, condition=0x02, };
    /// <summary>
    /// could be relation or condition
    /// </summary>
    public LockLevel lockLevel {get; set;}
    public string lockDescription { get; set; }

    public InstallableItemLock (LockLevel locklevel, string lockdescription) {
      this.lockLevel = locklevel;
      this.lockDescription = lockdescription;
    }
  }
}
