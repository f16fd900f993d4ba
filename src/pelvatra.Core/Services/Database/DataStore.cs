/*
 * Opens the database once in the constructor and creates the tables of the six entity types. Every
 * read and write of the shared connection runs under one lock, so calls from several threads run
 * one at a time. If opening fails the connection is null, which IsConnectionEstablished reports;
 * every other method then throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using pelvatra.Core.Services.Database.Data;
using SQLite;

namespace pelvatra.Core.Services.Database
{
    // Keeps the program's entities in one SQLite database in the root of the file store.
    public class DataStore : IDataStore
    {
        const string DATABASE_FILE = "pelvatra.db";

        readonly object locker = new object();
        readonly SQLiteConnection connection;

        public DataStore(IMvxFileStore fileStore)
        {
            try
            {
                // sqlite-net's CreateTable only creates what is missing, so reopening an existing
                // database keeps its rows.
                connection = new SQLiteConnection(fileStore.NativePath(DATABASE_FILE));
                connection.CreateTable<DataBundle>();
                connection.CreateTable<User>();
                connection.CreateTable<DeviceCredentials>();
                connection.CreateTable<DeviceExports>();
                connection.CreateTable<AppLanguage>();
                connection.CreateTable<ApplicationParameters>();
            }
            catch (Exception ex)
            {
                Mvx.Error("Unable to open the database: {0}", ex);
                // A connection that opened but then failed on a table is disposed so that the file
                // isn't left open.
                connection?.Dispose();
                connection = null;
            }
        }

        public bool IsConnectionEstablished
        {
            get { return connection != null; }
        }

        public DataType GetById<DataType>(int id) where DataType : class, new()
        {
            // Looks the row up by primary key and returns null when no row has that id.
            lock (locker) return connection.Find<DataType>(id);
        }

        public List<DataType> Find<DataType>(Func<DataType, bool> pred) where DataType : class, new()
        {
            // The predicate is a delegate, not an expression, so every row of the table is read
            // and then filtered in memory.
            lock (locker) return connection.Table<DataType>().Where(pred).ToList();
        }

        public List<DataType> Find<DataType, KeyType>(Func<DataType, bool> pred, Func<DataType, KeyType> orderPred = null, bool orderDescending = false) where DataType : class, new()
        {
            // Ordering also runs in memory on the filtered list, outside the lock. With no key
            // selector the rows come back in the order they were read.
            var items = Find(pred);
            if (orderPred == null)
                return items;
            return (orderDescending ? items.OrderByDescending(orderPred) : items.OrderBy(orderPred)).ToList();
        }

        public int Insert<DataType>(DataType item)
        {
            lock (locker) return connection.Insert(item);
        }

        public int Update<DataType>(DataType item)
        {
            lock (locker) return connection.Update(item);
        }

        // The table keeps this one item only.
        public void UpdateSingleItem<DataType>(DataType item)
        {
            lock (locker)
            {
                // Update matches the row by primary key. When no row matches, as with a fresh item
                // whose Id is 0, the table is cleared and the item is inserted, so the table is
                // left with just this row.
                if (connection.Update(item) == 0)
                {
                    connection.DeleteAll<DataType>();
                    connection.Insert(item);
                }
            }
        }

        public int DeleteById<DataType>(int id)
        {
            lock (locker) return connection.Delete<DataType>(id);
        }

        public int Delete<DataType>(DataType item)
        {
            lock (locker) return connection.Delete(item);
        }

        public int DeleteAll<DataType>()
        {
            lock (locker) return connection.DeleteAll<DataType>();
        }

        public DataType GetSingleItem<DataType>(Func<DataType, bool> pred) where DataType : class, new()
        {
            // Uses the same in-memory filter as Find, but stops at the first match and returns
            // null when nothing matches.
            lock (locker) return connection.Table<DataType>().Where(pred).FirstOrDefault();
        }
    }
}
