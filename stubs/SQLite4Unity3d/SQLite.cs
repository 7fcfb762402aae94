// Thin adapter keeping the SQLite4Unity3d namespace the game names over the served sqlite-net
// (sqlite-net-pcl, namespace SQLite), which does the work. Only the members src/ calls. Errors come
// out as SQLite4Unity3d.SQLiteException, which the game catches. The row attributes [PrimaryKey]
// and [AutoIncrement] are sqlite-net's own (sqlite-net reads only its own attribute types): the
// game assembly imports them by name (src/Game.csproj, Using items).
using System;
using System.Collections.Generic;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4,
        NoMutex = 0x8000, FullMutex = 0x10000,
        SharedCache = 0x20000, PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        AllImplicit = 3,
        AutoIncPK = 4,
        FullTextSearch3 = 0x100,
        FullTextSearch4 = 0x200
    }

    /// <summary>
    /// Unlike SQLite4Unity3d's exception, this one has no Result code: the message is copied from
    /// the sqlite-net exception, and that exception is kept as the InnerException.
    /// </summary>
    public class SQLiteException : Exception
    {
        public SQLiteException(SQLite.SQLiteException inner) : base(inner.Message, inner)
        {
        }
    }

    /// <summary>
    /// This TableMapping only holds sqlite-net's mapping and exposes none of its members, unlike
    /// SQLite4Unity3d's, which offers the table name, the columns and the primary key.
    /// </summary>
    public class TableMapping
    {
        private readonly SQLite.TableMapping mapping;

        internal TableMapping(SQLite.TableMapping mapping)
        {
            this.mapping = mapping;
        }
    }

    public class SQLiteCommand
    {
        private readonly SQLite.SQLiteCommand command;

        internal SQLiteCommand(SQLite.SQLiteCommand command)
        {
            this.command = command;
        }

        public void Bind(string name, object val)
        {
            command.Bind(name, val);
        }

        public int ExecuteNonQuery()
        {
            return SQLiteConnection.Run(() => command.ExecuteNonQuery());
        }

        public override string ToString()
        {
            return command.ToString();
        }
    }

    public class SQLiteConnection : IDisposable
    {
        private readonly SQLite.SQLiteConnection connection;

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
        {
            connection = Run(() => new SQLite.SQLiteConnection(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks));
        }

        public TimeSpan BusyTimeout
        {
            get { return connection.BusyTimeout; }
            set { connection.BusyTimeout = value; }
        }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SQLite.SQLiteException e)
            {
                throw new SQLiteException(e);
            }
        }

        public int CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
        {
            return Run(() => (int)connection.CreateTable<T>((SQLite.CreateFlags)createFlags));
        }

        public int DropTable<T>()
        {
            return Run(() => connection.DropTable<T>());
        }

        public int Execute(string query, params object[] args)
        {
            return Run(() => connection.Execute(query, args));
        }

        public T ExecuteScalar<T>(string query, params object[] args)
        {
            return Run(() => connection.ExecuteScalar<T>(query, args));
        }

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            return Run(() => connection.Query<T>(query, args));
        }

        public int Insert(object obj)
        {
            return Run(() => connection.Insert(obj));
        }

        public int InsertAll(System.Collections.IEnumerable objects)
        {
            return Run(() => connection.InsertAll(objects));
        }

        public int InsertOrReplace(object obj)
        {
            return Run(() => connection.InsertOrReplace(obj));
        }

        public int Update(object obj)
        {
            return Run(() => connection.Update(obj));
        }

        public int Delete(object objectToDelete)
        {
            return Run(() => connection.Delete(objectToDelete));
        }

        public TableMapping GetMapping<T>()
        {
            return new TableMapping(connection.GetMapping<T>());
        }

        public SQLiteCommand CreateCommand(string cmdText, params object[] ps)
        {
            return new SQLiteCommand(connection.CreateCommand(cmdText, ps));
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
