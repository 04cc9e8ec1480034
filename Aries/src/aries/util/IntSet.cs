using System.Collections.Generic;

namespace aries.util
{
	/// <summary>
	/// Set of int values; getFast returns the value when present and 0 when absent, the int
	/// counterpart of LongSet.getFast.
	/// </summary>
	public class IntSet
	{
		private readonly HashSet<int> _values;

		public IntSet(int initialCapacity, float loadFactor)
		{
			_values = new HashSet<int>();
		}

		public void put(int value)
		{
			lock (_values)
			{
				_values.Add(value);
			}
		}

		public int getFast(int value)
		{
			lock (_values)
			{
				return _values.Contains(value) ? value : 0;
			}
		}
	}

	/// <summary>
	/// Stack of int keys, used to collect keys while walking a queue and remove them afterwards.
	/// </summary>
	public class IntStack
	{
		private readonly Stack<int> _values = new Stack<int>();

		public void push(int value) => _values.Push(value);

		public int pop() => _values.Pop();

		public int size() => _values.Count;
	}
}
