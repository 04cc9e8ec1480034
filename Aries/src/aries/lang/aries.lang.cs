/*
 * Defines wire-protocol value types. Each one reports a ProtocolTYPE tag, writes its payload in
 * writeStream (or writeEmpty), and is rebuilt by a static toObject that reads the same layout back
 * from a MemoryStreamReader. The string and byte types cut their contents to a maximum length when
 * constructed, so the length prefixes they write stay within range. TABLE, TLIST and TMAP write
 * each child through the child's own writeBytesToStream and read each child back through
 * TYPE.next, so nested values are handled recursively; null children are written as null bytes.
 * TABLE and TLIST keep a growable array plus a separate used-count, while TMAP is a chained hash
 * table keyed by string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using aries.net;
using aries.util;
namespace aries.lang
{
	/// <summary>
	/// Array of strings in which every entry is non-null and at most short.MaxValue (32767)
	/// characters long after construction.
	/// </summary>
	public class STRINGS:STRINGA
	{
		public readonly string[] _value;
		public STRINGS()
		{
			this._value=ByteOrder.EmptyStrings;
		}
		public STRINGS(string[] value)
		{
			// A null input becomes the shared empty array. Otherwise the caller's own array is
			// kept, so the normalising loop below rewrites the caller's entries in place.
			if(value==null){this._value=ByteOrder.EmptyStrings;return;}
			this._value=value;
			//check length
			for(int i=0;i<this._value.Length;i++){
				if(this._value[i]==null){
					this._value[i]=string.Empty;
				}else if(this._value[i].Length>short.MaxValue){
					this._value[i]=this._value[i].Substring(0,short.MaxValue);
				}
			}
		}
		public override ProtocolTYPE Type { get { return ProtocolTYPE.STRINGS; } }
		public override int Length { get { return _value==null?0:_value.Length; } }
		public override string StringValue{
			get{
				// No entries gives null and one entry gives that string unchanged; {"a","b"} gives
				// "[a,b]".
				if(_value.Length==0)return null;
				if(_value.Length==1)return _value[0];
				StringBuilder sb=new StringBuilder();
				sb.Append("[");
				sb.Append(string.Join(",",_value));
				sb.Append("]");
				return sb.ToString();
			}
		}
		public override float NumberValue { get { return 0f;} }
	
		public override string ToString(){
			if(_value==null) return null;
			return string.Join("\n",_value);
		}
	
		/// <summary>
		/// Layout is a short entry count followed by each entry through ByteUtil.writeString;
		/// toObject reads it back in the same order.
		/// </summary>
		protected override void writeStream(MemoryStream outStream)
		{
			ByteUtil.writeShort(outStream,(short)(Length));
			for(int i=0;i<Length;i++)
				ByteUtil.writeString(outStream,_value[i]);
		}
		protected override void writeEmpty(MemoryStream outStream)
		{ ByteUtil.writeShort(outStream,(short)0); }
	
		/// <summary>
		/// Hash of the form h*31 plus each entry's hash, in order, with overflow allowed to wrap by
		/// unchecked; {"a","b"} and {"b","a"} usually hash differently.
		/// </summary>
		public override int GetHashCode () {
			int h=0;
			for (int i=0; i<this._value.Length; i++)
				h=unchecked(h*31+(this._value[i]==null?0:this._value[i].GetHashCode()));
			return h;
		}
		/// <summary>
		/// The comparison is order-sensitive and uses C# string ==, which compares by value, so two
		/// separate arrays with the same strings are equal.
		/// </summary>
		public override bool Equals (Object obj) {
			STRINGS target=obj as STRINGS;
			if(target==null) return false;
			if(this._value.Length!=target.Length) return false;
			for (int i=0; i<this._value.Length; i++)
				if(this._value[i]!=target._value[i]) return false;
			return true;
		}
		/// <summary>
		/// The count is read as a short widened to int; the constructor then applies the null and
		/// length rules again to the decoded strings.
		/// </summary>
		public static TYPE toObject(MemoryStreamReader reader)
		{
			int size=reader.ReadShortAsInt();
			string[] values=new string[size];
			for(int i=0;i<size;i++)
				values[i]=reader.ReadString();
			return new STRINGS(values);
		}
		/// <summary>
		/// Writes straight into the array, without the null-to-empty or length rules that the
		/// constructor applies.
		/// </summary>
		public override void set(int idx , String n){
			this._value[idx]=n;
		}
		/// <summary>
		/// Null gives a zero-element value; any other string becomes a single element.
		/// </summary>
		internal new static TYPE fromString(string value){
			return value==null?new STRINGS(new String[0]):new STRINGS(new String[]{value});
		}
		/// <summary>
		/// Produces "true" or "false" in lower case.
		/// </summary>
		internal static TYPE fromString(bool value){return new STRINGS(new String[]{value.ToString().ToLower()});}
		/// <summary>
		/// A null set gives an empty value; otherwise the conversion is delegated to the set's own
		/// toStrings.
		/// </summary>
		internal static TYPE fromNoLockSetString(NoLockSet<string> target){
			if(target==null) return new STRINGS(new String[0]);
			return target.toStrings();
		}
		internal new static TYPE fromString<T>(T value){
			return value==null?new STRINGS(new String[0]):new STRINGS(new String[]{value.ToString()});
		}
		/// <summary>
		/// A null or zero-length array both map to the default constructor and its shared empty
		/// array.
		/// </summary>
		internal static TYPE fromStringArray(string[] text){
			if(text==null||text.Length==0) return new STRINGS();
			return new STRINGS(text);
		}

		internal string Join(string separator)
		{
			return string.Join(separator,_value);
		}
	}
	/// <summary>
	/// Grid of TYPE cells with named columns. _size counts the rows in use, and a row stays a null
	/// reference until set stores a first cell in it.
	/// </summary>
	public class TABLE : TYPE
	{
		/// <summary>
		/// The length of the column-name array fixes the number of columns used by set, writeStream
		/// and Equals.
		/// </summary>
		protected internal string[] _head;//TABLE欄位定義
		protected internal TYPE[][] _data;
		//dynamic capacity
		protected internal int _size;
		TMAP _property;
		/// <summary>
		/// Starts with room for 31 rows and copies the column names into the array built by the
		/// other constructor.
		/// </summary>
		public TABLE(string[] head):this(31,head.Length){
			Array.Copy(head,0,_head,0,head.Length);
		}
		/// <summary>
		/// Every column name starts as an empty string. A negative capacity throws only after the
		/// header array has been built.
		/// </summary>
		public TABLE(int initcapacity, int cols){
			_head=new string[cols];
			for(int i=0; i<cols; i++)
				_head[i]=string.Empty;
			if(initcapacity < 0)throw new ArgumentException("Illegal Capacity: "+ initcapacity);
			this._data=new TYPE[initcapacity][];
		}
		//get value
		public override float NumberValue { get { return 0f;} }
		public virtual TMAP Properties{ set{	_property=value;	} }//設定自訂屬性
		public override string StringValue { get { return "{TABLE}"; } }
		/// <summary>
		/// For example, headers a and b with one row of 1 and 2 give "{['a','b']\n[1,2]}".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{[").Append(HeadString).Append("]");
			for (int i = 0; i < _size; i++) 
				sb.Append("\n[").Append(getRowString(i)).Append("]");
			sb.Append("}");
			return sb.ToString();
		}
		public override ProtocolTYPE Type { get { return ProtocolTYPE.TABLE; } }
		/// <summary>
		/// Layout: int row count, int column count, each column name as a tiny string, then
		/// rows*cols cells in row order, then the properties map. Null rows and null cells still
		/// write null bytes, so the reader always finds exactly cols values per row.
		/// </summary>
		protected override void writeStream(MemoryStream outStream)
		{
			int cols = _head.Length;
			ByteUtil.writeInt(outStream,_size);
			ByteUtil.writeInt(outStream,cols);
			for(int i=0;i<cols;i++)
				ByteUtil.writeTinyString(outStream,_head[i]);
			for(int i=0;i<_size;i++)
			{
				if(_data[i]==null)
				{
					for(int j=0;j<cols;j++)
						TYPE.WriteNullBytes(outStream);
					continue;
				}
				for(int j=0;j<cols;j++)
				{
					TYPE s=_data[i][j];
					if(s==null) TYPE.WriteNullBytes(outStream);
					else s.writeBytesToStream(outStream);
				}
			}
			if(_property==null) TYPE.WriteNullBytes(outStream);//NoProperty
			else _property.writeBytesToStream(outStream);
		}
	
		/// <summary>
		/// Writes zero rows, zero columns and a null properties slot, which is the same sequence
		/// toObject expects.
		/// </summary>
		protected override void writeEmpty(MemoryStream outStream)
		{
			ByteUtil.writeInt(outStream,0);//size=0
			ByteUtil.writeInt(outStream,0);//cols=0
			WriteNullBytes(outStream);//NoProperty
		}
		public virtual string HeadString{
			get{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < _head.Length; i++) {
					if (i > 0) sb.Append(",");
					string name = _head[i];
					sb.Append("'" + name + "'");
				}
				return sb.ToString();
			}
		}
		/// <summary>
		/// Joins the row's cells with commas using each cell's ToString; a null cell adds nothing
		/// between its commas.
		/// </summary>
		public virtual string getRowString(int x){
			TYPE[] row = @get(x);
			StringBuilder sb = new StringBuilder();
			for(int i=0;i<row.Length;i++){
				if(i>0) sb.Append(",");
				sb.Append(row[i]);
			}
			return sb.ToString();
		}
		public virtual void setHead(int col, string nm){
			this._head[col]=nm;
		}
		/// <summary>
		/// Increases the capacity, if necessary, to ensure that it can hold at least the
		/// number of elements specified by the minimum capacity argument.
		/// </summary>
		/// <param name="minCapacity"> the desired minimum capacity
		/// @since 1.2 </param>
		public virtual void ensureCapacity(int minCapacity)
		{
			// With no array yet, it allocates exactly the requested capacity.
			if(_data==null){
				_data=new TYPE[minCapacity][];
				return;
			}
			int oldCapacity = _data.Length;
			if (minCapacity > oldCapacity)
			{
				Object[] oldData = _data;
				// The array grows by half plus one, so 31 becomes 47. If that is still below the
				// minimum, the minimum is used instead.
				int newCapacity = (oldCapacity * 3)/2 + 1;
				if(newCapacity < minCapacity) newCapacity = minCapacity;
				_data = new TYPE[newCapacity][];
				// Only the first _size rows are copied; slots past that start as null.
				Array.Copy(oldData, 0, _data, 0, _size);
			}
		}
		/// <summary>
		/// Returns the stored row array itself, not a copy, so a caller's changes show up in the
		/// table. A row with no values set is null.
		/// </summary>
		public virtual TYPE[] get(int index)
		{
			RangeCheck(index);
			return _data[index];
		}
		/// <summary>
		/// Null and NULL values are ignored and leave the cell null. Only the upper column bound is
		/// checked here; a negative column fails at the array access.
		/// </summary>
		public virtual void set(int row, int col , TYPE value)
		{
			RangeCheck(row);
			if(col>=_head.Length)throw new IndexOutOfRangeException("input: "+col+", valid column: "+_head.Length);
			if(value!=null && !(value is NULL))
			{
				if(_data[row]==null)_data[row]=new TYPE[_head.Length];
				_data[row][col]=value;
			}
		}
		/// <summary>
		/// Checks only the upper bound; a negative index fails later at the array access.
		/// </summary>
		void RangeCheck(int index)
		{
			if (index >= _size)
				throw new IndexOutOfRangeException("index: "+index+", size: "+_size);
		}
		/// <summary>
		/// Uses the row count, which equal tables always share, so it agrees with Equals.
		/// </summary>
		public override Int32 GetHashCode () {
			return _size;
		}
		/// <summary>
		/// Two tables are equal when they match in row count, column names, which rows are null,
		/// each cell through object.Equals, and the properties map.
		/// </summary>
		public override Boolean Equals (Object obj) {
			TABLE target=obj as TABLE;
			if(target==null) return false;
			if(_size!=target._size) return false;
			if(!IsHeadEqual(target))return false;
			for(int i=0;i<_size;i++){
				if(_data[i]==null){
					if(target._data[i]!=null) return false;
					continue;
				}else if(_data[i]!=null&&target._data[i]==null) return false;
				for(int j=0;j<_head.Length;j++){
					if(!object.Equals(_data[i][j],target._data[i][j])) return false;
				}
			}
			if(_property!=null){ if(!_property.Equals(target._property))return false;} else if(target._property!=null)return false;
			return true;
		}
		bool IsHeadEqual(TABLE target){
			if(_head.Length!=target._head.Length) return false;
			for(Int32 i=0;i<_head.Length;i++){
				if(_head[i]!=target._head[i])return false;
			}
			return true;
		}
		/// <summary>
		/// Appends rows that are all null. Copying from a fresh array clears any leftover slots:
		/// with a size of 2, add(3) ensures capacity 5, nulls slots 2 to 4 and sets the size to 5.
		/// </summary>
		public virtual void add(int rows)
		{
			ensureCapacity(_size + rows);
			TYPE[][] buf=new TYPE[rows][];
			Array.Copy(buf, 0, _data, _size, rows);
			_size += rows;
		}
		/// <summary>
		/// Rejects negative counts and then rebuilds the table one row at a time. Cells read as
		/// NULL are dropped by set and stay null.
		/// </summary>
		public static TYPE toObject(MemoryStreamReader reader)
		{
			int size=reader.ReadInt32();
			int cols=reader.ReadInt32();
			if(size<0) throw new ApplicationException("Invalid TABLE size="+size);
			if(cols<0) throw new ApplicationException("Invalid TABLE cols="+cols);
			List<string> head=new List<string>();
			for(int i=0;i<cols;i++)
			{
				string nm=reader.ReadTinyString();
				head.Add(nm);
			}
			TABLE table=new TABLE(head.ToArray());
			for(int j=0;j<size;j++)
			{
				table.add(1);//grow size as rows are read
				for(int i=0;i<cols;i++)
				{
					table.set(j,i,TYPE.next(reader));
				}
			}
			// The value after the cells is always read so the stream stays aligned, but it is kept
			// as properties only when it is a TMAP.
			TYPE ptype=TYPE.next(reader);
			if(ptype.Type==ProtocolTYPE.TMAP)
				table.Properties=(TMAP)ptype;
			return table;
		}
	}
	/// <summary>
	/// Byte array of at most 127 bytes, written with a one-byte length prefix.
	/// </summary>
	public class TINY_BYTES:TYPE
	{
		public byte[] _value;
		public TINY_BYTES()
		{
			_value=ByteOrder.EmptyBytes;
		}

		public TINY_BYTES(byte[] value)
		{
			if(value==null){ _value=ByteOrder.EmptyBytes; return; }
			_value=value;
			// Arrays longer than 127 bytes are copied into a new 127-byte array; shorter arrays
			// are kept without copying.
			if(_value.Length > 127) {
				_value=new byte[127];
				Array.Copy(value, _value,127);
			}
		}
		public override ProtocolTYPE Type { get { return ProtocolTYPE.TINY_BYTES; } }
		public override string ToString()
		{
			return "byte[]";
		}
		public override float NumberValue{get{return 0f;}}
		/// <summary>
		/// Decodes through CharEncoding.getString and returns null if decoding throws.
		/// </summary>
		public override string StringValue{get
			{
				if(_value==null) return null;
				try
				{
					return CharEncoding.getString(_value);
				}
				catch(Exception){ return null;}
			}}

		/// <summary>
		/// The length is clamped again because _value is public and can be replaced after
		/// construction.
		/// </summary>
		protected override void writeStream(MemoryStream outStream)
		{
			int len=_value.Length;
			if(len>127) len=127;
			outStream.WriteByte((byte)len);
			outStream.Write(_value,0,len);
		}
		protected override void writeEmpty(MemoryStream outStream)
		{outStream.WriteByte((byte)0);}
		
		/// <summary>
		/// Each byte is added as an unsigned value from 0 to 255 into the h*31 running hash.
		/// </summary>
		public override Int32 GetHashCode () {
			int h=0;
			for (int i=0; i<this._value.Length; i++)
				h=unchecked(h*31+this._value[i]);
			return h;
		}
		public override Boolean Equals (Object obj) {
			TINY_BYTES target=obj as TINY_BYTES;
			if(target==null) return false;
			if(this._value.Length!=target._value.Length) return false;
			for (int i=0; i<this._value.Length; i++)
				if(this._value[i]!=target._value[i]) return false;
			return true;
		}
		public static TYPE toObject(MemoryStreamReader reader)
		{
			// A byte length can be up to 255; the constructor then cuts anything over 127 bytes.
			byte size=reader.ReadByte();
			return new TINY_BYTES(reader.ReadBytes(size));
		}
		/// <summary>
		/// Builds a standalone encoding. For example, 3 bytes give a 5-byte array: the type tag,
		/// the length 3, then the three bytes.
		/// </summary>
		public static byte[] toBytes(byte[] value)
		{
			byte[] b=new byte[2+value.Length];
			b[0]=(byte)ProtocolTYPE.TINY_BYTES;
			b[1]=(byte)value.Length;
			setbytes(b,2,value);
			return b;
		}
		/// <summary>
		/// Returns dest so the call can be chained; src must fit in dest starting at offset.
		/// </summary>
		public static byte[] setbytes(byte[] dest,int offset,byte[] src){
			Array.Copy(src,0,dest,offset,src.Length);
			return dest;
		}
		public static byte[] setbytes(byte[] dest,int offset,byte[] src,int len){
			Array.Copy(src,0,dest,offset,len);
			return dest;
		}
	}
	/// <summary>
	/// String of at most 127 characters; null becomes an empty string.
	/// </summary>
	public class TINY_STRING:TYPE
	{
		public string _value;
		public TINY_STRING():this(string.Empty){}
		public TINY_STRING(string value)
		{
			if(value==null){ _value=string.Empty; return; }
			_value=value;
			if(_value.Length > 127)
				_value=_value.Substring(0,127);
		}
		public override ProtocolTYPE Type { get { return ProtocolTYPE.TINY_STRING; } }
		public override string StringValue{get{return _value;}}
		public override float NumberValue { get { return 0f;} }

		public override string ToString(){return this.StringValue;}
		protected override void writeStream(MemoryStream outStream)
		{
			ByteUtil.writeTinyString(outStream,_value);
		}
		protected override void writeEmpty(MemoryStream outStream)
		{ByteUtil.writeTinyString(outStream,null);}

		public override Int32 GetHashCode () {
			if(_value!=null)return this._value.GetHashCode ();
			return 0;
		}
		/// <summary>
		/// Compares strings by value through C# string ==.
		/// </summary>
		public override Boolean Equals (Object obj) {
			TINY_STRING target=obj as TINY_STRING;
			if(target==null) return false;
			return this._value==target._value;
		}
		public static TYPE toObject(MemoryStreamReader reader)
		{
			return new TINY_STRING(reader.ReadTinyString());
		}
	}
	/// <summary>
	/// Like STRINGS, but each entry is limited to 127 characters and written as a tiny string.
	/// </summary>
	public class TINY_STRINGS:STRINGA
	{
		public readonly string[] _value;
		public TINY_STRINGS()
		{
			this._value=ByteOrder.EmptyStrings;
		}
		public TINY_STRINGS(string[] value)
		{
			if(value==null){this._value=ByteOrder.EmptyStrings;return;}
			this._value=value;
			//check length
			for(Int32 i=0;i<this._value.Length;i++){
				if(this._value[i]==null){
					this._value[i]=string.Empty;
				}else if(this._value[i].Length>127){
					this._value[i]=this._value[i].Substring(0,127);
				}
			}
		}
		public override ProtocolTYPE Type { get { return ProtocolTYPE.TINY_STRINGS; } }
		/// <summary>
		/// Always adds brackets, even for zero or one entry: {} gives "[]" and {"a"} gives "[a]".
		/// </summary>
		public override string StringValue{
			get{
				StringBuilder sb=new StringBuilder();
				sb.Append("[");
				for(Int32 i=0;i<_value.Length;i++){
					if(i>0)sb.Append(",");
					sb.Append(_value[i]);
				}
				sb.Append("]");
				return sb.ToString();
			}
		}
		public override float NumberValue { get { return 0f;} }
		public override int Length { get { return _value.Length; } }
	
		public override string ToString(){return this.StringValue;}
		/// <summary>
		/// Writes a short entry count followed by each entry as a tiny string.
		/// </summary>
		protected override void writeStream(MemoryStream outStream)
		{
			ByteUtil.writeShort(outStream,(Int16)(this.Length));
			for(Int32 i=0;i<Length;i++)
				ByteUtil.writeTinyString(outStream,_value[i]);
		}
		protected override void writeEmpty(MemoryStream outStream)
		{ByteUtil.writeShort(outStream,0);}
	
		public override Int32 GetHashCode () {
			int h=0;
			for (int i=0; i<this._value.Length; i++)
				h=unchecked(h*31+(this._value[i]==null?0:this._value[i].GetHashCode()));
			return h;
		}
		
		public override Boolean Equals (Object obj) {
			TINY_STRINGS target=obj as TINY_STRINGS;
			if(target==null) return false;
			if(this._value.Length!=target.Length) return false;
			for (int i=0; i<this._value.Length; i++)
				if(this._value[i]!=target._value[i]) return false;
			return true;
		}
		/// <summary>
		/// Reads the short count, then that many tiny strings; the constructor normalises them
		/// again.
		/// </summary>
		public static TYPE toObject(MemoryStreamReader reader)
		{
			int size=reader.ReadShortAsInt();
			String[] values=new String[size];
			for(int i=0;i<size;i++)
				values[i]=reader.ReadTinyString();
			return new TINY_STRINGS(values);
		}
		/// <summary>
		/// Writes straight into the array, without the null and length rules that the constructor
		/// applies.
		/// </summary>
		public override void set(int idx , String n){
			this._value[idx]=n;
		}
	}
	/// <summary>
	/// Growable list of TYPE values; _size counts the slots in use.
	/// </summary>
	public class TLIST :TYPE
	{
		protected internal TYPE[] _data;
		//dynamic capacity
		protected internal int _size;
		/// <summary>
		/// One shared instance, created once and returned on every EmptyInstance call.
		/// </summary>
		static TLIST _emptyInstance=new TLIST();
		public static TLIST EmptyInstance{get{return _emptyInstance;}}
		/// <summary>
		/// The default capacity is 107 slots.
		/// </summary>
		public TLIST():this(107){}
		public TLIST(int initialCapacity)
		{
			if(initialCapacity < 0)
				throw new ArgumentException("Illegal Capacity: "+
					initialCapacity);
			this._data=new TYPE[initialCapacity];
		}
		/// <summary>
		/// toArray returns exactly size elements, so the copy's capacity equals its size and the
		/// first add makes it grow.
		/// </summary>
		public TLIST( TLIST c){_size=c.size(); _data=c.toArray();}

		//get value
		public override float NumberValue { get { return 0f;} }
		public override string StringValue { get { return "{TLIST}"; } }
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder ("(TLIST){");
			for (int i = 0; i < size(); i++)
			{
				if (i > 0) sb.Append (",");
				sb.Append (get_Renamed (i));
			}
			sb.Append ("}");
			return sb.ToString ();
		}
		public override ProtocolTYPE Type { get { return ProtocolTYPE.TLIST; } }
		/// <summary>
		/// Writes an int count and then each element; a null slot is written as null bytes.
		/// </summary>
		protected override void writeStream(MemoryStream outStream)
		{
			ByteUtil.writeInt(outStream,_size);
			for(int i=0;i<_size;i++)
			{
				if(_data[i]==null){TYPE.WriteNullBytes(outStream);continue;}
				_data[i].writeBytesToStream(outStream);
			}
		}
	
		protected override void writeEmpty(MemoryStream outStream)
		{ByteUtil.writeInt(outStream,0);}
	
		/// <summary>
		/// Increases the capacity, if necessary, to ensure that it can hold at least the
		/// number of elements specified by the minimum capacity argument.
		/// </summary>
		/// <param name="minCapacity"> the desired minimum capacity
		/// @since 1.2 </param>
		public virtual void ensureCapacity(int minCapacity)
		{
			int oldCapacity = _data.Length;
			if (minCapacity > oldCapacity)
			{
				Object[] oldData = _data;
				// Grows by half plus one, so 107 becomes 161, or straight to minCapacity if that
				// is larger.
				int newCapacity = (oldCapacity * 3)/2 + 1;
				if(newCapacity < minCapacity) newCapacity = minCapacity;
				_data = new TYPE[newCapacity];
				Array.Copy(oldData, 0, _data, 0, _size);
			}
		}
		public  int size(){return _size;}
		/// <summary>
		/// Copies the element references into a new array of length _size.
		/// </summary>
		public virtual TYPE[] toArray()
		{
			TYPE[] b=new TYPE[_size];
			Array.Copy(_data, 0, b,0,_size);
			return b;
		}
		/// <summary>
		/// Indexes past _size throw IndexOutOfRangeException; slots beyond it are never exposed.
		/// </summary>
		public virtual TYPE get_Renamed(int index)
		{
			RangeCheck(index);
			return _data[index];
		}
		/// <summary>
		/// Appends the specified element to the end of this list.
		/// 
		/// </summary>
		/// <param name="o"> element to be appended to this list. </param>
		/// <returns> <tt>true</tt>
		/// </returns>
		public virtual bool add(TYPE o)
		{
			// A null argument is stored as a new NULL instance, so elements added here are never
			// null.
			if( o == null ) o = new NULL();
			ensureCapacity(_size+1);
			_data[_size++] = o;
			return true;
		}
		/// <summary>
		/// Checks if the given index is in range. If not, throws an appropriate
		/// runtime exception.  This method does *not* check if the index is
		/// negative: It is always used immediately prior to an array access,
		/// which throws an IndexOutOfRangeException if index is negative.
		/// </summary>
		void RangeCheck(int index)
		{
			if (index >= _size)
				throw new IndexOutOfRangeException("index: "+index+", size: "+_size);
		}
		/// <summary>
		/// Uses the element count, which equal lists share.
		/// </summary>
		public override Int32 GetHashCode () {
			return _size;
		}
		/// <summary>
		/// Compares position by position with each element's Equals, so order matters.
		/// </summary>
		public override Boolean Equals (Object obj) {
			TLIST target=obj as TLIST;
			if(target==null) return false;
			if(this._size!=target._size) return false;
			for(int i=0;i<this._size;i++){
				if(this._data[i]==null){
					if(target._data[i]!=null) return false;
					continue;
				}
				else if(this._data[i]!=null&&target._data[i]==null) return false;
				if(!this._data[i].Equals(target._data[i])) return false;
			}
			return true;
		}
		/// <summary>
		/// Rejects a negative count and reads each element through TYPE.next; a null result turns
		/// into NULL through add.
		/// </summary>
		public static TYPE toObject(MemoryStreamReader reader)
		{
			int size=reader.ReadInt32();
			if(size<0) throw new ApplicationException("Invalid TLIST size="+size);
			TLIST list=new TLIST();
			for(int i=0;i<size;i++)
				{list.add(TYPE.next(reader));}
			return list;
		}
	}
	/// <summary>
	/// String-keyed hash table with separate chaining. The bucket is (hash &amp; 0x7FFFFFFF) %
	/// length, which clears the sign bit so the index is never negative.
	/// </summary>
	public class TMAP:TYPE
	{
		/// <summary>
		/// Singly linked chain node; new entries are pushed onto the head of their bucket's chain.
		/// </summary>
		internal class Entry
		{
			internal string _key;
			internal TYPE _value;
			internal Entry _next;
	
			protected internal Entry(string key, TYPE value, Entry next)
			{
				this._key=key;
				this._value=value;
				this._next=next;
			}
		}
		[NonSerialized]
		private TMAP.Entry[] _table;

		[NonSerialized]
		private int _count;

		/// <summary>
		/// Entry count at which the next new key triggers a rehash; it equals capacity times the
		/// load factor.
		/// </summary>
		private int _threshold;

		/// <summary>
		/// The load factor for the hashtable.
		///  @serial;
		/// </summary>
		private readonly float _loadFactor;
		static TMAP _emptyInstance=new TMAP();
		public static TMAP EmptyInstance{get{return _emptyInstance;}}
		/// <summary>
		/// 107 buckets at 0.9 give a threshold of 96.
		/// </summary>
		public TMAP():this(107, 0.9f){}
		public TMAP(int initialCapacity, float loadFactor)
		{
			if(initialCapacity<0)
				throw new ArgumentException("Illegal Capacity: "+initialCapacity);
			if(loadFactor<=0 || float.IsNaN(loadFactor))
				throw new ArgumentException("Illegal Load: "+loadFactor);
	
			// A capacity of 0 becomes 1 so the modulo in bucket lookups never divides by zero.
			if(initialCapacity==0)
				initialCapacity=1;
			this._loadFactor=loadFactor;
			this._table=new TMAP.Entry[initialCapacity];
			this._threshold=(int)(initialCapacity*loadFactor);
		}
		//get value
		public override float NumberValue { get { return 0f;} }
		public override string StringValue { get { return "{TMAP}"; } }
		/// <summary>
		/// Entries appear in enumeration order: buckets from the highest index down, each chain
		/// from its head.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder ("(TMAP){");
			IEnumerator t = getEnumeration(CollectionEnumMode.ENTRIES);
			for (int i = 0; t.MoveNext(); i++)
			{
				if (i > 0) sb.Append (",");
				TMAP.Entry e=(TMAP.Entry)t.Current;
				string k = e._key;
				TYPE v = e._value;
				sb.Append (k).Append ("=").Append (v);
			}
			sb.Append ("}");
			return sb.ToString ();
		}
		public override ProtocolTYPE Type { get { return ProtocolTYPE.TMAP; } }
		/// <summary>
		/// Writes an int count, then for each entry the key as a tiny string followed by the value.
		/// The order is the enumeration order, not insertion order.
		/// </summary>
		protected override void writeStream(MemoryStream outStream)
		{
			ByteUtil.writeInt(outStream,_count);
			IEnumerator t=getEnumeration(CollectionEnumMode.ENTRIES);
			while(t.MoveNext())
			{
				TMAP.Entry e=(TMAP.Entry)t.Current;
				string k=e._key;
				ByteUtil.writeTinyString(outStream,k);
				if(e._value==null){TYPE.WriteNullBytes(outStream);continue;}
				e._value.writeBytesToStream(outStream);
			}
		}
	
		protected override void writeEmpty(MemoryStream outStream)
		{ByteUtil.writeInt(outStream,0);}
	
		public virtual System.Collections.IEnumerator keys()
		{
			return getEnumeration(CollectionEnumMode.KEYS);
		}
		/// <summary>
		/// The key must not be null, because calling GetHashCode on null throws
		/// NullReferenceException.
		/// </summary>
		public virtual bool containsKey(string key)
		{
			int hash=key.GetHashCode();
			TMAP.Entry[] tab = _table;
			int index = (hash & 0x7FFFFFFF) % tab.Length;
			for(TMAP.Entry e = tab[index]; e!=null; e = e._next)
				if(e._key==key)return true;
			return false;
		}
		/// <summary>
		/// Returns null both when the key is missing and when null was stored; containsKey tells
		/// the two apart.
		/// </summary>
		public virtual TYPE get(string key)
		{
			int hash=key.GetHashCode();
			TMAP.Entry[] tab = _table;
			int index = (hash & 0x7FFFFFFF) % tab.Length;
			for(TMAP.Entry e = tab[index]; e!=null; e = e._next)
				if(e._key==key)return e._value;
			return null;
		}
		public LONG_BYTES getLongBytes(string key){
			return (LONG_BYTES)get(key);
		}
		/// <summary>
		/// A missing key gives "". The single-string types return their raw text, STRINGS and
		/// LONG_STRINGS use StringValue (for STRINGS, an empty value gives null), and any other
		/// type gives "".
		/// </summary>
		public String getString(string key)
		{
			TYPE temp_object=get(key);
			if(temp_object==null)return "";
			switch(temp_object.Type){
				case ProtocolTYPE.STRING     : return ((STRING     )temp_object)._value;
				case ProtocolTYPE.TINY_STRING: return ((TINY_STRING)temp_object)._value;
				case ProtocolTYPE.LONG_STRING: return ((LONG_STRING)temp_object)._value;
				case ProtocolTYPE.STRINGS      :return ((STRINGS      )temp_object).StringValue;
				case ProtocolTYPE.LONG_STRINGS :return ((LONG_STRINGS )temp_object).StringValue;
				default:return "";
			}
		}
		/// <summary>
		/// The capacity becomes 2n+1, so 107 becomes 215 with threshold 193 at 0.9. Existing nodes
		/// are relinked rather than copied, and each chain's order is reversed.
		/// </summary>
		protected internal virtual void rehash()
		{
			int oldCapacity = _table.Length;
			TMAP.Entry[] oldMap = _table;
			int newCapacity = oldCapacity * 2 + 1;
			TMAP.Entry[] newMap = new TMAP.Entry[newCapacity];
			_threshold = (int)(newCapacity * _loadFactor);
			_table = newMap;
			for(int i = oldCapacity ; i-- > 0 ;)
			for(TMAP.Entry old = oldMap[i] ; old != null ; )
			{
				TMAP.Entry e=old;
				old=old._next;
				int index = (e._key.GetHashCode() & 0x7FFFFFFF) % newCapacity;
				e._next = newMap[index];
				newMap[index] = e;
			}
		}
		/// <summary>
		/// Replacing an existing key returns the old value and leaves the count unchanged. A new
		/// key returns null; with defaults, the 97th distinct key finds the count at 96 and
		/// rehashes first.
		/// </summary>
		public virtual TYPE put(string key, TYPE value)
		{
			int hash=key.GetHashCode();
			TMAP.Entry[] tab = _table;
			int index = (hash & 0x7FFFFFFF) % tab.Length;
			TMAP.Entry e=tab[index];
			for(;e!=null;e=e._next)
				if(e._key==key)
				{
					TYPE old=e._value;
					e._value=value;
					return old;
				}
	
			if(_count >= _threshold)
			{
				// Rehash the table if the threshold is exceeded
				rehash();
	
				// The bucket index must be recomputed because the rehash changed the table length.
				tab=_table;
				index=(hash & 0x7FFFFFFF) % tab.Length;
			}
	
			// Creates the new entry.
			e=new TMAP.Entry(key, value, tab[index]);
			tab[index]=e;
			_count++;
			return null;
		}
	
		/// <summary>
		/// An empty map returns the shared empty enumerator; otherwise a new enumerator walks the
		/// current table.
		/// </summary>
		private IEnumerator getEnumeration(CollectionEnumMode type)
		{
			if(_count==0)return EmptyEnumerator.Empty;
			return new Enumerator(this, type);
		}
		// Views
		public int Count {get { return _count;}}
		/// <summary>
		/// Uses the entry count, which equal maps share.
		/// </summary>
		public override Int32 GetHashCode ()
		{
			return _count;
		}
		public override Boolean Equals (Object obj) {
			TMAP target=obj as TMAP;
			if(target==null) return false;
			if(this._count!=target._count) return false;
			if(!IsEquals(target,CollectionEnumMode.ENTRIES)) return false;
			return true;
		}
		/// <summary>
		/// Every key in this map must exist in the target with a value equal under object.Equals.
		/// Because Equals has already matched the counts and keys are unique, this also makes the
		/// two key sets identical.
		/// </summary>
		bool IsEquals(TMAP target,CollectionEnumMode choose){
			IEnumerator it=getEnumeration(choose);
			while(true)
			{
				if(!it.MoveNext()) return true;
				if(it.Current==null)continue;
				TMAP.Entry e1=(TMAP.Entry)it.Current;
				if(!target.containsKey(e1._key)){return false;}
				if(!object.Equals(e1._value,target.get(e1._key))){
					return false;
				}
			}
		}
		public virtual string stringValue(string key)
		{
			TYPE td=get(key);
			return td==null?null:td.StringValue;
		}
		/// <summary>
		/// A missing key or a value that is not a NUMBER gives 0; intValue and longValue follow the
		/// same rule.
		/// </summary>
		public byte byteValue(string key)
		{
			TYPE td=get(key);
			return td is NUMBER?((NUMBER)td).byteValue():(byte)0;
		}
		public int intValue(string key)
		{
			TYPE td=get(key);
			return td is NUMBER?((NUMBER)td).intValue():0;
		}
		public long longValue(string key)
		{
			TYPE td=get(key);
			return td is NUMBER?((NUMBER)td).longValue():0L;
		}
		/// <summary>
		/// True for any non-zero int value, so a missing key gives false.
		/// </summary>
		public bool boolValue(string key){return intValue(key)!=0;}
		/// <summary>
		/// Duplicate keys in the stream overwrite earlier ones through put, so Count can end up
		/// smaller than the size read.
		/// </summary>
		public static TYPE toObject(MemoryStreamReader reader)
		{
			int size=reader.ReadInt32();

			if(size<0) throw new ApplicationException("Invalid TMAP size="+size);
			TMAP map=new TMAP();
			for(int i=0;i<size;i++)
			{
				string key=reader.ReadTinyString();
				TYPE dataobj=next(reader);
				map.put(key , dataobj);
			}
			return map;
		}
		private class Enumerator:IEnumerator
		{
			object IEnumerator.Current { get { return _current; } }
			/// <summary>
			/// Returns false once nextElement finds no more entries.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				_current=this.nextElement();
				return _current!=null;
			}
			void IEnumerator.Reset()
			{
				_current=null;
			}
			private object _current;
			private void InitBlock(TMAP enclosingInstance)
			{
				this._enclosingInstance=enclosingInstance;
			}
			private TMAP _enclosingInstance;
			public TMAP Enclosing_Instance
			{
				get
				{
					return _enclosingInstance;
				}
			}
			internal TMAP.Entry[] _table;
			internal int _index;
			internal TMAP.Entry _entry;
			internal CollectionEnumMode _type;
			/// <summary>
			/// When no entry is pending, it scans downward for the next non-empty bucket and saves
			/// its position. It then returns the key or the entry, depending on the mode, and moves
			/// on to that entry's _next.
			/// </summary>
			public virtual object nextElement()
			{
				TMAP.Entry et = _entry;
				int i = _index;
				TMAP.Entry[] t = _table;
				while(et==null && i>0)
					et=t[--i];
				_entry=et;
				_index=i;
				if(et==null) return et;
				TMAP.Entry me=_entry;
				_entry=me._next;
				switch(_type)
				{
					case CollectionEnumMode.KEYS: return me._key;
					case CollectionEnumMode.ENTRIES: return me;
					default: throw new ArgumentOutOfRangeException("TMAP Enumerator");
				}
			}
			/// <summary>
			/// The index starts at the table length, so the first --i lands on the last bucket.
			/// </summary>
			internal Enumerator(TMAP enclosingInstance, CollectionEnumMode type)
			{
				InitBlock(enclosingInstance);
				_table=Enclosing_Instance._table;
				_index=_table.Length;
				_entry=null;
				this._type = type;
			}
		}
	}
}
