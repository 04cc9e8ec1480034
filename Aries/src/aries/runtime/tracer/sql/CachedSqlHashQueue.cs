/*
 * Caches parsed SQL objects by hash in a chained hash table and also links them in insertion
 * order, from _tail (oldest) to _head (newest). When the count reaches capacity, intern evicts the
 * oldest entry before adding. Parsed SQL text is shared through a string table, and its entry is
 * removed on eviction.
 */
using System;
using System.Collections.Generic;

namespace aries.runtime.tracer.sql
{

    /// <summary>
    /// not-thread safe.
    /// </summary>
    internal class CachedSQLHashQueue
    {
        public int Count
        {
            get { return _count; }
        }

        public int Capacity
        {
            get { return _capacity; }
        }

        private readonly StringWeekHashtable _sqls = new StringWeekHashtable(2003, 1.0f);

        private readonly SQL[] _table;
        private readonly int _capacity;
        private int _count;
        private SQL _tail;
        private SQL _head;
        private readonly Object _lockInstance = new Object();

        internal CachedSQLHashQueue(int capacity)
        {
            // Table size is twice the requested capacity plus 7, so 100 gives 207; a capacity
            // below 1 gives 2013. The count limit equals the table size.
            var sqlLength = (capacity << 1) + 7;
            if (capacity < 1) {
                sqlLength = 2013;
            }

            _capacity = sqlLength;
            _table = new SQL[sqlLength];
        }

        /**
		 * 해쉬값이 충돌을나도, engine은 sql의 원본을 가지기 때문에 문제가 없다.
		 * 단, sqlopack이 해쉬를 가지고 구분하기는 하지만 full sql과 issql을 구분할때 차이가 나는 경우가 있을수
		 * 있으므로, SQL object의 equal비교는 page view service context안에서만 유효하다.
		 *
		 * @param hash
		 * @return null or SQL obj
		 */

		internal SQL get(int hash)
		{
			try
			{
				int index = getIndex(hash, _table.Length);
				// Walks one bucket chain; any exception yields null.
				for (SQL e = _table[index]; e != null; e = e.HashNext)
				{
					if (e.Hash == hash)
					{
						return e;
					}
				}
			}
			catch (System.Exception)
			{
			}
			return null;
		}

		internal SQL intern(int hash, int parsedSqlHash, String parsedSql,
			String parameter, List<int> inlineParameterIndex, List<int> boundParameterIndex, List<string> boundParameterNames,
			char parameterSymbol, int unnamedParamCount)
		{
			lock (_lockInstance)
			{
				SQL e = get(hash);
				// Matches on hash alone, so the other arguments are ignored once a hash is cached.
				if (e != null)
				{
					return e;
				}

				int index;
				if (_count >= _capacity)
				{
					// Eviction locates the oldest entry's bucket and unlinks it from there.
					index = getIndex(_tail.Hash, _table.Length);
				    SQL head = _table[index];
					removeTailItem(head, index);
				}

				string theParsedSql = _sqls.intern(parsedSqlHash, parsedSql);

                e = new SQL(hash, theParsedSql, parsedSqlHash, parameter, inlineParameterIndex, boundParameterIndex, boundParameterNames, parameterSymbol, unnamedParamCount);
				index = getIndex(hash, _table.Length);
				// A new entry goes to the front of its bucket and to the newest end of the order
				// list.
				e.HashNext = _table[index];
				_table[index] = e;
				if (_head == null)
				{
					_head = _tail = e;
				}
				else
				{
					_head.LinkNext = e;
					_head = e;
				}
				_count++;
				return e;
			}
		}
        
		private void removeTailItem(SQL e, int index)
		{
			SQL prev = null;
			for (; e != null; e = e.HashNext)
			{
				if (e == _tail)
				{
					if (prev != null)
					{
						prev.HashNext = e.HashNext;
					}
					else
					{
						_table[index] = e.HashNext;
					}
					// The next-oldest entry becomes the tail, and the evicted entry's links are
					// cleared.
					_tail = _tail.LinkNext;
					_count--;
					_sqls.remove(e.ParsedSqlHash);
					e.HashNext = e.LinkNext = null;
					return;
				}
				prev = e;
			}
		}
        
		private int getIndex(int hash, int sqlLength)
		{
			// Masking the sign bit keeps the index non-negative: hash -1 becomes 2147483647, which
			// is 1156 modulo 2013.
			return (hash & 0x7FFFFFFF) % sqlLength;
		}
	}
}
