using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ComplusInstaller {
  /// <summary>
  /// Defines methods used to iterate collections used to form COM+ instance hierarchies in a catalog.
  /// </summary>
  [ComImport, Guid("6EB22872-8A19-11D0-81B6-00A0C9231C29"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
  public interface ICatalogCollection : IEnumerable {
    #region Methods taken from IEnumerable
    /// <summary>
    /// Returns an enumerator object that allows user code to iterate through the COM+ catalog in an iterative fashion.
    /// </summary>
    /// <returns>Returns an enumerator object that allows user code to iterate through the information contained in a COM+ catalog.</returns>
    [DispId(-4), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="")]
    IEnumerator GetEnumerator();
    #endregion

    #region Instance Methods

    /// <summary>
    /// Get an object from the collection by index.
    /// </summary>
    /// <param name="lIndex">Zero based index into the collection.</param>
    /// <returns>Returns the object corresponding to the passed in index to the collection.</returns>
    [DispId(1)]
    object this[int lIndex] {
      // The getter repeats the property's DispId because late-bound callers reach the getter
      // through IDispatch by that number, so both must stay equal.
      [DispId(1)]
      [return: MarshalAs(UnmanagedType.IDispatch)]
      get;
    } // this[]

    /// <summary>
    /// Gets the number of COM+ entries contained in the collection.
    /// </summary>
    [DispId(1610743810)]
    int Count {
      // DispIds such as 1610743810 must match the catalog's type library entries; renumbering them
      // makes late-bound calls reach the wrong member or fail.
      [DispId(1610743810)]
      get;
    } //Count


    /// <summary>
    /// Removes an element from the collection.
    /// </summary>
    /// <param name="lIndex">Zero-based index into the catalog COM+ entries.</param>
    [DispId(1610743811)]
    void Remove([In] int lIndex);

    /// <summary>
    /// Adds an element to a collection.
    /// </summary>
    /// <returns>
    /// Returns the newly created COM+ entry.
    /// </returns>
    [DispId(1610743812)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object Add();

    /// <summary>
    /// Populates a collection with the data from the underlying persistent data store.
    /// </summary>
    [DispId(2)]
    void Populate();

    /// <summary>
    /// Persists the in-memory representation of a collection and the descendant collections up to the data store. 
    /// This method allows clients to save changes to multiple entities in a hierarchy. For example, a  Root Collection 
    /// object can call the SaveChanges  method, and all objects associated with that collection (applications, components, 
    /// interfaces, or methods, for example) will save their changes to the persistent store.
    /// </summary>
    [DispId(3)]
    int SaveChanges();

    /// <summary>
    /// Method used to iterate through the COM+ Catalog child objects.
    /// </summary>
    /// <param name="bstrCollName">Collection Name used to define the collection of objects to be returned.</param>
    /// <param name="varObjectKey">Collection Key, used as a filter when iterating through the childeren of this collection. (I.E. Application Key, Computer Key, etc.)</param>
    /// <returns>Returns a collection of objects corresponding to the parameters the method </returns>
    [DispId(4)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object GetCollection([In, MarshalAs(UnmanagedType.BStr)] string bstrCollName, [In, MarshalAs(UnmanagedType.Struct)] object varObjectKey);
    #endregion
    
    #region Properties
    /// <summary>
    /// Retrieves the name of the collection.
    /// </summary>
    [DispId(6)]
    object Name {
      // The name comes back as a VARIANT, so callers receive an object and must convert it to a
      // string themselves.
      [DispId(6)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    } // Name

    /// <summary>
    /// This property returns TRUE if the user can add another item to the collection and FALSE otherwise.
    /// </summary>
    [DispId(7)]
    bool AddEnabled {
      // A false value means the catalog will refuse Add on this collection, so callers can check
      // it before trying.
      [DispId(7)]
      get;
    } // AddEnabled

    /// <summary>
    /// This property returns TRUE if the user can remove another item from the collection and FALSE otherwise.
    /// </summary>
    [DispId(8)]
    bool RemoveEnabled {
      [DispId(8)]
      get;
    } // RemoveEnabled

    /// <summary>
    /// The result is marshalled as IDispatch, so callers get a late-bound object and must cast it
    /// to the interface they expect.
    /// </summary>
    [DispId(9)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object GetUtilInterface();

    /// <summary>
    /// Returns the major version of the data store.
    /// <example>For version 5.1, the integer value returned would be 5.</example>
    /// </summary>
    [DispId(10)]
    int DataStoreMajorVersion {
      // Together with DataStoreMinorVersion this gives the store version; for version 5.1 the two
      // reads return 5 and 1.
      [DispId(10)]
      get;
    } // DataStoreMajorVersion

    /// <summary>
    /// Returns the minor version of the data store.
    /// <example>For version 5.1, the integer value returned would be 1.</example>
    /// </summary>
    [DispId(11)]
    int DataStoreMinorVersion {
      [DispId(11)]
      get;
    } // DataStoreMinorVersion

    /// <summary>
    /// The keys must be a one-dimensional SAFEARRAY of VARIANTs, so a managed object array of key
    /// values is what this marshalling expects.
    /// </summary>
    [DispId(12)]
    void PopulateByKey([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] Array psaKeys);

    /// <summary>
    /// The query type is passed as a raw integer and is handed to the catalog unchecked.
    /// </summary>
    [DispId(13)]
    void PopulateByQuery([In, MarshalAs(UnmanagedType.BStr)] string bstrQueryString, [In] int lQueryType);
    #endregion
  }; // ICatalogCollection
} // ComplusInstaller
