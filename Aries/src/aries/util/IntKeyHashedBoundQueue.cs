using System.Collections.Generic;

namespace aries.util
{
	/// <summary>
	/// Map from int keys to values that keeps insertion order and holds at most its capacity:
	/// putting a new key into a full queue drops the oldest entry. Callers lock it themselves.
	/// </summary>
	public class IntKeyHashedBoundQueue
	{
		public class Entry
		{
			public int key;
			public object value_Renamed;
			public Entry link_next;
			internal Entry link_prev;
		}

		private readonly string _name;
		private readonly int _capacity;
		private readonly Dictionary<int, Entry> _table = new Dictionary<int, Entry>();
		private Entry _first;
		private Entry _last;

		public IntKeyHashedBoundQueue(string name, int capacity)
		{
			_name = name;
			_capacity = capacity > 0 ? capacity : 1;
		}

		/// <summary>The oldest entry; follow link_next for the newer ones.</summary>
		public Entry First => _first;

		public int size() => _table.Count;

		public bool contains(int key) => _table.ContainsKey(key);

		public object get_Renamed(int key)
		{
			return _table.TryGetValue(key, out Entry e) ? e.value_Renamed : null;
		}

		/// <summary>
		/// Stores the value; an existing key keeps its place in the order. Returns the old value.
		/// </summary>
		public object put(int key, object value)
		{
			if (_table.TryGetValue(key, out Entry e))
			{
				object old = e.value_Renamed;
				e.value_Renamed = value;
				return old;
			}
			while (_table.Count >= _capacity)
				remove(_first.key);
			e = new Entry { key = key, value_Renamed = value, link_prev = _last };
			if (_last == null) _first = e; else _last.link_next = e;
			_last = e;
			_table[key] = e;
			return null;
		}

		public object remove(int key)
		{
			if (!_table.TryGetValue(key, out Entry e))
				return null;
			_table.Remove(key);
			if (e.link_prev == null) _first = e.link_next; else e.link_prev.link_next = e.link_next;
			if (e.link_next == null) _last = e.link_prev; else e.link_next.link_prev = e.link_prev;
			return e.value_Renamed;
		}

		public void clear()
		{
			_table.Clear();
			_first = _last = null;
		}

		public override string ToString() => _name + "[" + _table.Count + "/" + _capacity + "]";
	}
}
