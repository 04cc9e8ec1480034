/*
 * Compares two sets of string arrays keyed by ProfileConfType and reports the differences.
 * GetChangeSet walks each key of this instance, looks up the same key in the other set, and sorts
 * strings into added and removed maps using FindElementsInArray. The result is a new ProfileSet
 * that carries only Added and Removed, or null when nothing differs. ToDictionary turns the held
 * arrays into lists keyed by the enum name.
 */
using System;
using System.Collections.Generic;
using aries.control;

namespace aries
{
    public class ProfileSet
    {
        /// <summary>
        /// The full key-to-array map read by the indexer, GetChangeSet and ToDictionary; it is null
        /// in a ProfileSet built by GetChangeSet.
        /// </summary>
        private SortedList<ProfileConfType, string[]> _list;
        private SortedList<ProfileConfType, string[]> _removed;

        public SortedList<ProfileConfType, string[]> Removed
        {
            get { return _removed; }
        }

        private SortedList<ProfileConfType, string[]> _added;

        public SortedList<ProfileConfType, string[]> Added
        {
            get { return _added; }
        }

        public string[] this[ProfileConfType type]
        {
            get => _list[type];
        }

        public ProfileSet(SortedList<ProfileConfType, string[]> profiles)
        {
            _list = profiles;
        }

        public ProfileSet(SortedList<ProfileConfType, string[]> list, SortedList<ProfileConfType, string[]> added,SortedList<ProfileConfType, string[]> removed)
        {
            _list = list;
            _added = added;
            _removed = removed;
        }

        /// <summary>
        /// Treats this instance as the received state and currentProfile as the current one:
        /// strings only in current go to added, strings only in received go to removed. For
        /// example, received {A, B} and current {B, C} give added [C] and removed [A].
        /// </summary>
        internal ProfileSet GetChangeSet(ProfileSet currentProfile)
        {
            SortedList<ProfileConfType, string[]> added = new SortedList<ProfileConfType, string[]>();
            SortedList<ProfileConfType, string[]> removed = new SortedList<ProfileConfType, string[]>();

            bool isUpdated = false;
            foreach (ProfileConfType keyType in _list.Keys)
            {
                // The SortedList indexer throws KeyNotFoundException when currentProfile lacks a
                // key that this instance has; keys present only in currentProfile are never
                // visited.
                string[] currentKeys = currentProfile[keyType];
                string[] recievedKeys = _list[keyType];
                if (recievedKeys != null || currentKeys != null)
                {
                    if (recievedKeys == null && currentKeys != null)
                    {
                        // A null received array with a non-null current one counts the whole
                        // current array as added.
                        added.Add(keyType, currentProfile[keyType]);
                        isUpdated = true;
                    }
                    else if (recievedKeys != null && currentKeys == null)
                    {
                        removed.Add(keyType, recievedKeys);
                        isUpdated = true;
                    }
                    else
                    {
                        // One list collects both directions in turn. Each check is a linear scan,
                        // and a string repeated in one array is added once per occurrence.
                        List<string> addedList = new List<string>(); 
                        // 잔존 데이터에서 변화되고 추가된 경우
                        foreach (string key in currentKeys)
                        {
                            if (!FindElementsInArray(recievedKeys, key))
                            {
                                addedList.Add(key);
                            }
                        }
                        if (addedList.Count!=0)
                        {
                            added.Add(keyType, addedList.ToArray());
                            isUpdated = true;
                        }

                        // Clearing works here because ToArray above already copied the added
                        // strings, so the same list is reused for the removed direction.
                        addedList.Clear();
                        // 잔존 데이터에서 변경되고 제거된 경우
                        foreach (string key in recievedKeys)
                        {
                            if (!FindElementsInArray(currentKeys, key))
                            {
                                addedList.Add(key);
                            }
                        }
                        if (addedList.Count != 0)
                        {
                            removed.Add(keyType, addedList.ToArray());
                            isUpdated = true;
                        }
                    }
                }
            }
            if (isUpdated)
            {
                return new ProfileSet(null, added, removed);
            }
            else
                return null;
        }

        /// <summary>
        /// 기존 리스트에 요소가 존재하는지 확인하는 메서드.
        /// </summary>
        private bool FindElementsInArray(string[] oldList, string item)
        {
            // Uses string ==, an ordinal value comparison; oldList must not be null.
            for (int i = 0; i < oldList.Length; i++)
            {
                if (item == oldList[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entries with a null array are skipped. Each list is a fresh copy, so changing it leaves
        /// the held arrays untouched.
        /// </summary>
        internal Dictionary<string, List<string>> ToDictionary()
        {
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();

            foreach (var item in _list)
            {
                if (item.Value != null)
                {
                    List<string> list = new List<string>();
                    list.AddRange(item.Value);
                    dic.Add(Enum.GetName(typeof(ProfileConfType), item.Key), list);
                }
            }
            return dic;
        }
    }
}
