/*
 * Builds a Table value in one memory stream. The stream holds a tag, a four-byte row count patched
 * in later, the column count and names, and the row cells. It ends with either a NULL or a TMap of
 * named properties. A row is counted only when an Append call passes endOfRow true. Cells use
 * allowNull, so false, zero and null all become the Empty tag.
 */
using System;
using System.IO;

namespace aries.lang
{
	/// <summary>
	/// 名前付きの結果型プロトコル
	/// </summary>
	public class StreamTABLE
	{
		private readonly System.IO.MemoryStream _ms;
		private StreamTMAP _tmap;	// 遅延割当
		private int _count;

		/// <summary>
		/// First use stamps the current row count at offset 1 and starts a TMap on the same stream.
		/// All rows must therefore be appended before the first PutProperty, because later cells
		/// would land inside the map and not be counted.
		/// </summary>
		private StreamTMAP PropertyStore
		{
			get {
				if (_tmap == null) {
					WriteCountBytes();
					_tmap = new StreamTMAP(_ms);
				}
				return _tmap;
			}
		}


		public int Count
		{
			get {
				return _count;
			}
		}

		/// <summary>
		/// 名前付きの結果型プロトコル
		/// </summary>
		/// <param name="heads">column names</param>
		public StreamTABLE(string[] heads)
		{
			_ms = new MemoryStream();

			// ----------- ↓ LARGE
			_ms.WriteByte((byte)TypeCode.Table);

			// ----------- ↓ LARGE
			_count = 0;
			ByteOrder.LittleToBig.WriteInt32(_ms, 0);

			// ----------- ↓ LARGE
			// 型情報
			ByteOrder.LittleToBig.WriteInt32(_ms, heads.Length);
			for (int i = 0; i < heads.Length; ++i) {
				ByteOrder.LittleToBig.WriteTinyString(_ms, heads[i]);
			}
		}

		public void AppendNull(bool endOfRow = false)
		{
			ProtocolExtension.WriteNULL(_ms);
			EndOfRow(endOfRow);
		}

		public void AppendBool(bool value, bool endOfRow = false)
		{
			ProtocolExtension.WriteBool(_ms, value, true);
			EndOfRow(endOfRow);
		}

		public void AppendTinyString(string value, bool endOfRow = false)
		{
			ProtocolExtension.WriteTinyString(_ms, value, true);
			EndOfRow(endOfRow);
		}

		public void AppendString(string value, bool endOfRow = false)
		{
			ProtocolExtension.WriteString(_ms, value, true);
			EndOfRow(endOfRow);
		}

		public void AppendInt32(int value, bool endOfRow = false)
		{
			ProtocolExtension.WriteInt32(_ms, value, true);
			EndOfRow(endOfRow);
		}

		internal void AppendLong(long value, bool endOfRow = false)
		{
			ProtocolExtension.WriteInt64(_ms, value, true);
			EndOfRow(endOfRow);
		}

		public virtual void PutProperty(string key, string value)
		{
		    this.PropertyStore.Append(key, value);
		}

		public virtual void PutProperty(string key, int value)
		{
		    this.PropertyStore.Append(key, value);
		}

        public virtual void PutProperty(string key, long value)
		{
		    this.PropertyStore.Append(key, value);
		}

		private void EndOfRow(bool endOfRow)
		{
			if (endOfRow) {
				_count++;
			}
		}

        /// <summary>
        /// Stream出力
        /// </summary>
        /// <param name="target">書き込み先</param>
		/// <remarks>メモリストリームからStreamストリームへの書き込み</remarks>
		public void writeBytes(Stream target)
		{
			// Without properties, the row count is stamped here and a NULL marks the empty
			// property section. With properties, the row count was stamped when the map began, so
			// only the map's entry count needs updating.
			if (_tmap == null) {
				WriteCountBytes();
				ProtocolExtension.WriteNULL(_ms);
			} else {
				_tmap.WriteCountBytes();
			}

			ProtocolExtension.CopyTo(_ms, target);
		}

		private void WriteCountBytes()
		{
			// Offset 1 is just past the Table tag, where the constructor reserved four zero bytes
			// for the row count.
			ByteOrder.LittleToBig.WriteInt32(_ms.GetBuffer(), _count, 1);
		}
	}
}
