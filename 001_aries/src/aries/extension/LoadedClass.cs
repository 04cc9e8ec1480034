/*
 * Lists the types loaded in the current AppDomain for the agent, in two shapes: a flat list
 * filtered by keyword and capped at a count, and a sorted tree of package, type and method nodes
 * for browsing. Both shapes read type entries in pages from ProfilerInterop.GetLoadedClass2, or,
 * for the tree when the loaded-type filter is ignored, from reflection over every assembly. Each
 * entry is resolved to a Type through a static cache keyed by manifest module ID, and names that
 * IsTemporaryName rejects are dropped. Results are returned as TMAP and TLIST values.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;
using System.Text;
using aries.core;
using aries.control;
using aries.lang;
using aries.logger;

namespace aries.extension
{
    public class LoadedClass
    {
        /// <summary>
        /// Shared by every call. It maps a manifest module ID to its Assembly and is filled lazily
        /// by GetAssemblyFromCache when a lookup misses.
        /// </summary>
        private static TypeToAssemblyCache _asmCacheList = new TypeToAssemblyCache();

        /// <summary>
        /// Only the difference between None and any other value is tested in this class: a non-None
        /// condition forces a class-name-contains search. The individual bits are never checked.
        /// </summary>
        [Flags]
        private enum SearchCondition : int
        {
            None = 0,
            Temp = 1,
            SameAssembly = 2,
            Type = 4,
            Profile = 8,
            All = 15,
        }

        /// <summary>
        /// Delegates straight to the shared module-to-assembly cache, so any lookup after this call
        /// uses whatever that cache keeps.
        /// </summary>
        public static void RehashAssemblyList()
        {
            _asmCacheList.RehashAssemblyList();
        }

        // {count,limitedList}
        internal static TMAP GetLoadedClassInfo(byte searchType, string keyword
                , int countLimit, bool onlyProfilable)
        {
            // Selects which AppDomain's list of loaded types the profiler returns in the paging
            // loop below.
            long appDomainId = GetCurrentAppDomainID();
            TMAP resultMap = new TMAP();
            List<TMAP> dataList = new List<TMAP>();
            int lastFilePos = 0;

            // HTML-decoding lets an escaped prefix be recognised, for example "&lt;cls&gt;:Order"
            // becomes "<cls>:Order" before ConditionFromKeyword reads it.
            if (!string.IsNullOrEmpty(keyword))
                keyword = System.Web.HttpUtility.HtmlDecode(keyword);

            SearchCondition condition = ConditionFromKeyword(keyword);
            // With a recognised prefix, only the text after the first colon is kept, so
            // "<cls>:Order" gives "Order". "<cls>Order", which has no colon, gives an empty
            // keyword, and that falls into the no-keyword path, which lists every resolvable
            // entry.
            if(condition != SearchCondition.None)
                keyword = GetKeyword(keyword);

            // Each call returns one batch plus the position to resume from. The loop ends on a
            // null or empty batch, or once the limit is met.
            for (; ; )
            {
                int nextFilePos;
                List<LoadClassItem> classes = ProfilerInterop.GetLoadedClass2(appDomainId, lastFilePos, out nextFilePos);

                if (classes == null || classes.Count == 0)
                    break;

                setupLoadedInfoAsList(condition, dataList, classes, searchType, keyword
                    , countLimit, onlyProfilable);

                // setupLoadedInfoAsList stops adding as soon as the list reaches countLimit, so
                // for a positive limit the count lands exactly on it. With a limit of zero or
                // less, each batch adds at most one entry and paging goes on until the profiler
                // returns nothing.
                if (countLimit == dataList.Count)
                    break;

                lastFilePos = nextFilePos;
            }

            // This is the number of entries collected, which is capped by countLimit. It is not
            // the total number of matches.
            resultMap.put("count", new INT(dataList.Count));

            TLIST limitedList = new TLIST();
            foreach (TMAP ci in dataList)
            {
                limitedList.add(ci);
            }
            resultMap.put("limitedList", limitedList);

            return resultMap;
        }

        /// <summary>
        /// Returns the text after the first ':'. If there is no colon it returns an empty string,
        /// not the input.
        /// </summary>
        private static string GetKeyword(string keyword)
        {
            int keywordPos = keyword.IndexOf(':');
            if (keywordPos == -1)
                return "";
            return keyword.Substring(keywordPos + 1);
        }

        /// <summary>
        /// The check is case-sensitive and looks only at the first five characters. Null, short or
        /// unknown input gives None. "&lt;all&gt;" and "&lt;prf&gt;" produce the same four bits,
        /// which equal All.
        /// </summary>
        private static SearchCondition ConditionFromKeyword(string keyword)
        {
            if (keyword == null || keyword.Length < 5)
                return SearchCondition.None;

            string prefix = keyword.Substring(0, 5);
            switch (prefix)
            {
                case "<all>":
                    return SearchCondition.Temp | SearchCondition.SameAssembly
                        | SearchCondition.Type | SearchCondition.Profile;
                case "<tmp>":
                    return SearchCondition.Temp;
                case "<asm>":
                    return SearchCondition.Temp | SearchCondition.SameAssembly;
                case "<cls>":
                    return SearchCondition.Temp | SearchCondition.SameAssembly | SearchCondition.Type;
                case "<prf>":
                    return SearchCondition.Temp | SearchCondition.SameAssembly | SearchCondition.Type|SearchCondition.Profile;
                default:
                    return SearchCondition.None;
            }
        }

        /// <summary>
        /// Appends a TMAP for each matching entry to list. Unresolved and temporary entries keep
        /// the raw profiler name and have no base type or interfaces, and any exception while
        /// handling an item just skips that item.
        /// </summary>
        private static void setupLoadedInfoAsList(SearchCondition searchCondition, List<TMAP> list
                , List<LoadClassItem> classes, byte searchType, string keyword, int countLimit, bool onlyProfilable)
        {
            foreach (LoadClassItem item in classes)
            {
                TMAP classInfo = new TMAP();

                try
                {
                    string className = item.FullTypeName;
                    string superClassName = "";
                    string superSimpleClassName = "";
                    TLIST interfaceList = new TLIST();

                    bool isSearchTarget = false;
                    Type type = null;
                    bool intentProfilable = false;

                    // Temporary names are never resolved, so intentProfilable stays false. With a
                    // keyword and onlyProfilable off, they can still match by their raw name.
                    if (!IsTemporaryClass(item))
                    {

                        Assembly assembly = GetAssemblyFromCache(item.ManifestModuleID, item.FullTypeName);
                        if (assembly != null)
                        {
                            type = assembly.GetType(item.FullTypeName);
                            // If onlyProfilable is set and the type fails IsProfilable, the entry
                            // keeps its raw name, gets no parent data and stays non-profilable, so
                            // it is excluded below.
                            if (type != null && (!onlyProfilable || IsProfilable(type)))
                            {
                                className = type.FullName;
                                if (type.BaseType != null)
                                {
                                    superClassName = type.BaseType.FullName;
                                    superSimpleClassName = type.BaseType.Name;
                                }
                                foreach (Type o in type.GetInterfaces())
                                {
                                    interfaceList.add(createParentInfoMap(o.FullName));
                                }

                                // True only for a type that was resolved and either passed
                                // IsProfilable or was not required to.
                                intentProfilable = true;

                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(keyword))
                    {
                        // Any prefix condition overrides the caller's searchType, so prefixed
                        // keywords always match on the class name.
                        if (searchCondition != SearchCondition.None)
                        {
                            searchType = (byte)LoadedClassListSearchTypeDef.CLASS_NAME_CONTAINS_KEYWORD;
                        }

                        LoadedClassListSearchTypeDef searchTypeDef = (LoadedClassListSearchTypeDef)searchType;
                        bool isMatch = false;
                        switch (searchTypeDef)
                        {
                            case LoadedClassListSearchTypeDef.CLASS_NAME_CONTAINS_KEYWORD:
                                // The class-name match ignores case. The super-class and interface
                                // matches below use IndexOf(string), which is case-sensitive and
                                // uses the current culture.
                                isMatch = !(className.IndexOf(keyword, 0, StringComparison.OrdinalIgnoreCase)
                                           == -1);
                                break;

                            case LoadedClassListSearchTypeDef.SUPER_CLASS_MATCH_KEYWORD:
                                // The simple base name is used only when the full name is empty.
                                // For an unresolved entry both names are empty, so a non-empty
                                // keyword cannot match.
                                if (!string.IsNullOrEmpty(superClassName))
                                    isMatch = !(superClassName.IndexOf(keyword) == -1);
                                else
                                    isMatch = !(superSimpleClassName.IndexOf(keyword) == -1);
                                break;

                            case LoadedClassListSearchTypeDef.INTERFACE_MATCH_KEYWORD:
                                // interfaceList is filled only for resolved types, so this branch
                                // never matches temporary or unresolved entries.
                                for (int i = 0; i < interfaceList.size(); i++)
                                {
                                    TMAP m = interfaceList.get_Renamed(i) as TMAP;
                                    string interfaceName = m.getString("className");
                                    if (interfaceName.IndexOf(keyword) != -1)
                                    {
                                        isMatch = true;
                                        break;
                                    }
                                }
                                break;
                        }

                        // A searchType outside the three handled cases leaves isMatch false, so
                        // nothing is added.
                        isSearchTarget = isMatch && (intentProfilable || !onlyProfilable);
                    }
                    else
                    {
                        // Without a keyword, only resolved, profilable-or-unfiltered types are
                        // listed.
                        isSearchTarget = intentProfilable;
                    }



                    if (isSearchTarget)
                    {
                        classInfo.put("className", new STRING(className));
                        classInfo.put("interfaces", interfaceList);
                        classInfo.put("super", createParentInfoMap(superClassName));
                        // Every entry carries the current AppDomain's friendly name, whatever
                        // assembly the type came from.
                        classInfo.put("classLoaderNameOrEmpty", new STRING(AppDomain.CurrentDomain.FriendlyName));

                        list.Add(classInfo);

                        // This break ends only the current batch. The caller's equality check then
                        // stops the paging.
                        if (list.Count >= countLimit)
                            break;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// searchable is false when the name is null or empty, for example the empty base name of
        /// an unresolved entry.
        /// </summary>
        private static TYPE createParentInfoMap(string fullName)
        {
            TMAP m = new TMAP();

            m.put("className", new STRING(fullName));
            m.put("searchable", new BOOL(!string.IsNullOrEmpty(fullName)));

            return m;
        }

        /// <summary>
        /// On a cache miss it scans every loaded assembly and takes the first one that can resolve
        /// the type name, then records that assembly under the module ID. A failed lookup is logged
        /// and not cached, so later calls for that module scan again.
        /// </summary>
        private static Assembly GetAssemblyFromCache(long manifestModuleId, string fullTypeName)
        {
            Assembly asm = _asmCacheList.Get(manifestModuleId);
            if (asm != null)
            {
                return asm;
            }

            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = a.GetType(fullTypeName);
                if (type != null)
                {
                    _asmCacheList.AddMatch(manifestModuleId, a);
                    return a;
                }
            }

            Trace.WriteLine(false
                , "[GetAssemblyFromCache == null] : " + manifestModuleId + ", " + fullTypeName);
            return null;
        }

        public static long GetCurrentAppDomainID()
        {
            return ProfilerInterop.GetAppDomainID();
        }

        /// <summary>
        /// Builds "Name(param,param)Return" from the normalized type names. For int Add(int,
        /// List&lt;string&gt;) the result is
        /// "Add(System.Int32,System.Collections.Generic.List&lt;System.String&gt;)System.Int32".
        /// Methods named "Generate" return null, and AddMethodList skips them.
        /// </summary>
        private static string GetNormalizedMethodName(MethodInfo method)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(method.Name);
            sb.Append("(");

            if (method.Name == "Generate")
                return null;

            bool isFirst = true;
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sb.Append(",");
                }
                GetNormalizedParameterName(sb, parameter.ParameterType);
            }

            sb.Append(")");

            GetNormalizedParameterName(sb, method.ReturnType);

            return sb.ToString();
        }

        /// <summary>
        /// Appends one type's name to sb. A generic parameter becomes "T". A type with no FullName
        /// and no backtick in ToString() uses its bare Name. Every other type uses Namespace.Name,
        /// which leaves out any declaring type of a nested type.
        /// </summary>
        private static void GetNormalizedParameterName(StringBuilder sb, Type paramType)
        {
            string typeName;
			string paramTypeString = paramType.ToString();
			int dotPos2 = paramTypeString.IndexOf('`');
            if (paramType.IsGenericParameter)
            {
                typeName = "T";
            }
            else if (string.IsNullOrEmpty(paramType.FullName) && dotPos2 == -1)
            {
                typeName = paramType.Name;
            }
            else
            {
                typeName = string.Format("{0}.{1}", paramType.Namespace, paramType.Name);
            }

            // Name already carries array brackets, for example "Int32[]" or "Int32[,]", so the
            // suffix code at the end is skipped for it.
            bool skipPostfix = typeName.IndexOf('[') != -1 ? true : false;

            // 「`」を含んでいる場合はジェネリックパラメータの指定を行う
            int dotPos = typeName.IndexOf('`');
            // Cutting at the backtick also removes any brackets that followed it ("List`1[]"
            // becomes "List"), so the array suffix must be appended again below.
            if (dotPos != -1)
            {
                typeName = typeName.substring(0, dotPos);
                skipPostfix = false;
            }

            sb.Append(typeName);

            // Generic arguments are written recursively in angle brackets, for example
            // List<Dictionary<String,Int32>> nests two levels.
            Type[] parameterArray = paramType.GetGenericArguments();
            if (parameterArray != null && parameterArray.Length > 0)
            {
                sb.Append("<");
                bool isFirst = true;
                foreach (Type child in parameterArray)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        sb.Append(",");
                    }
                    GetNormalizedParameterName(sb, child);
                }

                sb.Append(">");
            }

            if (skipPostfix == true)
                return;

            if (paramType.IsArray)
            {
                int rank = paramType.GetArrayRank();
                if (rank == 1)
                {
                    sb.Append("[]");

                    // For a jagged array one more "[]" is added for each nested array element
                    // type. For example, List<int>[][] gets "[][]".
                    for(Type elementType = paramType.GetElementType(); elementType != null; elementType = elementType.GetElementType())
                    {
						if(elementType.IsArray)
							sb.Append("[]");
					}
                }
                else
                {
                    // A multidimensional array gets rank minus one commas, so rank 3 is written
                    // "[,,]".
                    sb.Append("[");
                    for (int i = 0; i < rank - 1; i++)
                    {
                        sb.Append(",");
                    }
                    sb.Append("]");
                }
            }
        }


        /// <summary>
        /// Only open generic types are rewritten, with one "T" per generic argument, so
        /// "Dictionary`2" becomes "Dictionary&lt;T,T&gt;". Closed generic names such as
        /// "IEnumerable`1" for IEnumerable&lt;string&gt; are returned with the backtick still in
        /// them.
        /// </summary>
        private static string GetNormalizedTypeName(Type type, string typeName)
        {
            if (type.ContainsGenericParameters == false)
                return typeName;

            int pos = typeName.IndexOf('`');
            if (pos == -1)
                return typeName;
            
            StringBuilder sb = new StringBuilder();
            sb.Append(typeName.substring(0, pos));

            sb.Append("<");
            Type[] genericArgs = type.GetGenericArguments();
            for (int i = 0; i < genericArgs.Length; i++)
            {
                if (i != 0)
                    sb.Append(",");
                sb.Append("T");
            }
            sb.Append(">");

            return sb.ToString();
        }

        /// <summary>
        /// Builds the tree level asked for by namespaceCount and packagePrefix. The source depends
        /// on ConfValue.s_ignore_loaded_type_filter: the profiler's loaded list when it is false,
        /// reflection over all assemblies when it is true. Output follows the SortedDictionary key
        /// order under the default string comparer.
        /// </summary>
        internal static TLIST GetLoadedClassInfo(int namespaceCount, string packagePrefix, bool onlyProfilable)
        {
            TLIST classList = new TLIST();

            SortedDictionary<string, ClassInfo> sortedMap = null;
            if (!ConfValue.s_ignore_loaded_type_filter)
            {
                sortedMap = createLoadedClassMap(namespaceCount, packagePrefix, onlyProfilable);
            }
            else
            {
                sortedMap = createClassMap(namespaceCount, packagePrefix, onlyProfilable);
            }

            foreach (KeyValuePair<string, ClassInfo> pair in sortedMap)
            {
                // Entries with an empty key are skipped here as well as when the map is built.
                if (string.IsNullOrEmpty(pair.Key))
                    continue;

                ClassInfo ci = pair.Value;

                if (ci.NodeType == (byte)NodeType.TYPE)          // type
                {
                    classList.add(createClassNodeMap((byte)LanguageType.CS, pair.Key));
                }
                else if (ci.NodeType == (byte)NodeType.PACKAGE)
                {
                    classList.add(createPackageNodeMap((byte)LanguageType.CS, pair.Key));
                }
                else if (ci.NodeType == (byte)NodeType.METHOD)          // method
                {
                    // Method keys begin with the method name, so a prefix test is enough. Property
                    // accessors are dropped unless property profiling is enabled, and event
                    // add_/remove_ methods are always dropped.
                    if (!ConfValue.s_profile_getset_property && IsPropertyMethod(pair.Key))
                        continue;

                    if (IsEventMethod(pair.Key))
                        continue;

                    classList.add(createMethodNodeMap((byte)LanguageType.CS, pair.Key));
                }
            }
            return classList;
        }

        /// <summary>
        /// Package and type nodes set hasChild true. Method nodes, built below, are leaves.
        /// </summary>
        private static TYPE createPackageNodeMap(byte languageType, string item)
        {
            TMAP javaItem = createCommonTMAP(languageType, item, (byte)NodeType.PACKAGE, true);
            javaItem.put("packageNodeName", new STRING(item));
            return javaItem;
        }

        private static TMAP createClassNodeMap(byte languageType, string className)
        {
            TMAP m = createCommonTMAP(languageType, className, (byte)NodeType.TYPE, true);
            m.put("simpleClassName", new STRING(className));
            return m;
        }

        private static TMAP createMethodNodeMap(byte languageType, string methodDescription)
        {
            TMAP m = createCommonTMAP(languageType, methodDescription, (byte)NodeType.METHOD, false);
            m.put("classPartRemovedFullMethodDescription", new STRING(methodDescription));
            return m;
        }

        public static bool IsPropertyMethod(string methodName)
        {
            return methodName.StartsWith("get_") || methodName.StartsWith("set_");
        }

        public static bool IsEventMethod(string methodName)
        {
            return methodName.StartsWith("add_") || methodName.StartsWith("remove_");

        }

        /// <summary>
        /// Fields shared by every node kind. key is the string the node is listed under.
        /// </summary>
        private static TMAP createCommonTMAP(byte languageType, string key, byte type
                , bool hasChild)
        {
            TMAP m = new TMAP();
            m.put("key", new STRING(key));
            m.put("nodeType", new BYTE((byte)type));
            m.put("languageType", new BYTE(languageType));
            m.put("hasChild", new BOOL(hasChild));

            return m;
        }

        /// <summary>
        /// Uses every non-interface type from every loaded assembly instead of the profiler's
        /// loaded list, then filters it the same way.
        /// </summary>
        internal static SortedDictionary<string, ClassInfo> createClassMap(int namespaceCount, string packagePrefix, bool onlyProfilable)
        {
            long appDomainId = GetCurrentAppDomainID();

            SortedDictionary<string, ClassInfo> sortedMap = new SortedDictionary<string, ClassInfo>();

            List<LoadClassItem> allclasses = GetAllClass();
            setupLoadedInfo(sortedMap, namespaceCount, packagePrefix, allclasses, onlyProfilable);


            return sortedMap;
        }

        /// <summary>
        /// ReflectionTypeLoadException.Types still holds the types that loaded, with null in place
        /// of those that failed, so the null check keeps the types that are usable.
        /// </summary>
        private static List<LoadClassItem> GetAllClass()
        {
            List<LoadClassItem> list = new List<LoadClassItem>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }

                foreach (Type type in types)
                {
                    if (type == null || type.IsInterface)
                        continue;

                    // Every type from one assembly is tagged with that assembly's manifest module
                    // ID, so GetAssemblyFromCache can map them all to that assembly.
                    ModuleHandle moduleHandle = asm.ManifestModule.ModuleHandle;
                    LoadClassItem item = new LoadClassItem(GetModuleID(moduleHandle), type.FullName);
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Reads the native module pointer from ModuleHandle's private fields. On runtime major
        /// version 2 the m_ptr field holds the pointer itself. On other versions m_ptr holds an
        /// object whose m_pData field holds the pointer. It returns 0 if any field is missing or
        /// null.
        /// </summary>
        public static long GetModuleID(ModuleHandle moduleHandle)
        {
            IntPtr ptr = IntPtr.Zero;

            if (Environment.Version.Major == 2)
            {
                object mptrobj = GetPrivateFieldValue(moduleHandle, "m_ptr");
                if (mptrobj == null)
                {
                    return 0;
                }

                ptr = (IntPtr)mptrobj;
            }
            else
            {
                object mptrobj = GetPrivateFieldValue(moduleHandle, "m_ptr");
                if (mptrobj == null)
                {
                    return 0;
                }

                object mDataObj = GetPrivateFieldValue(mptrobj, "m_pData");
                if (mDataObj == null)
                {
                    return 0;
                }

                ptr = (IntPtr)mDataObj;
            }

            return ptr.ToInt64();
        }

        /// <summary>
        /// Looks only for a non-public instance field on the instance's runtime type. A null
        /// instance or a missing field gives null instead of an exception.
        /// </summary>
        private static object GetPrivateFieldValue(object instance, String fieldName)
        {
            if (instance == null)
            {
                return null;
            }

            Type type = instance.GetType();
            FieldInfo fieldinfo = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            if (fieldinfo == null)
            {
                return null;
            }
            return fieldinfo.GetValue(instance);
        }


        /// <summary>
        /// Same paging as the keyword search, but with no count limit. Every batch feeds the same
        /// sorted map, so a later batch overwrites an equal key from an earlier one.
        /// </summary>
        internal static SortedDictionary<string, ClassInfo> createLoadedClassMap(int namespaceCount, string packagePrefix, bool onlyProfilable)
        {
            long appDomainId = GetCurrentAppDomainID();

            SortedDictionary<string, ClassInfo> sortedMap = new SortedDictionary<string, ClassInfo>();

            int lastFilePos = 0;
            for (; ; )
            {
                int nextFilePos;
                List<LoadClassItem> classes = ProfilerInterop.GetLoadedClass2(appDomainId, lastFilePos, out nextFilePos);

                if (classes == null || classes.Count == 0)
                    break;

                setupLoadedInfo(sortedMap, namespaceCount, packagePrefix, classes, onlyProfilable);

                lastFilePos = nextFilePos;
            }

            return sortedMap;
        }

        /// <summary>
        /// Turns each entry into at most one node for the level below packagePrefix. If an entry's
        /// full name equals packagePrefix exactly, the methods of that type are added instead.
        /// </summary>
        private static void setupLoadedInfo(SortedDictionary<string, ClassInfo> sortedMap
            , int namespaceCount, string packagePrefix, List<LoadClassItem> classes, bool onlyProfilable)
        {
            foreach (LoadClassItem item in classes)
            {
                ClassInfo ci = new ClassInfo();

                byte nodeType = 0;
                string name = "";

                try
                {
                    if (IsTemporaryClass(item))
                        continue;

                    Assembly assembly = GetAssemblyFromCache(item.ManifestModuleID, item.FullTypeName);
                    if (assembly == null)
                        continue;

                    Type type = assembly.GetType(item.FullTypeName);
                    if (type == null)
                        continue;

                    if (onlyProfilable && !IsProfilable(type))
                        continue;

                    if (item.FullTypeName == packagePrefix)
                    {
                        AddMethodList(sortedMap, type);
                        // Drilling into a type ends the rest of this batch only. Later batches
                        // from createLoadedClassMap are still processed.
                        break;
                    }

                    if (type.FullName == null || !type.FullName.StartsWith(packagePrefix))
                        continue;

                    string key;

                    string typeNamespace = "";
                    int typeNsLen = 0;
                    int classFullNameArrLen = 0;

                    if (type.Namespace != null)
                        typeNamespace = type.Namespace;

                    if (typeNamespace != "")
                        typeNsLen = typeNamespace.Split('.').Length;

                    // Example with prefix "App" and namespaceCount 1. "App.Order" has 2 segments,
                    // which is 1 + 1, so it becomes type node "Order". "App.Billing.Invoice" has 3
                    // segments and namespace depth 2, which is at least 1, so it becomes package
                    // node "Billing".
                    classFullNameArrLen = type.FullName.Split('.').Length;

                    if (classFullNameArrLen == namespaceCount + 1)
                    {
                        nodeType = (byte)NodeType.TYPE;
                        name = GetNormalizedTypeName(type, type.Name);
                        // A type with no base type, such as an interface or System.Object, is
                        // recorded with "object" as its base.
                        string superClassName = type.BaseType?.FullName ?? "object";

                        ci.SuperClassName = superClassName;

                        foreach (Type typeIf in type.GetInterfaces())
                        {
                            string genreicTypeName = GetNormalizedTypeName(typeIf, typeIf.Name);
                            ci.Interfaces.Add(genreicTypeName);
                        }
                    }
                    else if (typeNsLen >= namespaceCount)
                    {
                        nodeType = (byte)NodeType.PACKAGE;
                        name = typeNamespace;
                        if (!string.IsNullOrEmpty(packagePrefix))
                        {
                            // Replace removes every occurrence of the prefix in the namespace, and
                            // TrimStart drops the dot that is left, before the first remaining
                            // segment is taken.
                            name = name.Replace(packagePrefix, "");
                            name = name.TrimStart('.');
                        }
                        name = GetFirstDepthName(name);
                    }

                    if (nodeType == 0 || string.IsNullOrEmpty(name))
                        continue;

                    // Drops names whose first character is at or below '2' in UTF-16 order, which
                    // covers control characters, space, most ASCII punctuation and the digits 0 to
                    // 2. Letters, '<' and '_' pass this check.
                    if (name[0] <= '2')
                        continue;

                    ci.NodeType = nodeType;
                    ci.Name = name;
                    key = ci.Name;

                    if (string.IsNullOrEmpty(key))
                        continue;

                    // Many types in one namespace give the same package key, so the map keeps one
                    // node per name, and the last entry seen wins.
                    if (sortedMap.ContainsKey(key))
                    {
                        sortedMap[key] = ci;
                    }
                    else
                    {
                        sortedMap.Add(key, ci);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Value types from assemblies that carry AllowPartiallyTrustedCallersAttribute are always
        /// rejected. The AgentConfig.CanRejitAssembly check applies only while the loaded-type
        /// filter is in effect.
        /// </summary>
        private static bool IsProfilable(Type type)
        {
            Assembly asm = type.Assembly;

            if (type.IsValueType && IsAptcaAssembly(asm))
                return false;

            if (!ConfValue.s_ignore_loaded_type_filter && !aries.command.handler.AgentConfig.CanRejitAssembly(asm))
                return false;

            return true;
        }

        internal static bool IsAptcaAssembly(Assembly asm)
        {
            foreach (object a in asm.GetCustomAttributes(false))
            {
                if (a is AllowPartiallyTrustedCallersAttribute)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes only methods declared on this type, public or not, instance or static. The
        /// normalized signature is the key, so overloads stay separate and identical signatures
        /// overwrite each other.
        /// </summary>
        private static void AddMethodList(SortedDictionary<string, ClassInfo> sortedMap, Type type)
        {
            MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
            foreach (MethodInfo methodInfo in methodInfos)
            {
                if (!IsTemporaryName(methodInfo.Name, true))
                {
                    string genericMethodName = GetNormalizedMethodName(methodInfo);
                    if (genericMethodName == null)
                        continue;

                    ClassInfo ci = new ClassInfo();
                    ci.NodeType = (byte)NodeType.METHOD;
                    ci.Name = genericMethodName;

                    sortedMap[genericMethodName] = ci;
                }
            }
        }

        /// <summary>
        /// Returns the text before the first dot, the whole string if there is no dot, and an empty
        /// string for null or empty input.
        /// </summary>
        private static string GetFirstDepthName(string typeNamespace)
        {
            if (string.IsNullOrEmpty(typeNamespace))
                return "";

            int pos = typeNamespace.IndexOf('.');
            if (pos == -1)
                return typeNamespace;

            return typeNamespace.Substring(0, pos);
        }

        /// <summary>
        /// Type names are checked with isMethod false, so any type without a dot, meaning one in
        /// the global namespace, counts as temporary.
        /// </summary>
        private static bool IsTemporaryClass(LoadClassItem item)
        {
            string className = item.FullTypeName;
            return IsTemporaryName(className, false);
        }

        /// <summary>
        /// Rejects names that start with "aries.", "&lt;", "&amp;lt;" or "__", and names that start
        /// with "_" and contain no dot. For type names it also rejects every dotless name.
        /// </summary>
        private static bool IsTemporaryName(string name, bool isMethod)
        {
            if (name.StartsWith("aries."))
                return true;

            if (name.StartsWith("<") || name.StartsWith("&lt;"))
                return true;

            if (name.StartsWith("__"))
                return true;

            int pos = name.IndexOf('.');
            if (!isMethod && pos == -1)
                return true;

            if (name.StartsWith("_") && pos == -1)
                return true;

            return false;
        }
    }
}
