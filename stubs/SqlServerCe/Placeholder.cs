namespace System.Data.SqlServerCe { public class SqlCeConnection {} }
