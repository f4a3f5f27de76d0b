/*
 * Shared delegate types: parameterless callbacks returning nothing, a bool, a DataSet or a
 * DataTable, plus void handlers taking strings, a long, an exception, a DataSet or a DataTable.
 */
using System.Data;

namespace SYSATIX.Shared.Clases.Tipos;

public delegate void d2String(string s1, string s2);
public delegate bool dBool();
public delegate DataSet dDataSet();
public delegate DataTable dDataTable();
public delegate void dError(Exception ex);
public delegate void dGenerico();
public delegate void dInt64(long i64);
public delegate void dString(string s);
public delegate void dVoidDataSet(DataSet ds);
public delegate void dVoidDataTable(DataTable dt);
