using System;
using System.Data.SQLite;
using System.Globalization;

namespace ElnoLix.DL
{
    /// <summary>
    /// EF's canonical date functions that queries use (TruncateTime, AddDays, AddMinutes): the
    /// SQLite engine has none of them, so they are registered for every connection. Dates arrive
    /// as the provider's ISO 8601 text without a zone (ElnoLixContext stores every date so) and go
    /// back the same way, as the plain value.
    /// </summary>
    public static class SQLiteDateFunctions
    {
        public static void Register()
        {
            SQLiteFunction.RegisterFunction(typeof(TruncateTime));
            SQLiteFunction.RegisterFunction(typeof(AddDays));
            SQLiteFunction.RegisterFunction(typeof(AddMinutes));
        }

        private static object Apply(object date, Func<DateTime, DateTime> change) =>
            date is DBNull || date == null ? (object)DBNull.Value
                : change(date is DateTime d ? d : DateTime.Parse(Convert.ToString(date, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));

        [SQLiteFunction(Name = "TruncateTime", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class TruncateTime : SQLiteFunction
        {
            public override object Invoke(object[] args) => Apply(args[0], d => d.Date);
        }

        [SQLiteFunction(Name = "AddDays", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class AddDays : SQLiteFunction
        {
            public override object Invoke(object[] args) => args[1] is DBNull ? DBNull.Value : Apply(args[0], d => d.AddDays(Convert.ToDouble(args[1])));
        }

        [SQLiteFunction(Name = "AddMinutes", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class AddMinutes : SQLiteFunction
        {
            public override object Invoke(object[] args) => args[1] is DBNull ? DBNull.Value : Apply(args[0], d => d.AddMinutes(Convert.ToDouble(args[1])));
        }
    }
}
