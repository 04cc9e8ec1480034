// Part of the DataServer stand-in for the data collection server: decodes the raw records the agent
// sends, type by type, as the agent's RawRecord writes them.
using System.Reflection;
using System.Text;
using aries.core;
using aries.lang.profile;

namespace DataServer
{
	/// <summary>
	/// Reads the agent's raw records: after the 4-byte data type come items, each a variable length
	/// and its bytes (most types put an item count first, as a list); numbers are big-endian in as
	/// few bytes as hold them, and a nested record is an item holding its own count and items.
	/// </summary>
	internal sealed class RawReader
	{
		private readonly byte[] _data;
		private int _pos;
		private readonly int _end;

		internal RawReader(byte[] data, int pos, int end)
		{
			_data = data;
			_pos = pos;
			_end = end;
		}

		internal bool More => _pos < _end;

		internal int Length()
		{
			int b = _data[_pos++];
			int size = b == 0xFE ? 2 : b == 0xFD ? 3 : b == 0xFC ? 4 : 0;
			if (size == 0) return b;
			int v = 0;
			for (int i = 0; i < size; i++) v = v << 8 | _data[_pos++];
			return v;
		}

		/// <summary>The next item's bytes.</summary>
		internal byte[] Item()
		{
			int len = Length();
			byte[] item = new byte[len];
			Array.Copy(_data, _pos, item, 0, len);
			_pos += len;
			return item;
		}

		/// <summary>A number item, sign-extended from its bytes; an empty item is 0.</summary>
		internal long Long()
		{
			byte[] b = Item();
			if (b.Length == 0) return 0;
			long v = (sbyte)b[0];
			for (int i = 1; i < b.Length; i++) v = v << 8 | b[i];
			return v;
		}

		internal string Text(bool nullable = false)
		{
			byte[] b = Item();
			if (b.Length == 0) return nullable ? null : "";
			return nullable ? Encoding.UTF8.GetString(b, 1, b.Length - 1) : Encoding.UTF8.GetString(b);
		}

		/// <summary>A nested record, or null for an empty (null) one.</summary>
		internal RawReader Record(bool nullable = false)
		{
			int len = Length();
			if (len == 0) return null;
			int end = _pos + len;
			if (nullable) _pos++;
			var inner = new RawReader(_data, _pos, end);
			inner.Length();
			_pos = end;
			return inner;
		}

		internal void Skip(int items)
		{
			for (int i = 0; i < items; i++) Item();
		}
	}

	public static partial class Program
	{
		/// <summary>A raw record: its data type, then its fields as the decoder for that type reads them.</summary>
		static string Raw(aries.net.InputPacketData p)
		{
			MemoryStream body = p.GetWriteStream();
			byte[] data = body.ToArray();
			var type = (RootRawDataType)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
			var reader = new RawReader(data, 4, data.Length);
			MethodInfo decoder = typeof(Program).GetMethod("Decode_" + type, BindingFlags.NonPublic | BindingFlags.Static);
			string fields = decoder == null ? $"{data.Length - 4} bytes" : (string)decoder.Invoke(null, new object[] { reader });
			return $"raw {type} {fields}";
		}

		static string Decode_TRANSACTION(RawReader r)
		{
			r.Length();
			var x = $"type={r.Long()} end={r.Long()} elapsed={r.Long()} cpu={r.Long()} sql={r.Long()}/{r.Long()}ms external={r.Long()}/{r.Long()}ms fetch={r.Long()}/{r.Long()}ms";
			long txid = r.Long();
			r.Skip(5);
			long error = r.Long();
			r.Record(true);
			long service = r.Long();
			r.Skip(6);
			long status = r.Long();
			return $"txid={txid} service={service} {x} error={error} httpStatus={status}";
		}

		static string Decode_PROFILE_LIST(RawReader r)
		{
			r.Length();
			var sb = new StringBuilder($"txid={r.Long()} service={r.Long()}");
			RawReader list = r.Record();
			while (list != null && list.More)
			{
				RawReader entry = list.Record();
				byte type = (byte)entry.Long();
				RawReader index = entry.Record();
				sb.Append($" | #{index.Long()}<{index.Long()} ").Append(ProfileEntry(type, entry.Record()));
			}
			return sb.ToString();
		}

		static string Decode_ACTIVE_SERVICE_LIST(RawReader r)
		{
			r.Length();
			var services = new List<string>();
			while (r.More)
			{
				RawReader s = r.Record();
				long service = s.Long(), elapsed = s.Long(), txid = s.Long();
				s.Skip(3);
				s.Record(true);
				s.Skip(3);
				long step = s.Long(), hash = s.Long();
				s.Skip(4);
				long sqlCount = s.Long(), fetchCount = s.Long(), status = s.Long();
				services.Add($"txid={txid} service={service} elapsed={elapsed} status={status} step={step} running={hash} sql={sqlCount} fetch={fetchCount}");
			}
			return $"{services.Count} running [{string.Join("; ", services)}]";
		}

		/// <summary>Floats: the count, then each float after its own length.</summary>
		static string Decode_SEPARATED_CPU_TIME(RawReader r)
		{
			int count = r.Length();
			var values = new List<string>();
			for (int i = 0; i < count; i++)
			{
				byte[] b = r.Item();
				Array.Reverse(b);
				values.Add(BitConverter.ToSingle(b, 0).ToString("0.##"));
			}
			return "[" + string.Join(", ", values) + "]";
		}

		static string Decode_DB_CONNECTION_COUNT(RawReader r)
		{
			r.Length();
			RawReader pool = r.Record();
			return pool == null ? "none" : $"{pool.Text()} total={pool.Long()} active={pool.Long()}";
		}

		static string Decode_DISK_OR_PARTITION(RawReader r)
		{
			r.Length();
			var disks = new List<string>();
			while (r.More)
			{
				RawReader d = r.Record();
				disks.Add($"{d.Text()} total={d.Long()} available={d.Long()} free={d.Long()}");
			}
			return string.Join("; ", disks);
		}

		static string Decode_ACCUMULATED_GC_COUNT(RawReader r) => "count=" + r.Long();

		static string Decode_ACCUMULATED_GC_TIME(RawReader r) => "time=" + r.Long();

		static string Decode_DEPLOY_EVENT(RawReader r)
		{
			r.Length();
			return $"key={r.Long()} start={r.Long()}/{r.Long()} dir={r.Text(true)} size={r.Long()} modified={r.Long()} kind={r.Long()}";
		}

		static string Decode_DEPLOY_RESOURCE(RawReader r)
		{
			r.Length();
			return $"event={r.Long()} name={r.Text()} contents={r.Text().Length} chars modified={r.Long()} type={r.Long()} size={r.Long()}";
		}

		static string Decode_ARIES_FRONT_MEASURE(RawReader r)
		{
			r.Length();
			return $"txid={r.Long()} dom={r.Long()} render={r.Long()} request={r.Long()} response={r.Long()} dns={r.Long()} app={r.Text(true)} pageLoad={r.Text(true)}";
		}

		/// <summary>One profile entry, as RawRecord.CreateFromPiData writes each kind.</summary>
		static string ProfileEntry(byte type, RawReader d)
		{
			if (d == null) return $"0x{type:x2}";
			switch (type)
			{
				case PiData.TYPE_METHOD: return $"method start={d.Long()} cpu={d.Long()} time={d.Long()}/{d.Long()} key={d.Long()} error={d.Long()}";
				case PiData.TYPE_EXTERNAL_CALL:
					string ext = $"external start={d.Long()} cpu={d.Long()} time={d.Long()}/{d.Long()}";
					RawReader call = d.Record(true);
					string target = "";
					if (call != null)
					{
						long kind = call.Long();
						RawReader ip = call.Record(true);
						target = $" kind={kind}" + (ip == null ? "" : $" to={ip.Text()}:{ip.Long()}");
					}
					return ext + target + $" xtype={d.Long()} name={d.Long()} method={d.Long()} error={d.Long()}";
				case PiData.TYPE_SQL_EXEC:
					string sql = $"sql start={d.Long()} cpu={d.Long()} time={d.Long()}/{d.Long()}";
					d.Record(true);
					sql += $" exec={d.Long()} key={d.Long()}";
					d.Skip(2);
					RawReader inline = d.Record();
					RawReader bound = d.Record();
					var parameters = new List<string>();
					while (bound != null && bound.More)
					{
						RawReader b = bound.Record();
						parameters.Add(b.Text() + "=" + b.Text());
					}
					sql += $" params=[{string.Join(", ", parameters)}] error={d.Long()}";
					d.Item();
					return sql + $" db={d.Text(true)}";
				case PiData.TYPE_SQL_FETCH: return $"fetch start={d.Long()} cpu={d.Long()} time={d.Long()} count={d.Long()}";
				case PiData.TYPE_MESSAGE: return $"message start={d.Long()} cpu={d.Long()} time={d.Long()} \"{d.Text(true)}\"";
				case PiData.TYPE_DBMESSAGE: return $"dbmessage start={d.Long()} cpu={d.Long()} time={d.Long()}/{d.Long()} type={d.Long()} \"{d.Text(true)}\"";
				case PiData.TYPE_METHOD_PARAM: return $"param start={d.Long()} cpu={d.Long()} key={d.Long()} \"{d.Text()}\"";
				case PiData.TYPE_METHOD_RETURN: return $"return start={d.Long()} cpu={d.Long()} key={d.Long()} \"{d.Text()}\"";
				case PiData.ERROR:
					string err = $"error start={d.Long()} cpu={d.Long()}";
					RawReader e = d.Record();
					return err + $" type={e.Long()} message={e.Long()}";
				default: return $"0x{type:x2}";
			}
		}
	}
}
