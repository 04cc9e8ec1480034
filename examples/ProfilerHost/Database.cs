using System.Data;
using System.Data.Common;
using System.Reflection;
using aries;
using MySqlConnector;
using Npgsql;

namespace ProfilerHost
{
	/// <summary>
	/// Real work on PostgreSQL (Npgsql) and MariaDB (MySqlConnector) on loopback, each driver call
	/// hooked as the profiler rewrites that driver's method. Readers are read through the hook the
	/// profiler puts on DbDataReader.Read.
	/// </summary>
	public class Database
	{
		/// <summary>
		/// The fallback is used only when the variable is not set at all.
		/// </summary>
		static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

		readonly string _postgres = Setting("ARIES_EXAMPLE_PG", "Host=127.0.0.1;Username=aries;Password=aries;Database=aries");
		readonly string _mariadb = Setting("ARIES_EXAMPLE_MYSQL", "Server=127.0.0.1;User ID=aries;Password=aries;Database=aries");

		public int Postgres()
		{
			var connection = new NpgsqlConnection(_postgres);
			Hooked.Call((ref bool e) => Interception.NpgsqlConnectionOpen2000_Preprocess(connection, ref e),
				(c, ex) => Interception.NpgsqlConnectionOpen2000_Postprocess(connection, c, ex), connection.Open);
			// Inside Open the driver takes its pool from PoolManager.GetOrAdd, a method the profiler rewrites.
			object pool = typeof(NpgsqlConnection).Assembly.GetType("Npgsql.PoolManager").GetMethod("GetOrAdd", BindingFlags.Static | BindingFlags.NonPublic)
				.Invoke(null, new object[] { _postgres, null });
			// The pool has already been fetched above, so this body only hands that result to the
			// hooks.
			Hooked.Call((ref bool e) => Interception.NpgsqlPoolManagerGetOrAdd2000_Preprocess(null, ref e, _postgres, null),
				(c, ex, r) => Interception.NpgsqlPoolManagerGetOrAdd2000_Postprocess(null, c, ex, r), () => pool);
			try
			{
				// The table is created only if absent and then emptied, so every run starts from
				// the same three rows with qty 10, 20 and 30.
				NonQuery(connection.CreateCommand(), "create table if not exists orders (id int primary key, item varchar(40), qty int)");
				NonQuery(connection.CreateCommand(), "delete from orders");
				for (int i = 1; i <= 3; i++)
				{
					var insert = connection.CreateCommand();
					insert.Parameters.AddWithValue("id", i);
					insert.Parameters.AddWithValue("item", "item" + i);
					insert.Parameters.AddWithValue("qty", i * 10);
					NonQuery(insert, "insert into orders (id, item, qty) values (@id, @item, @qty)");
				}
				var query = connection.CreateCommand();
				query.CommandText = "select id, item, qty from orders where qty >= @min order by id";
				// With a minimum of 10, all three rows match, so Postgres returns 3.
				query.Parameters.AddWithValue("min", 10);
				var reader = Hooked.Call((ref bool e) => Interception.PostgreExecuteReader2000_Preprocess(query, ref e, CommandBehavior.Default),
					(c, ex, r) => Interception.PostgreExecuteReader2000_Postprocess(query, c, ex, r), () => query.ExecuteReader());
				int rows = ReadAll(reader);
				Hooked.Call((ref bool e) => Interception.NpgsqlDataReaderDispose2000_Preprocess(reader, ref e, true),
					(c, ex) => Interception.NpgsqlDataReaderDispose2000_Postprocess(reader, c, ex), reader.Dispose);

				var failing = connection.CreateCommand();
				failing.CommandText = "select count(*) from no_such_table";
				// The query is meant to fail. The Postprocess hook receives the exception before
				// this catch swallows it, and other exception types still propagate.
				try
				{
					Hooked.Call((ref bool e) => Interception.PostgreExecuteScalar2000_Preprocess(failing, ref e),
						(c, ex, r) => Interception.PostgreExecuteScalar2000_Postprocess(failing, c, ex, r), () => failing.ExecuteScalar());
				}
				catch (PostgresException)
				{
				}
				return rows;
			}
			finally
			{
				// The connection is closed through its hooks even when a step above throws.
				Close(connection);
			}
		}

		public int MariaDb()
		{
			var connection = new MySqlConnection(_mariadb);
			Hooked.Call((ref bool e) => Interception.MySqlConnectorMySqlConnectionOpenAsync1000_Preprocess(connection, ref e, 0, CancellationToken.None),
				(c, ex) => Interception.MySqlConnectorMySqlConnectionOpenAsync1000_Postprocess(connection, c, ex, null), connection.Open);
			// Inside Open the driver takes its pool from ConnectionPool.GetPool, a method the profiler rewrites.
			MethodInfo getPool = typeof(MySqlConnection).Assembly.GetType("MySqlConnector.Core.ConnectionPool").GetMethod("GetPool", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			// The same logging object goes to both the real GetPool call and its hooks.
			object logging = typeof(MySqlConnection).GetProperty("LoggingConfiguration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connection);
			Hooked.Call((ref bool e) => Interception.MySqlConnectorConnectionPoolGet2000_Preprocess(null, ref e, _mariadb, logging, false),
				(c, ex, r) => Interception.MySqlConnectorConnectionPoolGet2000_Postprocess(null, c, ex, r), () => getPool.Invoke(null, new object[] { _mariadb, logging, false }));
			try
			{
				NonQuery(connection.CreateCommand(), "create table if not exists orders (id int primary key, item varchar(40), qty int)");
				NonQuery(connection.CreateCommand(), "delete from orders");
				for (int i = 1; i <= 3; i++)
				{
					var insert = connection.CreateCommand();
					insert.Parameters.AddWithValue("@id", i);
					insert.Parameters.AddWithValue("@item", "item" + i);
					insert.Parameters.AddWithValue("@qty", i * 10);
					NonQuery(insert, "insert into orders (id, item, qty) values (@id, @item, @qty)");
				}
				var query = connection.CreateCommand();
				query.CommandText = "select id, item, qty from orders where qty >= @min order by id";
				// With a minimum of 20, only two rows match, so MariaDB returns 2.
				query.Parameters.AddWithValue("@min", 20);
				var reader = Hooked.Call((ref bool e) => Interception.MySqlConnectorExecuteReader1000_Preprocess(query, ref e),
					(c, ex, r) => Interception.MySqlConnectorExecuteReader1000_Postprocess(query, c, ex, r), () => query.ExecuteReader());
				int rows = ReadAll(reader);
				Hooked.Call((ref bool e) => Interception.MySqlConnectorReaderValueTaskDisposeAsync1000_Preprocess(reader, ref e, 0, CancellationToken.None),
					(c, ex) => Interception.MySqlConnectorReaderValueTaskDisposeAsync1000_Postprocess(reader, c, ex, default), reader.Dispose);

				var failing = connection.CreateCommand();
				failing.CommandText = "select count(*) from no_such_table";
				try
				{
					Hooked.Call((ref bool e) => Interception.MySqlConnectorExecuteScalar1000_Preprocess(failing, ref e),
						(c, ex, r) => Interception.MySqlConnectorExecuteScalar1000_Postprocess(failing, c, ex, r), () => failing.ExecuteScalar());
				}
				catch (MySqlException)
				{
				}
				return rows;
			}
			finally
			{
				Hooked.Call((ref bool e) => Interception.MySqlConnectorCloseAsync1000_Preprocess(connection, ref e, true, 0),
					(c, ex) => Interception.MySqlConnectorCloseAsync1000_Postprocess(connection, c, ex, null), connection.Close);
			}
		}

		static void NonQuery(DbCommand command, string text)
		{
			command.CommandText = text;
			// Any command that is not an NpgsqlCommand is given the MySqlConnector hooks.
			if (command is NpgsqlCommand)
				Hooked.Call((ref bool e) => Interception.PostgreExecuteNonQuery2000_Preprocess(command, ref e),
					(c, ex, r) => Interception.PostgreExecuteNonQuery2000_Postprocess(command, c, ex, r), command.ExecuteNonQuery);
			else
				Hooked.Call((ref bool e) => Interception.MySqlConnectorExecuteNonQuery1000_Preprocess(command, ref e),
					(c, ex, r) => Interception.MySqlConnectorExecuteNonQuery1000_Postprocess(command, c, ex, r), command.ExecuteNonQuery);
		}

		static int ReadAll(DbDataReader reader)
		{
			int rows = 0;
			// Every Read call passes through the hooks, including the last one, which returns
			// false.
			while (Hooked.Call((ref bool e) => Interception.SqlReaderRead2000_Preprocess(reader, ref e),
				(c, ex, r) => Interception.SqlReaderRead2000_Postprocess(reader, c, ex, r), reader.Read))
				rows++;
			return rows;
		}

		static void Close(DbConnection connection)
		{
			Hooked.Call((ref bool e) => Interception.SqlConnectionClose2000_Preprocess(connection, ref e),
				(c, ex) => Interception.SqlConnectionClose2000_Postprocess(connection, c, ex), connection.Close);
		}
	}
}
