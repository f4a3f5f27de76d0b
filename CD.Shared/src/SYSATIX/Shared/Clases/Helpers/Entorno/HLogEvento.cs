/*
 * Builds one log event from its arguments plus the session, user and version held by a
 * Scoped.Central object, and renders it either as a pipe-separated text line or as a row in a
 * DataTable. GenerarDT creates the table shape that ToDataRow fills, so any table passed to
 * ToDataRow needs those thirteen column names. Each constructor stamps the local time and the
 * current process id, and the two exception constructors also fix the type to Error and copy the
 * message and stack trace.
 */
using SYSATIX.Shared.Clases.Scoped;
using System.Data;

namespace SYSATIX.Shared.Clases.Helpers.Entorno
{
    public record HLogEvento
    {
        /// <summary>
        /// The Tipo column stores these as their numbers, so Navegacion is written as 4.
        /// </summary>
        public enum EventosTipo
        { Informacion =1,
           Advertencia = 2,
           Error =3,
           Navegacion =4}

        /// <summary>
        /// The Severidad column stores these as their numbers, so Critico is written as 3.
        /// </summary>
        public enum EventosSeveridad { Detalle = 1, Hito=2, Critico =3}

        /// <summary>
        /// -1 means no user. It stays -1 when principal has no user, and ToDataRow then leaves the
        /// UsuarioId cell null.
        /// </summary>
        private long _usuarioId = -1;
        public long UsuarioId { get => _usuarioId; set => _usuarioId = value; }

        /// <summary>
        /// Only the constructors that take asignacion set this, and ToDataRow writes an empty value
        /// as a null cell.
        /// </summary>
        private string _id = string.Empty;
        public string Asignacion { get => _id; set => _id = value; }

        EventosTipo _tipo;
        public EventosTipo Tipo { get => _tipo; set => _tipo = value; }

        EventosSeveridad _severidad;
        public EventosSeveridad Severidad { get => _severidad; set => _severidad = value; }

        DateTime _fechahora;
        public DateTime FechaHora { get => _fechahora; set => _fechahora = value; }

        /// <summary>
        /// No constructor here sets this, and ToDataRow takes the device Guid from principal
        /// instead.
        /// </summary>
        Guid _dispositivo;
        public Guid Dispositivo { get => _dispositivo; set => _dispositivo = value; }

        string _modulo;
        public string Modulo { get => _modulo; set => _modulo = value; }

        string _operacion;
        public string Operacion { get => _operacion; set => _operacion = value; }
        public List<string> Datos { get; set; }

        Guid _sesionid;
        public Guid IdSesion { get => _sesionid; set => _sesionid = value; }
        int _processid;
        public int ProcessId { get => _processid; set => _processid = value; }

        string _version;
        public string Version { get => _version; set => _version = value; }

        private string _mensaje_error = string.Empty;
        public string ErrorMessage { get => _mensaje_error; set => _mensaje_error = value; }

        string _stack = string.Empty;
        public string StackTrace { get => _stack; set => _stack = value; }



        public HLogEvento(string asignacion, EventosTipo tipo, EventosSeveridad severidad, string modulo, string operacion, List<string> datos, Scoped.Central principal)
        {
            FechaHora = DateTime.Now;
            Asignacion = asignacion;
            Tipo = tipo;
            // Navigation events are always recorded as Hito, and the severidad passed in is
            // ignored for them.
            Severidad = tipo == EventosTipo.Navegacion ? EventosSeveridad.Hito : severidad;
            Operacion = operacion;
            Datos = datos;
            Version = principal._version;
            IdSesion = principal._dispositivo.IdSesion;

            // Without a user the id keeps its -1 default.
            if (principal._usuario != null)
            {
                UsuarioId = principal._usuario.UsuarioId;
            }

            ProcessId = Environment.ProcessId;
            Modulo = modulo;

        }
        /// <summary>
        /// This works like the constructor above but leaves Asignacion empty.
        /// </summary>
        public HLogEvento(EventosTipo tipo, EventosSeveridad severidad, string modulo, string operacion, List<string> datos, Scoped.Central principal)
        {
            FechaHora = DateTime.Now;
            Tipo = tipo;
            Severidad = tipo == EventosTipo.Navegacion ? EventosSeveridad.Hito : severidad;
            Operacion = operacion;
            Datos = datos;
            Version = principal._version;
            IdSesion = principal._dispositivo.IdSesion;

            if (principal._usuario != null)
            {
                UsuarioId = principal._usuario.UsuarioId;
            }

            ProcessId = Environment.ProcessId;
            Modulo = modulo;

        }

        /// <summary>
        /// Tipo is always Error here, and the severidad passed in is kept as given, with no
        /// override for Navegacion.
        /// </summary>
        public HLogEvento(Exception ex, EventosSeveridad severidad, string modulo, string operacion, List<string> datos, Scoped.Central principal)
        {
            FechaHora = DateTime.Now;
            Tipo = EventosTipo.Error;
            Severidad = severidad;
            Operacion = operacion;
            Datos = datos;
            Version = principal._version;
            IdSesion = principal._dispositivo.IdSesion;

            if (principal._usuario != null)
            {
                UsuarioId = principal._usuario.UsuarioId;
            }
            ProcessId = Environment.ProcessId;

            ErrorMessage = ex.Message;
            Modulo = modulo;

            // An exception that was never thrown has a null stack trace, and then StackTrace stays
            // empty.
            if (ex.StackTrace != null)
            {
                StackTrace = ex.StackTrace;
            }


        }

        public HLogEvento(string asignacion, Exception ex, EventosSeveridad severidad, string modulo, string operacion, List<string> datos, Scoped.Central principal)
        {
            FechaHora = DateTime.Now;
            Tipo = EventosTipo.Error;
            Asignacion = asignacion;
            Severidad = severidad;
            Operacion = operacion;

            Datos = datos;
            Version = principal._version;
            IdSesion = principal._dispositivo.IdSesion;
            if (principal._usuario != null)
            {
                UsuarioId = principal._usuario.UsuarioId;
            }

            ProcessId = Environment.ProcessId;

            ErrorMessage = ex.Message;
            Modulo = modulo;

            if (ex.StackTrace != null)
            {
                StackTrace = ex.StackTrace;
            }

        }


        public override string ToString()
        {
            // A null Datos counts as an empty list. Joining with "; " keeps the items from adding
            // extra | fields to the line.
            var join = string.Join("; ", Datos ?? new List<string>());

            // The line has twelve |-separated fields and leaves out UsuarioId and Modulo. The time
            // appears twice, first as the local date and time, then as the UTC time of day only.
            return $"{IdSesion}|{GetDateTimeString()}|{GetDateTimeStringUTC()}|{Asignacion}|{GetTipoString()}|{GetSeveridadString()}|{ProcessId}|{Operacion}|{join}|{ErrorMessage}|{StackTrace}|{Version}";


        }

        /// <summary>
        /// These column names must match the indexers used in ToDataRow. Modulo has no column.
        /// </summary>
        public static DataTable GenerarDT()
        {
            var dt = new DataTable()
            {
                Columns =
                {
                    { "FechaHora", typeof(DateTime) },
                    { "Guid", typeof(Guid) },
                    { "UsuarioId", typeof(long) },
                    { "Asignacion", typeof(string) },
                    { "Tipo", typeof(int) },
                    { "Severidad", typeof(int) },
                    { "Operacion", typeof(string) },
                    { "Datos", typeof(string) },
                    { "IdSesion", typeof(Guid) },
                    { "ProcessId", typeof(int) },
                    { "Version", typeof(string) },
                    { "ErrorMessage", typeof(string) },
                    { "StackTrace", typeof(string) }
                }

            };
            return dt;
        }

        public void ToDataRow(ref DataTable datatable, Central principal)
        {
            var row = datatable.NewRow();
            // The row stores UTC, unlike the local time shown in ToString.
            row["FechaHora"] = FechaHora.ToUniversalTime();
            // The device, session and version come from principal at write time, not from the
            // values captured by the constructor.
            row["Guid"] = principal._dispositivo.Dispositivo;

            // Cells left unassigned stay DBNull, so an empty string or -1 ends up as null in the
            // table.
            if (Asignacion != string.Empty)
                row["Asignacion"] = Asignacion;

            if (UsuarioId != -1)
                row["UsuarioId"] = UsuarioId;

            // Enums are stored as their int values, for example Error as 3 and Hito as 2.
            row["Tipo"] = Convert.ToInt32(Tipo);
            row["Severidad"] = Convert.ToInt32(Severidad);
            row["Operacion"] = Operacion;
            // Here the items are joined with | instead of "; ", and a null list gives an empty
            // string.
            row["Datos"] = string.Join("|", Datos ?? new List<string>());
            row["IdSesion"] = principal._dispositivo.IdSesion;
            row["ProcessId"] = ProcessId;
            row["Version"] = principal._version;
            if (ErrorMessage != string.Empty)
                row["ErrorMessage"] = ErrorMessage;
            if (StackTrace != string.Empty)
                row["StackTrace"] = StackTrace;

            datatable.Rows.Add(row);

        }

        private string GetDateTimeString()
        {
            return FechaHora.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private string GetDateTimeStringUTC()
        {
            // For example, a local 14:30:00 in a zone six hours behind UTC is written as 20:30:00.
            return FechaHora.ToUniversalTime().ToString("HH:mm:ss");
        }

        private string GetTipoString()
        {
            return Tipo.ToString();
        }
        private string GetSeveridadString()
        {
            return Severidad.ToString();
        }

    }
}
