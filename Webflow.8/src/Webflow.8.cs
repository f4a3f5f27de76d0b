/*
 * Runs a login process and then a graph of HTML stages, passing tasks from stage to stage along
 * the output connectors of each stage configuration. Construction turns those connectors into
 * source-target relations, assigns each stage a level, creates and wires the stages, and starts a
 * one-minute timer that drains queued logs and tasks into the OnSQLData event. Ejecutar logs in,
 * then seeds the level 1 stages (or, failing those, the recurrent ones) with the initial tasks.
 * Each stage success is routed through PushInTasks to its target stages, after which the run is
 * checked for remaining activity and OnFinalize is raised when none is left. HTTP access goes
 * through ExponerCliente, which hands out the shared HttpClient against a credit budget, while a
 * logout reported by any stage pauses everything, logs in again with fresh cookies, and resumes or
 * restarts according to LogoutAction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Docnet.Core.Models;
using static Webflow._8.HTMLProcess;
using static Webflow._8.HTMLResponseHelper;
using static Webflow._8.HTMLStage;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace Webflow._8;

/// <summary>
/// Owns the shared HttpClient, the cookies, the stages and the two concurrent queues, so disposing
/// it tears all of them down and flushes the queues one last time.
/// </summary>
public class Webflow : IDisposable
{
    public enum LogLevels
    {
        Full,
        OnlyErrors
    }


    /// <summary>
    /// Chosen per run: Continue keeps every stage queue and resumes after the new login, while
    /// Reset empties the queues and seeds the stages from the start.
    /// </summary>
    public enum WebflowLogoutType
    {
        Continue,
        Reset
    }

    /// <summary>
    /// Keyed by StageId and filled once in StageFactory, so a duplicated StageId in the
    /// configuration makes Dictionary.Add throw during construction.
    /// </summary>
    private Dictionary<string, HTMLStage> Stages = new();

    /// <summary>
    /// Copied into every stage's process configuration in StageFactory before the stage is created.
    /// </summary>
    private string LoggedOutExpression;

    private HTMLProcessConfig LoginProcessConfig;
    private List<HTMLStageConfiguration> StagesConfiguration;
    /// <summary>
    /// One (source StageId, target StageId) pair per output connector, with repeats kept, and used
    /// for level assignment, the activity walk and StageOutputFinder.
    /// </summary>
    private List<KeyValuePair<string, string>> Relaciones = new();

    /// <summary>
    /// Moves from Created to Running in Ejecutar, then to Finished when there are no start tasks,
    /// on a fatal error, or when PushInTasks finds nothing active.
    /// </summary>
    private Estatus EstadoActual = Estatus.Created;

    private WebflowLogoutType LogoutAction;

    public Guid WebflowIdSesion;
    public enum Estatus
    {
        Created,
        Running,
        Finished
    }

    public Estatus ActualStatus => EstadoActual;

    private List<StageTask> TareasIniciales;

    /// <summary>
    /// Returns a new list each call, so callers can change it without touching the stored one,
    /// although the task objects are shared.
    /// </summary>
    public List<StageTask> GetTareasIniciales => TareasIniciales.ToList();

    /// <summary>
    /// Set true only after a login succeeds and set false as soon as a stage reports a logout.
    /// </summary>
    public bool Logged;
    protected HttpClient WebClient;
    public CookieHelper Cookies = new CookieHelper();

    /// <summary>
    /// Filled from stage and login callbacks and drained by PublicarSQL on the timer's thread-pool
    /// thread, hence the concurrent queue.
    /// </summary>
    public ConcurrentQueue<LogEntry> SQLLogs = new ConcurrentQueue<LogEntry>();

    /// <summary>
    /// Receives every task routed by PushInTasks, once per task however many connectors accept it.
    /// </summary>
    public ConcurrentQueue<StageTask> SQLTasks = new ConcurrentQueue<StageTask>();

    public LogLevels LogLevel = LogLevels.OnlyErrors;
    public event LogMessage OnMessage;
    public event SQLMessage OnSQLData;
    public event Finalize OnFinalize;

    public bool SimulateError;

    /// <summary>
    /// Remaining number of client handouts, lowered by one in each successful ExponerCliente call.
    /// </summary>
    private int Creditos;

    /// <summary>
    /// One record per handout, keyed by the record's own id so ReportarEjecicionWebClient can fill
    /// in the timing and error later.
    /// </summary>
    private ConcurrentDictionary<Guid, HelperCreditos> CreditosUsados = new ConcurrentDictionary<Guid, HelperCreditos>();
    #region Creditos

    public class HelperCreditos
    {
        public Guid HelperId;
        public string StepId;
        public DateTime Fecha = DateTime.Now;
        public string Url = String.Empty;
        public int ExecutionTimeMs;
        public Exception Ex;

        public HelperCreditos()
        {
            HelperId = Guid.NewGuid();
        }

        /// <summary>
        /// One row per record, with the exception columns null when no exception was reported, and
        /// HelperId is not exported.
        /// </summary>
        public static DataTable ToDataTable(List<HelperCreditos> Creditos)
        {
            DataTable Tabla = new DataTable();
            Tabla.Columns.Add("Fecha", typeof(DateTime));
            Tabla.Columns.Add("StepId", typeof(String));
            Tabla.Columns.Add("Url", typeof(String));
            Tabla.Columns.Add("ExecutionTimeMs", typeof(Int32));
            Tabla.Columns.Add("ExMessage", typeof(String));
            Tabla.Columns.Add("ExStackTrace", typeof(String));


            foreach (HelperCreditos Cred in Creditos)
            {
                DataRow Row = Tabla.NewRow();
                Row["Fecha"] = Cred.Fecha;
                Row["StepId"] = Cred.StepId;
                Row["Url"] = Cred.Url;
                Row["ExecutionTimeMs"] = Cred.ExecutionTimeMs;
                Row["ExMessage"] = Cred.Ex != null ? Cred.Ex.Message : null;
                Row["ExStackTrace"] = Cred.Ex != null ? Cred.Ex.StackTrace : null;
                Tabla.Rows.Add(Row);
            }


            return Tabla;
        }
    }

    /// <summary>
    /// ToArray takes a snapshot first, so enumeration does not race with handouts added meanwhile.
    /// </summary>
    public List<HelperCreditos> GetCreditosUsados =>
        CreditosUsados.ToArray().Select(x => x.Value).ToList();

    #endregion

    /// <summary>
    /// The stages are built by StageFactory before the timer starts, and nothing runs until
    /// Ejecutar is called.
    /// </summary>
    public Webflow(Guid _WebflowIdSesion, string _LoggedOutExpression, HTMLProcessConfig _LoginProcessConfig, List<HTMLStageConfiguration> _StagesConfiguration, WebflowLogoutType _LogoutAction, List<StageTask> _TareasIniciales, bool HTTPClientAutoRedirect = false, int _Creditos = 200, bool _SimularError = false)
    {
        WebflowIdSesion = _WebflowIdSesion;
        // Redirects are followed by the handler only when HTTPClientAutoRedirect is true, and
        // decompression covers gzip, deflate and brotli responses.
        HttpClientHandler handler = new HttpClientHandler
        {
            AllowAutoRedirect = HTTPClientAutoRedirect,
            AutomaticDecompression = System.Net.DecompressionMethods.All // Soporte Gzip, Brotli, Deflate
        };
        SimulateError = _SimularError;

        WebClient = new HttpClient(handler);
        // This single client is shared by every step, so the 25-minute limit applies to each
        // request of the run.
        WebClient.Timeout = TimeSpan.FromMinutes(25);
        LoggedOutExpression = _LoggedOutExpression;
        LoginProcessConfig = _LoginProcessConfig;
        StagesConfiguration = _StagesConfiguration;
        LogoutAction = _LogoutAction;
        TareasIniciales = _TareasIniciales;
        StageFactory();
        // 60000 ms, so queued logs and tasks are published about once a minute.
        Tim.Interval = 60000;
        Tim.Elapsed += Temporizador;
        Tim.Start();
        Creditos = _Creditos;
    }

    public Timer Tim = new Timer();

    private void Temporizador(object sender, System.Timers.ElapsedEventArgs e)
    {
        PublicarSQL();
    }

    /// <summary>
    /// Builds a snapshot at call time with one row per stage: queued, in-progress, achieved and
    /// failed task counts plus state, and IsActive walks the stage chains again for each call.
    /// </summary>
    public HeartBeatHelper GetHeartBeatData()
    {
        HeartBeatHelper Hb = new HeartBeatHelper();
        Hb.IsLoggedIn = Logged;
        Hb.IsActive = IsActive();
        Hb.DTStages = new DataTable();
        Hb.DTStages.Columns.Add("WebflowIdSesion", typeof(Guid));
        Hb.DTStages.Columns.Add("StageId", typeof(string));
        Hb.DTStages.Columns.Add("LevelId", typeof(int));
        Hb.DTStages.Columns.Add("TasksInQueue", typeof(int));
        Hb.DTStages.Columns.Add("TasksInProgress", typeof(int));
        Hb.DTStages.Columns.Add("TasksSuccess", typeof(int));
        Hb.DTStages.Columns.Add("TasksFailed", typeof(int));
        Hb.DTStages.Columns.Add("Status", typeof(string));

        foreach (HTMLStage Stage in Stages.Values)
        {
            Hb.DTStages.Rows.Add(WebflowIdSesion.ToString(), Stage.StageId, Stage.LevelId, Stage.Tareas.Count(), Stage.Procesos.Count(), Stage.TareasLogradas.Count(), Stage.TareasFalladas.Count(), Stage.ActualState.ToString());
        }

        return Hb;
    }

    public class HeartBeatHelper
    {
        public DataTable DTStages;
        public bool IsLoggedIn;
        public bool IsActive;

        public HeartBeatHelper()
        {
        }
    }

    /// <summary>
    /// Moves everything currently in both concurrent queues into plain queues and raises OnSQLData
    /// once, even when both are empty; items enqueued during the drain go out now or on the next
    /// tick.
    /// </summary>
    private void PublicarSQL()
    {
        Queue<LogEntry> Logs = new Queue<LogEntry>();
        Queue<StageTask> Tareas = new Queue<StageTask>();

        while (SQLLogs.Count > 0)
        {
            LogEntry Log;
            SQLLogs.TryDequeue(out Log);
            if (Log != null)
            {
                Logs.Enqueue(Log);
            }
        }

        while (SQLTasks.Count > 0)
        {
            StageTask Tarea;
            SQLTasks.TryDequeue(out Tarea);
            if (Tarea != null)
            {
                Tareas.Enqueue(Tarea);
            }
        }

        OnSQLData?.Invoke(this, Logs, Tareas);
    }


    /// <summary>
    /// The constructor stamps the creation time and the operating-system process id, so these need
    /// not be set by callers.
    /// </summary>
    public class LogEntry
    {
        public enum LogType
        {
            Información = 1,
            Advertencia = 2,
            Error = 3,
        }

        public LogEntry()
        {
            Fecha = DateTime.Now;
            CPUProcessId = Process.GetCurrentProcess().Id;
        }

        public string Operacion;
        public Dictionary<string, string> Datos;

        public LogType Tipo = LogType.Información;

        public int CPUProcessId;
        public Guid WebflowIdSesion;
        public string StageId;
        public int StageIdSesion;
        public string ProcessId;
        public int ProcessIdSesion;
        public string StepId;
        public DateTime Fecha;

        public Exception Ex;

        public HTMLProcessLogger StepData;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Builds two tables: LogEntry with an auto-increment id starting at 1, and LogEntryHTML
        /// holding a row only for failed step data, which carries the same id as its log row so the
        /// two can be joined.
        /// </summary>
        public static DataSet ToDataSet(List<LogEntry> Logs)
        {
            DataSet Grupo = new DataSet();
            DataTable LogTable = new DataTable("LogEntry");

            LogTable.Columns.Add("id", typeof(int));
            LogTable.Columns[0].AutoIncrement = true;
            LogTable.Columns[0].AutoIncrementSeed = 1;
            LogTable.Columns[0].AutoIncrementStep = 1;
            LogTable.Columns.Add("Operacion", typeof(String));
            LogTable.Columns.Add("Datos", typeof(string));
            LogTable.Columns.Add("CPUProcessId", typeof(int));
            LogTable.Columns.Add("WebflowIdSesion", typeof(Guid));
            LogTable.Columns.Add("StageId", typeof(String));
            LogTable.Columns.Add("StageIdSesion", typeof(int));
            LogTable.Columns.Add("ProcessId", typeof(String));
            LogTable.Columns.Add("ProcessIdSesion", typeof(int));
            LogTable.Columns.Add("StepId", typeof(String));
            LogTable.Columns.Add("Fecha", typeof(DateTime));
            LogTable.Columns.Add("Exito", typeof(Boolean));
            LogTable.Columns.Add("Ex_Message", typeof(String));
            LogTable.Columns.Add("Ex_StackTrace", typeof(String));
            LogTable.Columns.Add("Tipo", typeof(int));


            DataTable StepTable = new DataTable("LogEntryHTML");
            StepTable.Columns.Add("id", typeof(int));
            StepTable.Columns.Add("ResponseCode", typeof(int));
            StepTable.Columns.Add("Headers", typeof(String));
            StepTable.Columns.Add("Values", typeof(string));
            StepTable.Columns.Add("ContentType", typeof(string));
            StepTable.Columns.Add("HTMLString", typeof(string));


            foreach (LogEntry Log in Logs)
            {
                DataRow RowLog = LogTable.NewRow();
                RowLog["Operacion"] = Log.Operacion;
                // Datos is stored as its JSON text, or null when absent.
                RowLog["Datos"] = Log.Datos != null ? JsonConvert.SerializeObject(Log.Datos) : null;
                RowLog["CPUProcessId"] = Log.CPUProcessId;
                RowLog["WebflowIdSesion"] = Log.WebflowIdSesion;
                RowLog["StageId"] = Log.StageId;
                RowLog["StageIdSesion"] = Log.StageIdSesion;
                RowLog["ProcessId"] = Log.ProcessId;
                RowLog["ProcessIdSesion"] = Log.ProcessIdSesion;
                RowLog["StepId"] = Log.StepId;
                RowLog["Fecha"] = Log.Fecha;
                // Without step data the Exito column stays null and no LogEntryHTML row is
                // written.
                if (Log.StepData != null)
                {
                    RowLog["Exito"] = Log.StepData.Success;
                    int Id = Convert.ToInt32(RowLog["id"]);
                    if (!Log.StepData.Success)
                    {
                        DataRow RowStep = StepTable.NewRow();
                        RowStep["id"] = Id;
                        RowStep["ResponseCode"] = Log.StepData.ResponseCode;
                        RowStep["Headers"] = Log.StepData.Headers;
                        RowStep["Values"] = Log.StepData.Values;
                        RowStep["ContentType"] = Log.StepData.ResponseContenttype;
                        RowStep["HTMLString"] = Log.StepData.HTML;
                        StepTable.Rows.Add(RowStep);
                    }
                }

                RowLog["Ex_Message"] = Log.Ex != null ? Log.Ex.Message : null;
                RowLog["Ex_StackTrace"] = Log.Ex != null ? Log.Ex.StackTrace : null;
                RowLog["Tipo"] = (int)Log.Tipo;
                LogTable.Rows.Add(RowLog);
            }

            Grupo.Tables.Add(LogTable);
            Grupo.Tables.Add(StepTable);

            return Grupo;
        }
    }


    /// <summary>
    /// Receives the batches drained by PublicarSQL, which may be empty.
    /// </summary>
    public delegate void SQLMessage(Webflow WF, Queue<LogEntry> Logs, Queue<StageTask> Tareas);

    /// <summary>
    /// Raised with a null exception for a normal end and with an exception when the run stops on an
    /// error or finds no start tasks.
    /// </summary>
    public delegate void Finalize(Webflow WF, Exception Ex);

    private void SQLPushLog(LogEntry Log)
    {
        SQLLogs.Enqueue(Log);
    }

    private void SQLPushTask(StageTask Tarea)
    {
        SQLTasks.Enqueue(Tarea);
    }


    /// <summary>
    /// Gives each OneTime stage a depth, following Relaciones (a Key stage feeds its Value stage).
    /// With an empty parent it takes the roots, meaning OneTime stages that no relation points to,
    /// and gives them level 1. Each stage fed by ParentStageId then gets LevelId, and the walk
    /// recurses one level deeper. For A-&gt;B-&gt;C, A gets 1, B gets 2 and C gets 3. A stage
    /// reachable by several paths keeps the level of the last path visited.
    /// </summary>
    private void StageLevelCreator(string ParentStageId, int LevelId)
    {
        IEnumerable<HTMLStageConfiguration> StagesHijas;
        // An empty parent id marks the root pass, which collects OneTime stages that no relation
        // targets.
        if (ParentStageId == "")
        {
            StagesHijas = StagesConfiguration.Where(C => C.StartMode == HTMLStageConfiguration.StartModes.OneTime && Relaciones.Where(R => R.Value == C.StageId).Count() == 0);
        }
        else
        {
            StagesHijas = StagesConfiguration.Where(C => C.StartMode == HTMLStageConfiguration.StartModes.OneTime && Relaciones.Where(R => R.Key == ParentStageId).Select(R => R.Value).ToList().Contains(C.StageId));
        }

        foreach (HTMLStageConfiguration Stage in StagesHijas)
        {
            Stage.LevelId = LevelId;
            StageLevelCreator(Stage.StageId, LevelId + 1);
        }
    }

    /// <summary>
    /// Every level 1 stage receives each initial task, the same task objects being pushed to each
    /// of them, or a fresh "Iniciar" task when the list is empty.
    /// </summary>
    private void IniciarStages()
    {
        bool Itareas = false;
        foreach (HTMLStage Stage in Stages.Values.Where(Stage => Stage.LevelId == 1))
        {
            if (TareasIniciales.Count > 0)
            {
                foreach (StageTask T in TareasIniciales)
                {
                    Stage.PushInTask(T);
                }
            }
            else
            {
                // A new task is built per stage, so level 1 stages do not share this start task.
                Stage.PushInTask(new StageTask(WebflowIdSesion) { ActualRetry = 1, TaskId = "Iniciar" });
            }

            Itareas = true;
        }

        // Reached only when no level 1 stage exists; recurrent (-1) stages then get the initial
        // tasks, and with an empty list nothing is pushed.
        if (!Itareas)
        {
            foreach (HTMLStage Stage in Stages.Values)
            {
                if (Stage.LevelId == -1)
                {
                    foreach (StageTask T in TareasIniciales)
                    {
                        Stage.PushInTask(T);
                        Itareas = true;
                    }
                }
            }
        }

        // Nothing was pushed anywhere, so the run ends at once with an exception object that
        // carries the reason.
        if (!Itareas)
        {
            EstadoActual = Estatus.Finished;
            OnFinalize?.Invoke(this, new Exception("Finalizado sin tareas"));
        }
    }


    /// <summary>
    /// The success handler is replaced so that the login process is unsubscribed and disposed, and
    /// Logged is set, before the continuation runs. A login failure goes to TerminarError.
    /// </summary>
    private void Login(OnSuccess Delegado)
    {
        HTMLProcess Login = new HTMLProcess(LoginProcessConfig, Delegado, TerminarError);
        Login.SimulateError = SimulateError;
        Login.OnMessage += OnMesageInternal;
        Login.EnExito = (WF, Salida, TareaOrigen) =>
        {
            Login.OnMessage -= OnMesageInternal;
            Login.Dispose();
            Logged = true;
            Delegado.Invoke(WF, Salida, TareaOrigen);
            return Salida;
        };
        Login.Ejecutar(this);
    }

    /// <summary>
    /// Handles login failures and credit exhaustion: every stage is cancelled, the run is marked
    /// Finished, OnFinalize gets the exception, and Dispose then releases the client and timer.
    /// </summary>
    private void TerminarError(Webflow WF, Exception Ex)
    {
        foreach (HTMLStage Stage in Stages.Values)
        {
            Stage.Cancel();
        }

        EstadoActual = Estatus.Finished;

        OnFinalize?.Invoke(this, Ex);
        Dispose();
    }

    private void Pausar()
    {
        foreach (HTMLStage Stage in Stages.Values)
        {
            Stage.Pause();
        }
    }


    /// <summary>
    /// The id must be one returned by ExponerCliente, since the dictionary indexer throws
    /// KeyNotFoundException for an unknown id.
    /// </summary>
    public void ReportarEjecicionWebClient(Guid Id, int MS)
    {
        CreditosUsados[Id].ExecutionTimeMs = MS;
    }

    public void ReportarEjecicionWebClient(Guid Id, int MS, Exception Ex)
    {
        CreditosUsados[Id].ExecutionTimeMs = MS;
        CreditosUsados[Id].Ex = Ex;
    }

    /// <summary>
    /// Each call costs one credit and returns the shared client paired with a new record id for the
    /// later report, so with 200 credits the 201st call waits 5 s, pauses and terminates the run,
    /// then throws so the calling step stops.
    /// </summary>
    public KeyValuePair<Guid, HttpClient> ExponerCliente(HTMLStep step)
    {
        if (Creditos > 0)
        {
            HelperCreditos NuevoId = new HelperCreditos();
            NuevoId.Url = step.URL;
            NuevoId.StepId = step.Id;
            // The record is stored before the client is returned, so a report for the returned id
            // finds it.
            CreditosUsados.TryAdd(NuevoId.HelperId, NuevoId);
            Creditos--;
            return new KeyValuePair<Guid, HttpClient>(NuevoId.HelperId, WebClient);
        }
        else
        {
            Thread.Sleep(5 * 1000);
            Pausar();
            TerminarError(this, new Exception("Creditos agotados, finalizando"));
            throw new Exception("Creditos agotados, finalizando");
        }
    }

    /// <summary>
    /// Each stage receives this instance when resuming.
    /// </summary>
    private void Resume()
    {
        foreach (HTMLStage Stage in Stages.Values)
        {
            Stage.Resume(this);
        }
    }

    /// <summary>
    /// Reset clears every stage queue before pausing, so no queued task survives the new login.
    /// Cookies are replaced before logging in again so that the login starts with no session
    /// cookies. After a successful login, Reset seeds the stages again from the start and resumes
    /// them, and Continue resumes the paused stages.
    /// </summary>
    private void LoggedoutDetected()
    {
        Logged = false;
        if (LogoutAction == WebflowLogoutType.Reset)
        {
            foreach (HTMLStage Stage in Stages.Values)
            {
                Stage.ClearTasks();
            }
        }

        Pausar();
        // The old cookie store is dropped before Login, so the new login starts without the
        // previous session's cookies.
        Cookies = new CookieHelper();

        Login((WF, Salida, TareaOrigen) =>
        {
            if (LogoutAction == WebflowLogoutType.Reset)
            {
                IniciarStages();
                Resume();
            }
            else if (LogoutAction == WebflowLogoutType.Continue)
            {
                Resume();
            }


            return Salida;
        });
    }

    /// <summary>
    /// Relations are built first because level assignment reads them, recurrent stages are then
    /// marked -1, and stages are created only after every level is known.
    /// </summary>
    private void StageFactory()
    {
        IEnumerable<HTMLStageConfiguration> TimedIterators = StagesConfiguration.Where(C => C.StartMode == HTMLStageConfiguration.StartModes.Recurrent);

        foreach (HTMLStageConfiguration stageConfiguration in StagesConfiguration)
        {
            foreach (HelperOutputConnector Out in stageConfiguration.OutQueueName)
            {
                Relaciones.Add(new KeyValuePair<string, string>(stageConfiguration.StageId, Out.StageId));
            }
        }

        foreach (HTMLStageConfiguration TimedIterator in TimedIterators)
        {
            TimedIterator.LevelId = -1;
        }


        // Levels must be assigned before any stage is created, since the stages are built from
        // these configurations and IniciarStages later picks level 1 stages. Recurrent stages were
        // set to -1 just above, and this pass only touches OneTime stages, so they keep -1.
        StageLevelCreator("", 1);

        // The logout expression and simulate flag are written into each configuration before
        // Create, so the stage is built with them.
        foreach (HTMLStageConfiguration stageConfiguration in StagesConfiguration)
        {
            stageConfiguration.ProcessConfig.LoggedOutExpression = LoggedOutExpression;
            stageConfiguration.SimulateError = SimulateError;
            HTMLStage Stage = stageConfiguration.Create(this);
            // Wires each stage to routing, logging and logout handling, and Dispose removes the
            // same three handlers.
            Stage.OnSuccessStage += PushInTasks;
            Stage.OnMessage += OnMesageInternal;
            Stage.LogOutDetected += LoggedoutDetected;
            Stages.Add(stageConfiguration.StageId, Stage);
        }
    }

    /// <summary>
    /// Stamps the session id on the entry, queues it for the next SQL batch and raises OnMessage.
    /// </summary>
    private void OnMesageInternal(LogEntry Log)
    {
        Log.WebflowIdSesion = WebflowIdSesion;
        SQLPushLog(Log);
        OnMessage?.Invoke(Log);
    }

    /// <summary>
    /// Returns the distinct stages that feed StageDestino: with relations (A,C), (B,C) and (A,C),
    /// the result for C is A and B.
    /// </summary>
    public List<HTMLStage> StageOutputFinder(HTMLStage StageDestino)
    {
        List<HTMLStage> StagesCola = new List<HTMLStage>();
        List<string> Origenes = Relaciones.Where(K => K.Value == StageDestino.StageId).Select(K => K.Key).Distinct().ToList();
        foreach (string Origen in Origenes)
        {
            StagesCola.Add(Stages[Origen]);
        }

        return StagesCola;
    }

    /// <summary>
    /// Each task is queued for SQL once and then offered to every connector; parent properties are
    /// copied without overwriting existing keys, and a task accepted by two connectors lands in
    /// both target stages as the same object.
    /// </summary>
    public void PushInTasks(HTMLStage Stage, List<StageTask> Tareas, List<HelperOutputConnector> Listas)
    {
        foreach (StageTask Tarea in Tareas)
        {
            SQLPushTask(Tarea);
            foreach (HelperOutputConnector helper in Listas)
            {
                if (helper.CopyParentTaskProperties)
                {
                    foreach (KeyValuePair<string, HTMLResponseValue> Val in Tarea.ParentTask.Properties)
                    {
                        if (!Tarea.Properties.ContainsKey(Val.Key))
                        {
                            Tarea.Properties.Add(Val.Key, Val.Value);
                        }
                    }
                }

                if (helper.Validar(Tarea))
                {
                    Stages[helper.StageId].PushInTask(Tarea);
                }
            }
        }

        // The emitting stage is checked before the activity test, so a recurrent stage that has
        // just been cancelled no longer counts as active.
        ValidarActivoConcurrent(Stage);
        if (!IsActive())
        {
            EstadoActual = Estatus.Finished;
            OnFinalize?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Applies only to recurrent (-1) stages. Such a stage is cancelled only when every stage
    /// feeding it is finished, or for a recurrent feeder has no more control tasks than achieved
    /// and failed ones, so that no more tasks can reach it, and its own control tasks all count as
    /// achieved or failed for good.
    /// </summary>
    private void ValidarActivoConcurrent(HTMLStage Stage) //esta función solo debe llamarse cuando va a terminar, nunca al pushear inmediatamente
    {
        if (Stage.LevelId == -1)
        {
            List<HTMLStage> StagesFinales = StageOutputFinder(Stage);
            bool Terminar = true;
            foreach (HTMLStage FinalStage in StagesFinales)
            {
                // A recurrent feeder with 5 control tasks, 3 achieved and 1 failed has 5 > 4 and,
                // while not Finished, keeps this stage running.
                if ((FinalStage.LevelId != -1 && FinalStage.ActualState != State.Finished) || ( FinalStage.LevelId == -1 && FinalStage.TareasControl.Count >  FinalStage.TareasLogradas.Count() + FinalStage.TareasFalladas.Count() && FinalStage.ActualState != State.Finished))
                {
                    Terminar = false;
                }
            }

            if (Terminar && Stage.TareasControl.Count == Stage.TareasLogradas.Count() + Stage.TareasFalladas.Count())
            {
                Stage.Cancel();
            }
        }
    }

    /// <summary>
    /// The run counts as active while any chain still has a Pending stage. Each chain starts at a
    /// stage with a positive level that feeds no other stage, then steps to a stage feeding it.
    /// Recurrent (-1) stages count as active while tasks wait in their queue or while they are
    /// Pending, that is until they are cancelled, since their tasks may still be running.
    /// </summary>
    private bool IsActive()
    {
        foreach (HTMLStage Stage in Stages.Values.Where(Stage => Stage.LevelId > 0 && Relaciones.Where(R => R.Key == Stage.StageId).Count() == 0)) //Inicio
        {
            HTMLStage StageActual = Stage;
            while (StageActual != null)
            {
                if (StageActual.GetEstatus() == State.Pending)
                {
                    return true;
                }

                try
                {
                    // Only the first feeder of each stage is followed, and when there is none the
                    // key is null and the ArgumentNullException from the indexer ends the chain in
                    // the catch.
                    StageActual = Stages[Relaciones.Where(R => R.Value == StageActual.StageId).Select(R => R.Key).FirstOrDefault()];
                }
                catch (Exception Ex)
                {
                    StageActual = null;
                }
            }
        }

        foreach (HTMLStage Stage in Stages.Values.Where(Stage => Stage.LevelId == -1))
        {
            if (Stage.Tareas.Count > 0 || Stage.GetEstatus() == State.Pending)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Running is set before the login starts, and the stages receive tasks only once the login
    /// succeeds.
    /// </summary>
    public void Ejecutar()
    {
        EstadoActual = Estatus.Running;
        Login((WF, Salida, TareaOrigen) =>
        {
            IniciarStages();
            return Salida;
        });
    }

    /// <summary>
    /// The client is released first, and each stage's handlers are removed before the stage is
    /// disposed, so no callback reaches this instance afterwards; the final PublicarSQL sends out
    /// whatever is still queued.
    /// </summary>
    public void Dispose()
    {
        WebClient.Dispose();
        foreach (HTMLStage Stage in Stages.Values)
        {
            Stage.LogOutDetected -= LoggedoutDetected;
            Stage.OnSuccessStage -= PushInTasks;
            Stage.OnMessage -= OnMesageInternal;
            Stage.Dispose();
        }

        Tim.Elapsed -= Temporizador;
        Tim.Dispose();
        PublicarSQL();
    }
}
