using System;
using System.Runtime.InteropServices;

namespace ComplusInstaller {

  /// <summary>
  /// ICatalogObject interface corresponding to the COM+ admin type library.
  /// </summary>
  [ComImport, Guid("6EB22871-8A19-11D0-81B6-00A0C9231C29"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
  public interface ICatalogObject {
    /// <summary>
    /// Allows user to get and set properties in the COM+ catalog
    /// </summary>
    /// <param name="bstrPropName">String containing the name of the property to set in the COM+ catalog.</param>
    [DispId(1)]
    object this[string bstrPropName] {
      // Property values travel as VARIANTs in both directions, so the value stored must be a type
      // that VARIANT marshalling can carry.
      [DispId(1)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
      // A set is only held in memory until SaveChanges is called on the owning collection; before
      // that, check IsPropertyReadOnly for the property.
      [DispId(1)]
      [param: In, MarshalAs(UnmanagedType.Struct)]
      set;
    } //this[]
    
    /// <summary>
    /// Gets a COM+ Object's Key.
    /// </summary>
    [DispId(2)]
    object Key {
      // The key is a VARIANT and is the value passed as varObjectKey to GetCollection when reading
      // this object's child collections.
      [DispId(2)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    } //Key

    /// <summary>
    /// Gets a COM+ Object's Name.
    /// </summary>
    [DispId(3)]
    object Name {
      [DispId(3)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    } // Name

    /// <summary>
    /// This method returns TRUE if the named property is read only. If the property can be modified by the user, the method returns FALSE.
    /// </summary>
    /// <param name="bstrPropName">String containing the name of the property to set in the catalog.</param>
    /// <returns>Returns TRUE if the property is read-only, meaning that the property cannot be set, FALSE otherwise.</returns>
    [DispId(4)]
    bool IsPropertyReadOnly([In, MarshalAs(UnmanagedType.BStr)] string bstrPropName);

    /// <summary>
    /// This property returns TRUE if the object is valid and COM+ administration can proceed.
    /// </summary>
    [DispId(5)]
    bool Valid
    {
      // A false value means the object should not be used for further catalog administration.
      [DispId(5)]
      get;
    } // Valid
    
    /// <summary>
    /// This method returns TRUE if the given property is write only, meaning that the user cannot get the property, just set it.
    /// </summary>
    /// <param name="bstrPropName">String containing the name of the property to set in the catalog</param>
    [DispId(6)]
    bool IsPropertyWriteOnly([In, MarshalAs(UnmanagedType.BStr)] string bstrPropName);
  } // ICatalogObject
} // ComplusInstaller
