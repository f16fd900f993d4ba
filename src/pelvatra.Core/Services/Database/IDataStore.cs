/*
 * Generic persistence contract offering lookup by id, predicate queries with optional ordering,
 * insert, update, delete, single-item fetch and a connection flag. LocalizationService uses it to
 * keep its one language row.
 */
using System;
using System.Collections.Generic;

namespace pelvatra.Core.Services.Database
{
    // Provides methods for storing data to persient storage
    public interface   IDataStore
    {
        DataType GetById<DataType>(int id) where DataType : class, new();
        List<DataType>  Find <DataType>(System.Func<DataType, bool> pred) where DataType: class, new();
        /// <summary>
        /// Overload that can also sort by a key selector, descending when orderDescending is true.
        /// Both ordering arguments are optional.
        /// </summary>
        List<DataType>  Find <DataType, KeyType>(System.Func<DataType, bool> pred, System.Func<DataType, KeyType> orderPred = null, bool orderDescending = false ) where DataType: class, new();
        int Insert <DataType> (DataType item);
        int Update<DataType> (DataType item);
        void    UpdateSingleItem<DataType>(DataType item);
        int DeleteById<DataType>(int id);
        int Delete<DataType>(DataType item);
        int DeleteAll<DataType>();
        /// <summary>
        /// LocalizationService calls this with a predicate that accepts every row and treats a null
        /// result as no row stored.
        /// </summary>
        DataType GetSingleItem<DataType>(Func<DataType, bool> pred) where DataType : class, new();
        bool    IsConnectionEstablished { get; }
    };
}
