using System.Collections.Generic;

namespace aries.util
{
	/// <summary>
	/// Set of int keys that holds at most its capacity; adding to a full set drops the oldest key.
	/// contains hands out a slot that put takes back, so a caller can test, do its work, and then
	/// add the key in two steps.
	/// </summary>
	public class IntBoundSet
	{
		private readonly string _name;
		private readonly int _capacity;
		private readonly HashSet<int> _keys = new HashSet<int>();
		private readonly Queue<int> _order = new Queue<int>();

		public IntBoundSet(string name, int capacity)
		{
			_name = name;
			_capacity = capacity > 0 ? capacity : 1;
		}

		/// <summary>
		/// slot is the position the key takes when put: the current size, or 0 once the set is full
		/// and the oldest key makes way.
		/// </summary>
		public bool contains(int key, out int slot)
		{
			lock (_keys)
			{
				slot = _keys.Count < _capacity ? _keys.Count : 0;
				return _keys.Contains(key);
			}
		}

		public void put(int key, int slot)
		{
			lock (_keys)
			{
				if (!_keys.Add(key))
					return;
				_order.Enqueue(key);
				while (_keys.Count > _capacity)
					_keys.Remove(_order.Dequeue());
			}
		}

		public int size()
		{
			lock (_keys)
			{
				return _keys.Count;
			}
		}

		public void clear()
		{
			lock (_keys)
			{
				_keys.Clear();
				_order.Clear();
			}
		}

		public override string ToString() => _name + "[" + size() + "/" + _capacity + "]";
	}
}
