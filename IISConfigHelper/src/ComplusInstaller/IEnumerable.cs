using System.Collections;
using System.Runtime.InteropServices;

namespace ComplusInstaller {
  /// <summary>
  /// Allows CLR objects to expose the non-generic IEnumerable contract.
  /// </summary>
  [ComVisible(true), Guid("496B0ABE-CDEE-11d3-88E8-00902754C43A")]
  public interface IEnumerable {
    /// <summary>
    /// Returns an IEnumerator for this enumerable Object.
    /// </summary>
    /// <returns>Returns an IEnumerator for this enumerable Object.</returns>
    [DispId(-4)]
    IEnumerator GetEnumerator();
  } // IEnumerable
} // ComplusInstaller
