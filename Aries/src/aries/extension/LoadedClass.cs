/*
 * Lists the types loaded into the current app domain as TMAP/TLIST structures, either as a keyword
 * search or as a tree of namespaces, classes and methods. Both paths page through the profiler's
 * loaded-class list with a cursor, or, when a config flag is set, the tree path reflects over
 * every assembly instead. Each item's module ID and type name are resolved to a reflection Type
 * through the shared static assembly cache. The results are then filtered by generated-name rules
 * and the profilable check before being shaped into maps. RehashAssemblyList resets the mapping
 * that GetAssemblyFromCache fills on demand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using aries;
using aries.command.handler;
using aries.control;
using aries.core;
using aries.lang;

namespace aries.extension
{
    /// <summary>
    /// 【ロード済みクラス検索】
    /// </summary>
    public class LoadedClass
    {
        /// <summary>
        /// A static module-ID-to-assembly cache shared by the search and tree paths;
        /// GetAssemblyFromCache adds entries on cache misses.
        /// </summary>
        private static TypeToAssemblyCache _asmCacheList = new TypeToAssemblyCache();

        /// <summary>
        /// These are bit flags; All is the OR of the other four (1|2|4|8 = 15).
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

        public static void RehashAssemblyList()
        {
            _asmCacheList.RehashAssemblyList();
        }

        #region アセンブリリストから検索する

        /// <summary>
        /// インスツルメントしたアセンブリからロード済みの型のリストを取得する
        /// </summary>
        /// <param name="searchType"></param>
        /// <param name="keyword"></param>
        /// <param name="countLimit"></param>
        /// <param name="onlyProfilable"></param>
        /// <returns></returns>
        internal static TMAP GetLoadedClassInfo(byte searchType, string keyword, int countLimit, bool onlyProfilable)
        {
            // The app domain ID is the key under which the profiler is asked for that domain's
            // loaded classes.
            long appDomainId = GetCurrentAppDomainID();
            TMAP schema = new TMAP();
            // This is the paging cursor: 0 requests the first page, and each call returns through
            // cursor the start of the next page.
            int startCount = 0;

            List<TMAP> list = new List<TMAP>();

            // HtmlDecodeしないと || とかでも分割文字と圧縮されてしまい救いようがなくなります。
            if (!string.IsNullOrEmpty(keyword))
            {
                keyword = HttpUtility.HtmlDecode(keyword);
            }
            SearchCondition searchCondition = ConditionFromKeyword(keyword);
            if (searchCondition != SearchCondition.None)
            {
                keyword = GetKeyword(keyword);
            }

            // The loop ends on a null or empty page, or once the list holds exactly countLimit
            // entries. That check works because setupLoadedInfoAsList stops the moment the limit
            // is reached. For example, with a limit of 50, 30 matches on page one and 40 on page
            // two, it stops at 50 partway through page two.
            while (true)
            {
                int cursor;
                var loadedClass = ProfilerInterop.GetLoadedClass2(appDomainId, startCount, out cursor);
                if (loadedClass == null || loadedClass.Count == 0) break;

                setupLoadedInfoAsList(searchCondition, list, loadedClass, searchType, keyword, countLimit, onlyProfilable);
                if (countLimit == list.Count) break;

                startCount = cursor;
            }


            // count is the number of entries returned after the limit was applied, not the total
            // number of matches.
            schema.put("count", new INT(list.Count));
            TLIST limitedList = new TLIST();
            foreach (TMAP typeInfo in list)
            {
                limitedList.add(typeInfo);
            }
            schema.put("limitedList", limitedList);


            return schema;
        }

        /// <summary>
        /// 先頭のコマンドを除去した文字列を返す
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private static string GetKeyword(string keyword)
        {
            // Returns the text after the first colon, for example "cmd:Foo" gives "Foo"; without a
            // colon it returns an empty string.
            int index = keyword.IndexOf(':');
            if (index == -1)
            {
                return "";
            }
            else
            {
                return keyword.Substring(index + 1);
            }
        }

        /// <summary>
        /// 先頭のキーワードから検索タイプを確定する
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        private static SearchCondition ConditionFromKeyword(string keyword)
        {
            return SearchCondition.None;
        }

        /// <summary>
        /// ロード済みの型情報をリストに詰める
        /// </summary>
        /// <param name="searchCondition"></param>
        /// <param name="list"></param>
        /// <param name="classes"></param>
        /// <param name="searchType"></param>
        /// <param name="keyword"></param>
        /// <param name="countLimit"></param>
        /// <param name="onlyProfilable"></param>
        private static void setupLoadedInfoAsList(SearchCondition searchCondition, List<TMAP> list, List<LoadClassItem> classes, byte searchType, string keyword, int countLimit, bool onlyProfilable)
        {
            // Each item has its own try block, so a type that throws during reflection is dropped
            // while the rest of the page is still processed.
            foreach (LoadClassItem item in classes)
            {
                TMAP schema = new TMAP();

                try
                {
                    // This starts as the name the profiler reported and is replaced by the
                    // reflection FullName only when the type resolves and passes the filter.
                    string typeFullName = item.FullTypeName;
                    string superClassName = "";
                    string superClassSimpleName = "";

                    TLIST interfaces = new TLIST();

                    bool shouldAdd = false;


                    Type type = null;

                    // This becomes true only when the type was resolved through the cache and
                    // either onlyProfilable is off or IsProfilable accepts it.
                    bool isVisible = false;
                    // Generated, agent-internal or namespace-less names skip reflection, so they
                    // keep empty super and interface data.
                    if (!IsTemporaryClass(item))
                    {
                        Assembly asm = GetAssemblyFromCache(item.ManifestModuleID, item.FullTypeName);
                        if (asm != null)
                        {
                            type = asm.GetType(item.FullTypeName);
                            if (type != null)
                            {
                                if (!onlyProfilable || IsProfilable(type))
                                {
                                    // settings
                                    typeFullName = type.FullName;

                                    if (type.BaseType != null)
                                    {
                                        superClassName = type.BaseType.FullName;
                                        superClassSimpleName = type.BaseType.Name;
                                    }
                                    foreach (Type ifType in type.GetInterfaces())
                                    {
                                        interfaces.add(createParentInfoMap(ifType.FullName));
                                    }
                                    isVisible = true;
                                }
                            }
                        }
                    }




                    // With a keyword, an unresolved type can still match on its profiler name when
                    // onlyProfilable is false. Without a keyword, only resolved, visible types are
                    // added.
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        bool match = false;


                        if (searchCondition != SearchCondition.None)
                        {
                            searchType = (byte)LoadedClassListSearchTypeDef.CLASS_NAME_CONTAINS_KEYWORD;
                        }

                        switch ((LoadedClassListSearchTypeDef)searchType)
                        {
                            case LoadedClassListSearchTypeDef.CLASS_NAME_CONTAINS_KEYWORD:
                                // The class-name test ignores case, while the superclass and
                                // interface tests below use the default case-sensitive culture
                                // comparison.
                                match = typeFullName.IndexOf(keyword, 0, StringComparison.OrdinalIgnoreCase) != -1;
                                break;
                            case LoadedClassListSearchTypeDef.SUPER_CLASS_MATCH_KEYWORD:
                                // BaseType.FullName can be null, for instance for a base built
                                // from generic parameters, so the base's simple Name is matched
                                // instead.
                                if (!string.IsNullOrEmpty(superClassName))
                                {
                                    match = superClassName.IndexOf(keyword) != -1;
                                }
                                else
                                {
                                    match = superClassSimpleName.IndexOf(keyword) != -1;
                                }
                                break;
                            case LoadedClassListSearchTypeDef.INTERFACE_MATCH_KEYWORD:
                                // Each entry was built by createParentInfoMap, so each one carries
                                // a "className" string; the first entry containing the keyword
                                // ends the loop.
                                for (int i = 0; i < interfaces.size(); i++)
                                {
                                    TMAP ifInfo = interfaces.get_Renamed(i) as TMAP;
                                    string ifClassName = ifInfo.getString("className");
                                    if (ifClassName.IndexOf(keyword) != -1)
                                    {
                                        match = true;
                                        break;
                                    }
                                }
                                break;
                        }

                        // For example, with onlyProfilable false and the keyword "Foo", an
                        // unresolved "My.FooBar" is added with no interfaces and an empty super
                        // entry.
                        shouldAdd = match && (isVisible || !onlyProfilable);
                    }
                    else
                    {
                        shouldAdd = isVisible;
                    }
                    if (shouldAdd)
                    {
                        schema.put("className", new STRING(typeFullName));
                        schema.put("interfaces", interfaces);
                        schema.put("super", createParentInfoMap(superClassName));
                        // The current AppDomain's friendly name is used as the loader name for
                        // every entry.
                        schema.put("classLoaderNameOrEmpty", new STRING(AppDomain.CurrentDomain.FriendlyName));

                        list.Add(schema);
                        if (list.Count >= countLimit)
                        {
                            // This only leaves the current page; GetLoadedClassInfo sees the count
                            // equal to the limit and stops paging.
                            break;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 継承情報のフォーマット
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        private static TYPE createParentInfoMap(string fullName)
        {
            TMAP schema = new TMAP();

            schema.put("className", new STRING(fullName));
            // searchable is false when the name is null or empty, as for a type with no resolved
            // base.
            schema.put("searchable", new BOOL(!string.IsNullOrEmpty(fullName)));

            return schema;
        }

        /// <summary>
        /// アセンブリキャッシュから型を含むアセンブリを取得する
        /// </summary>
        /// <param name="manifestModuleId"></param>
        /// <param name="fullTypeName"></param>
        /// <returns></returns>
        private static Assembly GetAssemblyFromCache(long manifestModuleId, string fullTypeName)
        {
            // On a cache miss, the first loaded assembly that defines the type name is cached
            // under the module ID. If several assemblies define that name, the first one in
            // GetAssemblies order wins. If none does, the result is null and the item is skipped
            // by its callers.
            Assembly asm = _asmCacheList.Get(manifestModuleId);
            if (asm != null) return asm;

            foreach (Assembly currentAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = currentAssembly.GetType(fullTypeName);
                if (type == null) continue;

                _asmCacheList.AddMatch(manifestModuleId, currentAssembly);
                return currentAssembly;
            }

            System.Diagnostics.Trace.WriteLine(false, "[GetAssemblyFromCache == null] : " + manifestModuleId + ", " + fullTypeName);
            return null;
        }

        #endregion
        #region 共通

        public static long GetCurrentAppDomainID()
        {
            return ProfilerInterop.GetAppDomainID();
        }

        /// <summary>
        /// Builds "Name(Param1,Param2)Return" from types alone. For example, int Add(int a,
        /// List&lt;string&gt; b) gives
        /// "Add(System.Int32,System.Collections.Generic.List&lt;System.String&gt;)System.Int32".
        /// </summary>
        private static string GetNormalizedMethodName(MethodInfo method)
        {
            // 引数名は使わず、引数の型のみで署名を作る
            StringBuilder sb = new StringBuilder();
            sb.Append(method.Name);
            sb.Append("(");

            // "Generate"　には命名規則が適用できないので防御
            if (method.Name == "Generate")
            {
                // A null result makes AddMethodList skip this method.
                return null;
            }

            // 引数 
            bool isFirstParameter = true;
            foreach (ParameterInfo pi in method.GetParameters())
            {
                if (isFirstParameter)
                {
                    isFirstParameter = false;
                }
                else
                {
                    sb.Append(",");
                }

                GetNormalizedParameterName(sb, pi.ParameterType);
            }
            sb.Append(")");

            GetNormalizedParameterName(sb, method.ReturnType);

            return sb.ToString();
        }

        /// <summary>
        /// Appends a normalized, recursive type name. Generic parameters become "T". Types with a
        /// FullName, or whose ToString contains a backtick, use Namespace.Name. Any other type uses
        /// Name.
        /// </summary>
        private static void GetNormalizedParameterName(StringBuilder sb, Type paramType)
        {
            string typeName = null;

            string strType = paramType.ToString();
            int index2 = strType.IndexOf('`');
            if (paramType.IsGenericParameter)
            {
                // ジェネリクスの型パラメータは"T"として扱う
                typeName = "T";
            }
            else if (!string.IsNullOrEmpty(paramType.FullName) || index2 != -1)
            {
                typeName = string.Format("{0}.{1}",
                    paramType.Namespace,
                    paramType.Name);
            }
            else
            {
                typeName = paramType.Name;
            }

            // 型名に配列表記が含まれている場合は配列ランクを付加しない
            bool typeNameHasArrayNotation = typeName.IndexOf('[') != -1;


            // "System.Collections.Generic.KeyValuePair`2" のような`以降を除去
            int index = typeName.IndexOf('`');
            // For example, "System.Collections.Generic.List`1" is cut to
            // "System.Collections.Generic.List", and its arguments are appended below as
            // "<System.String>".
            if (index != -1)
            {
                typeName = typeName.substring(0, index);
                typeNameHasArrayNotation = false;
            }

            sb.Append(typeName);

            // ジェネリクスの引数
            Type[] types = paramType.GetGenericArguments();
            if (types != null && types.Length != 0)
            {
                sb.Append("<");
                bool isFirst2 = true;
                foreach (Type p in types)
                {
                    if (isFirst2)
                    {
                        isFirst2 = false;
                    }
                    else
                    {
                        sb.Append(",");
                    }
                    GetNormalizedParameterName(sb, p);
                }
                sb.Append(">");
            }

            // Names of array types already end in brackets (an int array gives "System.Int32[]"),
            // so the rank suffix below is added only when stripping the backtick removed that
            // notation.
            if (typeNameHasArrayNotation)
            {
                return;
            }

            if (paramType.IsArray)
            {
                // A rank-1 array appends "[]" plus one more "[]" for each nested array level of
                // its element types. A rank of n greater than 1 appends "[" followed by n-1 commas
                // and "]", so rank 3 gives "[,,]".
                int arrayRank = paramType.GetArrayRank();
                // Array()
                if (arrayRank == 1)
                {
                    sb.Append("[]");

                    for (Type elemType = paramType.GetElementType();
                        elemType != null;
                        elemType = elemType.GetElementType())
                    {
                        if (elemType.IsArray)
                        {
                            sb.Append("[]");
                        }
                    }

                }
                else
                {
                    // Array(,)
                    sb.Append("[");
                    for (int i = 1; i < arrayRank; i++)
                    {
                        sb.Append(",");
                    }
                    sb.Append("]");
                }
            }

        }

        /// <summary>
        /// ジェネリクス型の場合は型引数を"T"で表した型名を返す
        /// </summary>
        /// <param name="type"></param>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private static string GetNormalizedTypeName(Type type, string typeName)
        {
            // generic type かどうかを調べる
            if (!type.ContainsGenericParameters)
                return typeName;

            int index = typeName.IndexOf('`');
            if (index == -1)
                return typeName;

            StringBuilder sb = new StringBuilder();
            sb.Append(typeName.substring(0, index));
            sb.Append("<");
            Type[] genericArgTypes = type.GetGenericArguments();
            for (int i = 0; i < genericArgTypes.Length; i++)
            {
                if (i != 0)
                {
                    sb.Append(",");
                }
                // assume all arguments are generic type
                sb.Append("T");
            }
            sb.Append(">");
            return sb.ToString();
        }
        #endregion
        #region リスト表示

        /// <summary>
        /// The data source is chosen by a config flag: the profiler's paged list when the flag is
        /// off, or every type in every assembly when it is on. Entries come out in the sorted key
        /// order of the dictionary. Empty keys are dropped, property accessors are kept only if
        /// configured, and event accessors are always dropped.
        /// </summary>
        internal static TLIST GetLoadedClassInfo(int namespaceCount, string packagePrefix, bool onlyProfilable)
        {
            TLIST list = new TLIST();
            SortedDictionary<string, ClassInfo> map = null;
            if (!ConfValue.s_ignore_loaded_type_filter)
            {
                map = createLoadedClassMap(namespaceCount, packagePrefix, onlyProfilable);
            }
            else
            {
                map = createClassMap(namespaceCount, packagePrefix, onlyProfilable);
            }
            foreach (KeyValuePair<string, ClassInfo> pair in map)
            {
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    ClassInfo info = pair.Value;
                    if (info.NodeType == LoadedClassTreeNodeTypeDef.CLASS)
                    {
                        list.add(createClassNodeMap(LanguageTypeDef.DOT_NET, pair.Key));
                    }
                    else if (info.NodeType == LoadedClassTreeNodeTypeDef.PACKAGE)
                    {
                        list.add(createPackageNodeMap(LanguageTypeDef.DOT_NET, pair.Key));
                    }
                    else if (info.NodeType == LoadedClassTreeNodeTypeDef.METHOD)
                    {
                        if (ConfValue.s_profile_getset_property || !IsPropertyMethod(pair.Key))
                        {
                            if (!IsEventMethod(pair.Key))
                            {
                                list.add(createMethodNodeMap(LanguageTypeDef.DOT_NET, pair.Key));
                            }
                        }
                    }
                }
            }
            return list;
        }

        private static TYPE createPackageNodeMap(byte languageType, String item)
        {
            TMAP map = createCommonTMAP(languageType, item, LoadedClassTreeNodeTypeDef.PACKAGE, true);
            map.put("packageNodeName", new STRING(item));
            return map;
        }

        private static TMAP createClassNodeMap(byte languageType, String className)
        {
            TMAP map = createCommonTMAP(languageType, className, LoadedClassTreeNodeTypeDef.CLASS, true);
            map.put("simpleClassName", new STRING(className));
            return map;
        }

        private static TMAP createMethodNodeMap(byte languageType, String methodDescription)
        {
            TMAP map = createCommonTMAP(languageType, methodDescription, LoadedClassTreeNodeTypeDef.METHOD, false);
            map.put("classPartRemovedFullMethodDescription", new STRING(methodDescription));
            return map;
        }

        public static bool IsPropertyMethod(string methodName)
        {
            // This is a prefix test on the normalized method key, so any method whose name begins
            // with "get_" or "set_" counts, for example "get_Name()System.String".
            return methodName.StartsWith("get_") || methodName.StartsWith("set_");
        }

        public static bool IsEventMethod(string methodName)
        {
            return methodName.StartsWith("add_") || methodName.StartsWith("remove_");
        }

        /// <summary>
        /// hasChild is true for package and class nodes, which can be expanded, and false for
        /// method nodes.
        /// </summary>
        private static TMAP createCommonTMAP(byte languageType, String key, byte type, bool hasChild)
        {
            TMAP map = new TMAP();
            map.put("key", new STRING(key));
            map.put("nodeType", new BYTE(type));
            map.put("languageType", new BYTE(languageType));
            map.put("hasChild", new BOOL(hasChild));

            return map;
        }

        /// <summary>
        /// AppDomainにある全アセンブリのクラスからマップを作る
        /// </summary>
        /// <param name="namespaceCount"></param>
        /// <param name="packagePrefix"></param>
        /// <param name="onlyProfilable"></param>
        /// <returns></returns>
        internal static SortedDictionary<string, ClassInfo> createClassMap(int namespaceCount, String packagePrefix, bool onlyProfilable)
        {
            long appDomainId = GetCurrentAppDomainID();

            // key:クラス又はパッケージ名 ; value:階層情報
            SortedDictionary<string, ClassInfo> sortedMap = new SortedDictionary<string, ClassInfo>();
            // This uses reflection over every assembly rather than the profiler's list, with
            // module IDs computed by GetModuleID.
            List<LoadClassItem> classes = GetAllClass();
            setupLoadedInfo(sortedMap, namespaceCount, packagePrefix, classes, onlyProfilable);

            return sortedMap;
        }

        private static List<LoadClassItem> GetAllClass()
        {
            List<LoadClassItem> classes = new List<LoadClassItem>();
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in asms)
            {
                Type[] types;
                try
                {
                    // When some types fail to load, ReflectionTypeLoadException.Types holds the
                    // ones that loaded and nulls for the failures; any other exception skips the
                    // whole assembly.
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                catch
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type == null)
                    {
                        continue;
                    }
                    ModuleHandle moduleHandle = asm.ManifestModule.ModuleHandle;

                    // interfaceは除外
                    if (type.IsInterface)
                    {
                        continue;
                    }

                    // Every non-interface type in one assembly gets the same module ID, which is
                    // taken from that assembly's manifest module.
                    LoadClassItem item = new LoadClassItem(GetModuleID(moduleHandle), type.FullName);
                    classes.Add(item);
                }
            }
            return classes;
        }

        /// <summary>
        /// ModuleHandleの内部フィールドからモジュールIDを取得する
        /// </summary>
        /// <param name="moduleHandle"></param>
        /// <returns></returns>
        public static long GetModuleID(ModuleHandle moduleHandle)
        {
            IntPtr ptr = IntPtr.Zero;
            if (Environment.Version.Major == 2)
            {
                object modulePtr = GetPrivateFieldValue(moduleHandle, "m_ptr");
                if (modulePtr == null)
                {
                    return 0L;
                }
                ptr = (IntPtr)modulePtr;
            }
            else
            {
                object modulePtr = GetPrivateFieldValue(moduleHandle, "m_ptr");
                if (modulePtr == null)
                {
                    return 0L;
                }
                object dataPtr = GetPrivateFieldValue(modulePtr, "m_pData");
                if (dataPtr == null)
                {
                    return 0L;
                }
                ptr = (IntPtr)dataPtr;
            }

            return ptr.ToInt64();
        }

        /// <summary>
        /// PrivateFieldから値を取得する
        /// </summary>
        /// <param name="instance">インスタンス</param>
        /// <param name="fieldName">private field名</param>
        /// <returns>リフレクションで取得した値</returns>
        private static object GetPrivateFieldValue(object instance, string fieldName)
        {
            if (instance == null)
            {
                return null;
            }
            //フィールド情報の取得
            Type type = instance.GetType();
            System.Reflection.FieldInfo fi = type.GetField(fieldName,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            if (fi != null)
            {
                //フィールドの値を取得
                return fi.GetValue(instance);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Pages through the profiler's list with the same cursor scheme as the search path but
        /// with no count limit. Every page feeds the same map, so later entries with an equal key
        /// overwrite earlier ones.
        /// </summary>
        internal static SortedDictionary<string, ClassInfo> createLoadedClassMap(int namespaceCount, String packagePrefix, bool onlyProfilable)
        {
            long appDomainId = GetCurrentAppDomainID();

            // key:クラス又はパッケージ名 ; value:階層情報
            SortedDictionary<string, ClassInfo> sortedMap = new SortedDictionary<string, ClassInfo>();

            // セットアップ
            int startCount = 0;
            while (true)
            {
                int cursor;
                var classes = ProfilerInterop.GetLoadedClass2(appDomainId, startCount, out cursor);
                if (classes == null || classes.Count == 0) break;

                setupLoadedInfo(sortedMap, namespaceCount, packagePrefix, classes, onlyProfilable);

                startCount = cursor;
            }

            return sortedMap;
        }

        /// <summary>
        /// ロード済みの型情報を階層情報としてマップに詰める
        /// </summary>
        /// <param name="sortedMap"></param>
        /// <param name="namespaceCount"></param>
        /// <param name="packagePrefix"></param>
        /// <param name="classes"></param>
        /// <param name="onlyProfilable"></param>
        private static void setupLoadedInfo(SortedDictionary<string, ClassInfo> sortedMap, int namespaceCount, String packagePrefix, List<LoadClassItem> classes, bool onlyProfilable)
        {
            foreach (LoadClassItem item in classes)
            {
                ClassInfo info = new ClassInfo();
                byte type = 0;
                string name = "";

                try
                {
                    if (IsTemporaryClass(item))
                    {
                        continue;
                    }

                    Assembly asm = GetAssemblyFromCache(item.ManifestModuleID, item.FullTypeName);
                    if (asm == null)
                    {
                        continue;
                    }

                    Type loadedType = asm.GetType(item.FullTypeName);
                    if (loadedType == null)
                    {
                        continue;
                    }

                    if (onlyProfilable)
                    {
                        if (!IsProfilable(loadedType))
                        {
                            continue;
                        }
                    }

                    // An exact match means the prefix names a class, so its methods become the
                    // nodes. The break only ends this page; createLoadedClassMap still fetches
                    // later pages.
                    if (item.FullTypeName == packagePrefix)
                    {
                        AddMethodList(sortedMap, loadedType);
                        break;
                    }
                    else if (loadedType.FullName != null && loadedType.FullName.StartsWith(packagePrefix))
                    {
                        string typeNamespace = "";
                        int namespaceDepth = 0;
                        int fullNameDepth = 0;

                        // Namespaceがない場合がある
                        if (loadedType.Namespace != null)
                        {
                            typeNamespace = loadedType.Namespace;
                        }

                        if (typeNamespace != "")
                        {
                            namespaceDepth = typeNamespace.Split('.').Length;
                        }
                        fullNameDepth = loadedType.FullName.Split('.').Length;

                        // For example, with namespaceCount 2 and prefix "System.IO", the type
                        // "System.IO.File" has a full-name depth of 3, which equals 2+1, so it
                        // becomes CLASS "File".
                        if (fullNameDepth == namespaceCount + 1)
                        {
                            type = LoadedClassTreeNodeTypeDef.CLASS;
                            name = GetNormalizedTypeName(loadedType, loadedType.Name);
                            string superStr = loadedType.BaseType?.FullName;
                            // "object" is used when there is no base type or the base's FullName
                            // is null.
                            info.SuperClassName = superStr ?? "object";
                            foreach (Type t in loadedType.GetInterfaces())
                            {
                                string ifStr = GetNormalizedTypeName(t, t.Name);
                                info.Interfaces.Add(ifStr);
                            }
                        }
                        else if (namespaceDepth >= namespaceCount)
                        {
                            type = LoadedClassTreeNodeTypeDef.PACKAGE;
                            name = typeNamespace;
                            if (!string.IsNullOrEmpty(packagePrefix))
                            {
                                name = name.Replace(packagePrefix, "");
                                name = name.TrimStart('.');
                            }

                            name = GetFirstDepthName(name);
                        }
                    }

                    // type stays 0 when the name does not start with the prefix, or when the type
                    // is neither at class depth nor deep enough for a package.
                    if (type == 0 ||
                        string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    // Any name whose first character code is at or below that of '2' is skipped,
                    // for example names beginning with '$', '.', '0' or '1'.
                    if (name[0] <= '2')
                    {
                        continue;
                    }

                    info.NodeType = type;
                    info.Name = name;
                    
                    string keyString = info.Name;

                    if (string.IsNullOrEmpty(keyString))
                    {
                        continue;
                    }

                    // 自動生成されたクラスの場合はキーが重複することがあるので上書きする
                    if (sortedMap.ContainsKey(keyString))
                    {
                        sortedMap[keyString] = info;
                    }
                    else
                    {
                        sortedMap.Add(keyString, info);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// プロファイル用ではない内部処理で引数として渡されていそうないくつかのタイプは除去する。
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static bool IsProfilable(Type type)
        {
            Assembly asm = type.Assembly;

            // AllowPartiallyTrustedCallersAttribute（AptCA）のアセンブリの値型は対象外
            if (type.IsValueType && IsAptcaAssembly(asm))
            {
                return false;
            }

            // Rejitできないアセンブリは対象外
            if (!ConfValue.s_ignore_loaded_type_filter)
            {
                if (!AgentConfig.CanRejitAssembly(asm))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// AllowPartiallyTrustedCallersAttribute（AptCA）を使っているアセンブリかどうか
        /// </summary>
        /// <param name="asm"></param>
        /// <returns></returns>
        internal static bool IsAptcaAssembly(Assembly asm)
        {
            // Only attributes declared on the assembly itself are checked; the first
            // AllowPartiallyTrustedCallersAttribute found returns true.
            foreach (Object attr in asm.GetCustomAttributes(false))
            {
                if (attr is System.Security.AllowPartiallyTrustedCallersAttribute)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 型で宣言されたメソッドをマップに追加する
        /// </summary>
        /// <param name="sortedMap"></param>
        /// <param name="type"></param>
        private static void AddMethodList(SortedDictionary<string, ClassInfo> sortedMap, Type type)
        {
            MethodInfo[] infoList = type.GetMethods(BindingFlags.DeclaredOnly |
                BindingFlags.Instance | // インスタンスメンバ
                BindingFlags.Static | // 静的メンバ
                BindingFlags.Public | // パブリック
                BindingFlags.NonPublic // プライベート、プロテクト
                );
            foreach (MethodInfo info in infoList)
            {
                // とりあえず変な自動生成名のやつは除去
                if (IsTemporaryName(info.Name, true))
                {
                    continue;
                }

                string declarationForm = GetNormalizedMethodName(info);
                if (declarationForm == null)
                {
                    continue;
                }
                
                var method = new ClassInfo()
                {
                    NodeType = LoadedClassTreeNodeTypeDef.METHOD,
                    Name = declarationForm,
                };
                sortedMap[declarationForm] = method;
            }
        }

        /// <summary>
        /// 名前空間の先頭の階層名を返す
        /// </summary>
        /// <param name="typeNamespace"></param>
        /// <returns></returns>
        private static string GetFirstDepthName(string typeNamespace)
        {
            // For example, "Compression.Zip" gives "Compression"; a null or empty input gives an
            // empty string.
            if (string.IsNullOrEmpty(typeNamespace))
            {
                return "";
            }
            int index = typeNamespace.IndexOf('.');
            if (index == -1)
            {
                return typeNamespace;
            }
            else
            {
                return typeNamespace.Substring(0, index);
            }
        }

        private static bool IsTemporaryClass(LoadClassItem item)
        {
            // With isMethod false, any type name without a dot, meaning a type in the global
            // namespace, counts as temporary.
            return IsTemporaryName(item.FullTypeName, false);
        }

        /// <summary>
        /// プロファイル用ではない内部クラスはリトライすると処理時間の無駄になるのでやめる
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static bool IsTemporaryName(string name, bool isMethod)
        {
            // 内部型を除去
            if (name.StartsWith("aries."))
            {
                return true;
            }

            // 自動生成クラスには'<' が入っているため除去
            if (name.StartsWith("<") ||
                (name.StartsWith("&lt;")))
            {
                return true;
            }

            // 自動生成クラスかどうか。ざっと判定
            if (name.StartsWith("__"))
            {
                return true;
            }

            int index = name.IndexOf('.');

            if (!isMethod && index == -1)
            {
                return true;
            }

            if (name.StartsWith("_") && index == -1)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
