/*
 * Contract exposing a database password, a database file path and a set of types.
 */
using System;
using System.Collections.Generic;
using Thread.Mobile.Core.Database;

namespace Thread.Mobile.Core.Interfaces
{
    public interface IDatabaseUtility
    {
        string GetDatabasePassword();
        string GetDatabaseFilePath();
        IEnumerable<Type> GetDatabaseTypes();
    }
}
