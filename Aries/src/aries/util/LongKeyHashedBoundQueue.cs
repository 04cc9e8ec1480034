using System;
using System.Collections.Generic;

namespace aries.util
{
	/// <summary>
	/// Map from long keys to values that keeps insertion order and holds at most its capacity:
	/// putting a new key into a full queue drops the oldest entry. Safe for concurrent use.
	/// </summary>
	public class LongKeyHashedBoundQueue
	{
		public class Entry
		{
			public long key;
			public object value;
			internal Entry link_next;
			internal Entry link_prev;
		}

		private readonly string _name;
		private readonly int _capacity;
		private readonly Dictionary<long, Entry> _table = new Dictionary<long, Entry>();
		private Entry _first;
		private Entry _last;

		public LongKeyHashedBoundQueue(string name, int capacity)
		{
			_name = name;
			_capacity = capacity > 0 ? capacity : 1;
		}

		public object get_Renamed(long key)
		{
			lock (_table)
			{
				return _table.TryGetValue(key, out Entry e) ? e.value : null;
			}
		}

		public object put(long key, object value)
		{
			lock (_table)
			{
				if (_table.TryGetValue(key, out Entry e))
				{
					object old = e.value;
					e.value = value;
					return old;
				}
				while (_table.Count >= _capacity)
					removeEntry(_first);
				e = new Entry { key = key, value = value, link_prev = _last };
				if (_last == null) _first = e; else _last.link_next = e;
				_last = e;
				_table[key] = e;
				return null;
			}
		}

		public object remove(long key)
		{
			lock (_table)
			{
				if (!_table.TryGetValue(key, out Entry e))
					return null;
				removeEntry(e);
				return e.value;
			}
		}

		private void removeEntry(Entry e)
		{
			_table.Remove(e.key);
			if (e.link_prev == null) _first = e.link_next; else e.link_prev.link_next = e.link_next;
			if (e.link_next == null) _last = e.link_prev; else e.link_next.link_prev = e.link_prev;
		}

		/// <summary>True when any entry, oldest first, satisfies the test.</summary>
		public bool HasItem(Func<Entry, bool> test)
		{
			lock (_table)
			{
				for (Entry e = _first; e != null; e = e.link_next)
					if (test(e)) return true;
				return false;
			}
		}

		/// <summary>Calls the action on each entry, oldest first, on a copy taken under the lock.</summary>
		public void Foreach(Action<Entry> action)
		{
			List<Entry> entries = new List<Entry>();
			lock (_table)
			{
				for (Entry e = _first; e != null; e = e.link_next)
					entries.Add(e);
			}
			foreach (Entry e in entries)
				action(e);
		}

		public override string ToString() => _name + "[" + _table.Count + "/" + _capacity + "]";
	}
}
