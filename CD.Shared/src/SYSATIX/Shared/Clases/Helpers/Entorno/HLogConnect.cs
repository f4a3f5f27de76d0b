/*
 * Records connection log entries (id, local timestamp, direction In/Out, echo flag, operation) and
 * flattens a batch of them into a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public class HLogConnect
    {
        public Guid id;
        /// <summary>
        /// Set when the object is constructed, in local time, not UTC.
        /// </summary>
        public DateTime fecha = DateTime.Now;
        public Direccion tipo;
        public bool isEcho;
        public Operaciones operacion;

        public enum Direccion
        {
            In,
            Out
        }

        /// <summary>
        /// Adds five columns, one row per entry. Columns without a type are string, so the enums
        /// are stored as their names (Direccion.In becomes "In"). Empty input yields the five
        /// columns and zero rows.
        /// </summary>
        public static DataTable ToDataTable(IEnumerable<HLogConnect> logs)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("id", typeof(Guid));
            dt.Columns.Add("fecha", typeof(DateTime));
            dt.Columns.Add("operacion");
            dt.Columns.Add("tipo");
            dt.Columns.Add("isEcho", typeof(bool));

            foreach (var log in logs)
            {
                DataRow row = dt.NewRow();
                row["id"] = log.id;
                row["operacion"] = log.operacion.ToString();
                row["tipo"] = log.tipo.ToString();
                row["isEcho"] = log.isEcho;
                row["fecha"] = log.fecha;
                dt.Rows.Add(row);
            }

            // Marks every row Unchanged, so the table has no pending added rows; for example,
            // GetChanges() then returns null.
            dt.AcceptChanges();

            return dt;
        }
    }
}
