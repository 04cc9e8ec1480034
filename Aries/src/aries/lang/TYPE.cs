/*
 * Defines the abstract base for protocol value types. Each subclass supplies a ProtocolTYPE tag
 * and writes its own payload. writeBytesToStream writes the tag byte and then the payload, and
 * rewinds if writing fails. The static next reads a tag from a MemoryStreamReader and hands the
 * payload to the matching subclass's toObject factory. The conversion helpers read STRING or
 * STRINGS values into ints, bools, arrays, sets, dictionaries and patterns, falling back to a
 * caller default. Their ref overloads compare the result with a held value and replace it only
 * when it differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using aries.@extension;
using aries.config;
using aries.net;
using aries.util;

namespace aries.lang {
	/// <summary> 
	/// <para> 
	/// 프로토콜에서 실제로 전송되는 자료 단위들.
	/// </para>
	/// <para>
	/// ProtocolTYPE.NADA만 Epropocol의 일반적인 Deocoder,
	/// Encoder의 처리 단위이고, 다음의 객체 타입들은 그후의
	/// mapping(번역)을 위한 것들이다. 
	/// </para>
	/// <para>
	/// byte, int등의 primitive type이 존재하지만, long5,
	/// pdate등의 Aries 자신만의 특별한 type도 포함하고 있다.
	/// TYPE.writeBytesToStream(...)는 전송될 bytes로 객체를
	/// 변환시키는 역할을 한다.
	/// </para>
	/// <para>
	/// DATA_PACK은 여러 TYPE들의 복합객체이다.
	/// </para>
	/// </summary>
	public abstract class TYPE {
		/// <summary>
		/// This tag is the first byte writeBytesToStream emits, and the conversion helpers check it
		/// to decide whether a value can be converted at all.
		/// </summary>
		public abstract ProtocolTYPE Type { get; }

		/// <summary>
		/// Writes only the payload; writeBytesToStream has already written the tag, and any
		/// exception thrown here triggers the rewind path.
		/// </summary>
		protected abstract void writeStream(MemoryStream outStream);

		/// <summary>
		/// TYPE.STRING과 INT등의 값 객체에 대해서만 호출한다.
		/// </summary>
		public abstract float NumberValue { get; }

		/// <summary>
		/// The scalar converters and StringToDict parse this text, so its format decides what they
		/// accept.
		/// </summary>
		public abstract string StringValue { get; }

		/// <summary>
		/// Declared abstract override so that every subclass must supply its own hash.
		/// </summary>
		public abstract override int GetHashCode();

		public void writeBytesToStream(MemoryStream outStream) {
			// Non-seekable streams are skipped entirely, because the failure path below must be
			// able to reset Position.
			if (!outStream.CanSeek) return;

			long oldPosition = 0;
			try {
				// The position is captured before the tag so that a failing writeStream can be
				// rewound to the start of this value rather than to mid-payload.
				oldPosition = outStream.Position;
				outStream.WriteByte((byte)Type);
				this.writeStream(outStream);
			} catch (System.Exception) {
				try {
					// On failure, the tag is rewritten at the saved position and followed by
					// writeEmpty's output; an exception in this fallback is swallowed too.
					outStream.Position = oldPosition;
					outStream.WriteByte((byte)Type);
					this.writeEmpty(outStream);
				} catch {
				}
			}
		}

		/// <summary>
		/// The default writes nothing, so on failure only the tag byte is rewritten; subclasses can
		/// override this to emit a placeholder payload.
		/// </summary>
		protected virtual void writeEmpty(MemoryStream outStream) {
		}

		public static void WriteNullBytes(MemoryStream outStream) {
			outStream.Write(ByteOrder.NullBytes, 0, ByteOrder.NullBytes.Length);
		}

		#region 특정자료형으로의 Casting

		/// <summary>
		/// 이 객체를 int[]로 변환한다.
		/// 만약 이 객체의 타입이 변환하기 부적합하면 defaultValue
		/// 객체가 반환된다. 
		/// 
		/// Type.STRINGS format을 처리. 파라미터에 들어온 default value는 설정방법
		/// 설명이 없는 경우에만 사용한다.
		/// </summary>
		public int[] ToIntArray(int[] defaultValue) {
			// Only STRINGS qualifies; a single STRING holding "1,2" still returns defaultValue.
			if (this.Type != ProtocolTYPE.STRINGS) return defaultValue;

			String[] v = ((STRINGS)this)._value;
			if (v == null) return defaultValue;
			// An empty array yields an empty int array, not the default.
			if (v.Length == 0) return new int[] { };
			// A single comma-joined entry is split, and entries that fail int.TryParse are
			// dropped: ["3,x,5"] gives [3,5], and ["1","2"] gives [1,2].
			if (v.Length == 1 && v[0].IndexOf(',') != -1)
				v = v[0].Split(',');

			List<int> intList = new List<int>(v.Length);
			foreach (string valStr in v) {
				int val;
				if (int.TryParse(valStr, out val)) intList.Add(val);
			}
			return intList.ToArray();
		}

		public void ToIntArray(ref bool changed, ref int[] oldValues,
			int[] defaultValue) {
			int[] newValues = ToIntArray(defaultValue);
			// Unlike the scalar ref overloads, this assigns changed in both directions, so it is
			// cleared when the values match.
			changed = !newValues.ArrayEqualsInAnySequence(oldValues);
			if (changed)
				oldValues = newValues;
		}

		public void StringToNoLockSet(ref bool changed, ref NoLockSet<string> oldValues,
			string[] defaultValue) {
			// A fresh set is built on every call; for anything other than STRINGS it is filled
			// from defaultValue.
			NoLockSet<string> newValues = new aries.util.NoLockSet<string>();
			STRINGS strings = this as STRINGS;
			if (strings != null) {
				newValues.AddRange(strings._value);
			} else {
				newValues.AddRange(defaultValue);
			}
			// changed is assigned either way here, and oldValues is replaced only when
			// HasSameElements reports a difference.
			changed = !newValues.HasSameElements(oldValues);
			if (changed) {
				oldValues = newValues;
			}
		}

		public void ToStringArray(ref bool changed, ref string[] oldValues,
			string[] defaultValue) {
			string[] newValues = null;
			STRINGS strings = this as STRINGS;
			if (strings != null) {
				// This is the STRINGS object's own array reference, so after assignment oldValues
				// shares that array with this value.
				newValues = strings._value;
			} else {
				newValues = defaultValue;
			}
			changed = !newValues.ArrayEqualsInAnySequence(oldValues);
			if (changed) {
				oldValues = newValues;
			}
		}

		/// <summary>
		/// Returns null for every type except STRINGS, rather than taking a default.
		/// </summary>
		public string[] ToStringArray() {
			STRINGS strings = this as STRINGS;
			if (strings != null) {
				return strings._value;
			} else {
				return null;
			}
		}

		public ConfigStringDictionary StringToDict(ConfigStringDictionary defaultValue) {
			// Both STRING and STRINGS are parsed through StringValue by InitializeFromString;
			// other types return defaultValue unchanged.
			if (this.Type != ProtocolTYPE.STRING && this.Type != ProtocolTYPE.STRINGS) {
				return defaultValue;
			}
			ConfigStringDictionary dict = new aries.config.ConfigStringDictionary();
			dict.InitializeFromString(this.StringValue);
			return dict;
		}

		public void StringToDict(ref bool changed, ref ConfigStringDictionary oldValues,
			ConfigStringDictionary defaultValue) {
			ConfigStringDictionary newValues = this.StringToDict(defaultValue);
			// This uses ConfigStringDictionary.Equals on the newly parsed dictionary against the
			// held one.
			changed = !newValues.Equals(oldValues);
			if (changed) {
				oldValues = newValues;
			}
		}

		/// <summary>
		/// Virtual, so a subclass may replace this parsing.
		/// </summary>
		public virtual bool ToBool(bool defaultValue) {
			if (this.Type != ProtocolTYPE.STRING && this.Type != ProtocolTYPE.STRINGS) {
				return defaultValue;
			}

			bool bVal;
			// bool.TryParse accepts only "true" or "false", ignoring case and surrounding
			// whitespace; for example, "1" falls back to defaultValue.
			if (!bool.TryParse(this.StringValue, out bVal)) {
				return defaultValue;
			}
			return bVal;
		}

		public virtual byte ToByte(byte defaultValue) {
			if (this.Type != ProtocolTYPE.STRING && this.Type != ProtocolTYPE.STRINGS) {
				return defaultValue;
			}

			byte val;
			// Out-of-range text such as "256" fails byte.TryParse and yields defaultValue.
			if (!byte.TryParse(this.StringValue, out val)) {
				return defaultValue;
			}
			return val;
		}

		/// <summary>
		/// The comparison is by string value, and changed is only ever raised here.
		/// </summary>
		public void ToStringValue(ref bool changed, ref string oldValue, string defaultValue) {
			if (this.StringValue != oldValue) {
				changed = true;
				oldValue = this.StringValue;
			}
		}

		/// <summary>
		/// changed is set to true on a difference but never cleared, so one flag can collect
		/// changes over several settings; the caller resets it beforehand.
		/// </summary>
		public void ToBool(ref bool changed, ref bool oldValue, bool defaultValue) {
			bool newValue = this.ToBool(defaultValue);
			if (newValue != oldValue) {
				changed = true;
				oldValue = newValue;
			}
		}

		public void ToByte(ref bool changed, ref byte oldValue, byte defaultValue) {
			byte newValue = this.ToByte(defaultValue);
			if (newValue != oldValue) {
				changed = true;
				oldValue = newValue;
			}
		}

		public char ToChar(char defaultValue) {
			if (this.Type != ProtocolTYPE.STRING && this.Type != ProtocolTYPE.STRINGS) {
				return defaultValue;
			}

			char val;
			// char.TryParse succeeds only for a one-character string, so "ab" yields defaultValue.
			if (!char.TryParse(this.StringValue, out val)) {
				return defaultValue;
			}
			return val;
		}

		public void ToChar(ref bool changed, ref char oldValue, char defaultValue) {
			char newValue = this.ToChar(defaultValue);
			if (newValue != oldValue) {
				changed = true;
				oldValue = newValue;
			}
		}

		public int ToInt32(int defaultValue) {
			if (this.Type != ProtocolTYPE.STRING && this.Type != ProtocolTYPE.STRINGS) {
				return defaultValue;
			}

			int val;
			// int.TryParse rejects partial numbers such as "12abc", which then yields
			// defaultValue.
			if (!int.TryParse(this.StringValue, out val)) {
				return defaultValue;
			}
			return val;
		}

		public void ToInt32(ref bool changed, ref int oldValue, int defaultValue) {
			int newValue = this.ToInt32(defaultValue);
			if (newValue != oldValue) {
				changed = true;
				oldValue = newValue;
			}
		}

		public StarPatternMatch[] ToStarPatternMatchArray(StarPatternMatch[] defaultValue) {
			// As in ToIntArray, only STRINGS converts; an empty array gives an empty result rather
			// than the default.
			if (this.Type != ProtocolTYPE.STRINGS) return defaultValue;

			string[] values = ((STRINGS)this)._value;
			if (values == null) return defaultValue;
			if (values.Length == 0) return new StarPatternMatch[] { };
			List<StarPatternMatch> valueList = new List<StarPatternMatch>();
			foreach (string s in values) {
				// Entries are trimmed, and blank ones are skipped: [" a* ", "", "b"] yields two
				// patterns.
				string valStr = s.Trim();
				if (!string.IsNullOrEmpty(valStr)) {
					valueList.Add(new StarPatternMatch(valStr));
				}
			}
			return valueList.ToArray();
		}

		public void ToStarPatternMatchArray(ref bool changed, ref StarPatternMatch[] oldValues,
			StarPatternMatch[] defaultValue) {
			StarPatternMatch[] newValues = this.ToStarPatternMatchArray(defaultValue);
			changed = !newValues.ArrayEqualsInAnySequence(oldValues);
			if (changed) {
				oldValues = newValues;
			}
		}

		#endregion

		/// <summary>
		/// Reads one tag byte, then lets the matching factory read that type's payload; NULL's
		/// factory takes no reader, so it reads no payload.
		/// </summary>
		public static TYPE next(MemoryStreamReader reader) {
			switch (reader.ReadType()) {
				case ProtocolTYPE.NULL:			return NULL.toObject();	

				case ProtocolTYPE.TINY_BYTES:	return TINY_BYTES.toObject(reader); 
				case ProtocolTYPE.BYTES:		return BYTES.toObject(reader); 
				case ProtocolTYPE.LONG_BYTES:	return LONG_BYTES.toObject(reader); 
	
				case ProtocolTYPE.BYTE:			return BYTE.toObject(reader); 
				case ProtocolTYPE.SHORT:		return SHORT.toObject(reader);
				case ProtocolTYPE.INT3:			return INT3.toObject(reader);
				case ProtocolTYPE.INT:			return INT.toObject(reader);  
				case ProtocolTYPE.LONG:			return LONG.toObject(reader); 
				case ProtocolTYPE.LONG5:		return LONG5.toObject(reader);

				case ProtocolTYPE.FLOAT:		return FLOAT.toObject(reader); 

				case ProtocolTYPE.DOUBLE:		return DOUBLE.toObject(reader); 

				case ProtocolTYPE.TINY_STRING:	return TINY_STRING.toObject(reader); 
				case ProtocolTYPE.STRING:		return STRING.toObject(reader); 
				case ProtocolTYPE.LONG_STRING:	return LONG_STRING.toObject(reader); 
		
				case ProtocolTYPE.TINY_STRINGS:	return TINY_STRINGS.toObject(reader); 				
				case ProtocolTYPE.STRINGS:		return STRINGS.toObject(reader); 
				case ProtocolTYPE.LONG_STRINGS:	return LONG_STRINGS.toObject(reader); 
			
				case ProtocolTYPE.TMAP:			return TMAP.toObject(reader);
				// No factory runs for TYPE_MAP; it yields null just like an unrecognized tag, so
				// callers must handle null.
				case ProtocolTYPE.TYPE_MAP:		return null;

				case ProtocolTYPE.TLIST:		return TLIST.toObject(reader);
				case ProtocolTYPE.TABLE:		return TABLE.toObject(reader); 

			    case ProtocolTYPE.SHORTS:	    return SHORTS.toObject(reader);
				case ProtocolTYPE.INTS:			return INTS.toObject(reader);
				case ProtocolTYPE.FLOATS:		return FLOATS.toObject(reader);
				case ProtocolTYPE.LONGS:		return LONGS.toObject(reader);
				case ProtocolTYPE.LONG5S:		return LONG5S.toObject(reader); 
				case ProtocolTYPE.DOUBLES:		return DOUBLES.toObject(reader);

				default:
					return null;
			}
		}
	}
}
