using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using static Webflow._8.HTMLStage.HTMLStageConfiguration;

namespace Webflow._8;

/// <summary>
/// A pipeline stage that queues StageTasks, runs them as HTMLProcess instances under MaxThreads,
/// requeues failures up to MaxRetryTask, and turns each success into new tasks through
/// DataConnectorOut.
/// </summary>
public class HTMLStage : IDisposable
{
    //attributes
    public int StageIdSesion;
    public string StageId;
    public int LevelId;
    public List<HelperOutputConnector> OutQueueNames;
    public HTMLProcess.OnSuccess EnExito;
    public HTMLProcess.OnError EnError;
    public HTMLProcess.HTMLProcessConfig ProcessConfig;
    public int MaxThreads = 3;
    public int MaxRetryTask;
    public StartModes StartMode = StartModes.OneTime;
    public State ActualState { get { return EstadoActual; } }
    public HTMLStageConfiguration.DataConnector DataConnectorOut;
    public bool SimulateError;
    private bool Paused = false;
    private bool Terminar = false;
    public ConcurrentDictionary<string, TareasTipo> TareasControl = new ConcurrentDictionary<string, TareasTipo>();
    private State EstadoActual = State.NotStarted;
    public ConcurrentDictionary<string, HTMLProcess> Procesos = new ConcurrentDictionary<string, HTMLProcess>();
    public ConcurrentQueue<StageTask> Tareas = new ConcurrentQueue<StageTask>();
    public ConcurrentBag<StageTask> TareasFalladas = new ConcurrentBag<StageTask>();
    public ConcurrentBag<StageTask> TareasLogradas = new ConcurrentBag<StageTask>();
    public event HTMLProcess.OnLoggedOutDetected LogOutDetected;
    private bool IsProcessFactoryRunning = false;
    public event HTMLProcess.LogMessage OnMessage;
    private Webflow WF;

    //states
    public enum State
    {
        NotStarted,
        Pending,
        Finished
    }

    public enum TareasTipo
    {
        EnEspera,
        Procesando,
        Lograda,
        Fallada
    }

    //methods
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="Config">Configuracion de la etapa</param>
    public HTMLStage(Webflow _WF, HTMLStageConfiguration Config, HTMLProcess.OnSuccess _OnSuccess, HTMLProcess.OnError _OnError)
    {
        Random randomStageIdSesion = new Random();
        // Same 1000 to 9998 range. It only tags log entries for this stage instance.
        StageIdSesion = randomStageIdSesion.Next(1000, 9999);
        StageId = Config.StageId;
        LevelId = Config.LevelId;
        OutQueueNames = Config.OutQueueName;
        EnExito = _OnSuccess;
        EnError = _OnError;
        ProcessConfig = Config.ProcessConfig;
        MaxThreads = Config.MaxThreads;
        StartMode = Config.StartMode;
        DataConnectorOut = Config.DataConnectorOut;
        MaxRetryTask = Config.MaxRetryTask;
        WF = _WF;
    }

    /// <summary>
    /// Permite saber el estado de la etapa en un momento determinado...
    /// </summary>
    /// <returns></returns>
    public State GetEstatus()
    {
        return EstadoActual;
    }


    /// <summary>
    /// Ingresa una tarea en la cola de procesamiento (siempre va en orden FIFO).
    /// Si la factoria de procesos no se está ejecutando la iniciará.
    /// </summary>
    /// <param name="Tarea">Configuración de la tarea</param>
    public void PushInTask(StageTask Tarea)
    {
        var _Datos = new Dictionary<string, string>();
        if (Tarea.TaskId == null)
        {
            // A task without an id takes the session Guid, or a new Guid once another task of this
            // stage holds it, so that each task keeps its own TareasControl and Procesos entry.
            Tarea.TaskId = TareasControl.ContainsKey(Tarea.WebflowIdSession.ToString()) ? Guid.NewGuid().ToString() : Tarea.WebflowIdSession.ToString();
        }
        _Datos.Add("Tarea", Tarea.TaskId);
        foreach (var Prop in Tarea.Properties)
        {
            try
            {
                // Properties whose value cannot be turned into text are left out of the log entry,
                // and the task is still queued.
                _Datos.Add(Prop.Key, Prop.Value.Value.ToString());
            }
            catch
            {

            }
        }

        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage Task Agregada", StageIdSesion = StageIdSesion, StageId = StageId, Datos = _Datos });
        if (TareasControl.ContainsKey(Tarea.TaskId))
        {
            // Pushing an id again, for a retry, pause or repeat, resets its state rather than
            // adding a second entry.
            TareasControl[Tarea.TaskId] = TareasTipo.EnEspera;
        }
        else
        {
            TareasControl.TryAdd(Tarea.TaskId, TareasTipo.EnEspera);
        }

        Tareas.Enqueue(Tarea);
        StartProcessFactory();

    }

    /// <summary>
    /// Si es de modo 1 (OneTime) iniciará una sola tarea pendiente; al lograrse o fallar definitivamente la etapa pasará a estatus de Finalizado...
    /// Si es de modo 2 (Recurrent) ejecutará todas las tareas pendientes, usará los hilos hasta completar todas, la tarea no finaliza, quedará pendiente de nuevas tareas.
    /// </summary>
    public void StartProcessFactory()
    {
        // The flag is set once; in OneTime mode Resume and a task's retry reset it. Later calls
        // only enqueue. In Recurrent mode the running loop picks those tasks up, while in OneTime
        // mode they wait in Tareas.
        if (!IsProcessFactoryRunning)
        {
            //no hay factoria corriendo y el proceso no está finalizado...
            if (EstadoActual != State.Finished)
            {
                IsProcessFactoryRunning = true;

                // Blocks the calling thread, not the factory thread, until Resume clears Paused or
                // Cancel sets Terminar. A PushInTask issued while paused does not return until
                // then.
                while (Paused && !Terminar)
                {
                    Thread.Sleep(100);
                }
                if (Terminar)
                {
                    return;
                }

                Thread T1 = new Thread(() =>
                {
                    if (EstadoActual == State.NotStarted)
                    {
                        EstadoActual = State.Pending;
                    }

                    var _Datos = new Dictionary<string, string> { { "StartMode", StartMode.ToString() } };
                    OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage Process Factory running", StageIdSesion = StageIdSesion, StageId = StageId, Datos = _Datos });

                    // OneTime dequeues and runs a single task. Success, or failure after the last
                    // retry, finishes the stage. A retry re-enqueues the task and starts a new
                    // factory thread for it.
                    if (StartMode == StartModes.OneTime)
                    {
                        //Oneime
                        StartProcess();
                    }
                    else
                    {
                        //Recurrent
                        while (!Terminar)
                        {
                            // Keeps at most MaxThreads processes tracked in Procesos. The 50 ms
                            // gap lets each new process register before the count is checked
                            // again.
                            while (Procesos.Count < MaxThreads && !Paused && Tareas.Count > 0 && !Terminar)
                            {
                                StartProcess();
                                Thread.Sleep(50);
                            }
                            Thread.Sleep(100);
                        }
                        // A Recurrent stage becomes Finished only once Terminar is set, which
                        // happens in Cancel and Dispose.
                        EstadoActual = State.Finished;
                    }

                });

                T1.Start();
            }
        }
    }

    private void StartProcess()
    {
        StageTask Tarea;
        Tareas.TryDequeue(out Tarea);
        if (Tarea == null)
        {
            return;
        }
        // The indexer assumes PushInTask already registered this TaskId in TareasControl.
        TareasControl[Tarea.TaskId] = TareasTipo.Procesando;

        foreach (var item in Tarea.Properties)
        {
            // Every incoming property is flagged to travel on to the process, including connector
            // outputs that were created with the flag false.
            item.Value.ParameterNextStep = true;
        }
        // ParametrosIniciales lives on the shared ProcessConfig object and is overwritten for
        // every dequeued task, so it always holds the properties of the latest task.
        ProcessConfig.ParametrosIniciales = Tarea.Properties; //pasarle a la tarea los parámetros prestablecidos en esta tarea.
        // The success delegate passed here is replaced further down, before Ejecutar runs.
        HTMLProcess Proceso = new HTMLProcess(ProcessConfig, (Webflow WF, Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Salida, StageTask TareaOrigen) =>
        {
            return Salida;
        }, EnError);
        Proceso.SimulateError = SimulateError;

        var _Datos = new Dictionary<string, string>();
        _Datos.Add("Tarea iniciada", Tarea.TaskId);
        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage Task Iniciada", StageIdSesion = StageIdSesion, StageId = StageId, Datos = _Datos, ProcessId = Proceso.ProcessId, ProcessIdSesion = Proceso.ProcessIdSesion });

        //sobreescribirle el evento OnSuccess de conexión a la red de webflow por uno interno que luego some los datos al stageTask para retornarlos en la salida de la etapa
        Proceso.EnExito = (Webflow WF, Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Salida, StageTask TareaOrigen) =>
        {
            if (StartMode == StartModes.OneTime && EstadoActual != State.Finished)
            {
                EstadoActual = State.Finished;
            }
            // The process leaves Procesos before the user callback runs, so its slot is free for
            // the factory loop while EnExito and the output connector work.
            TareasControl[Tarea.TaskId] = TareasTipo.Lograda;
            TareasLogradas.Add(Proceso.Tarea);
            DestruirProceso(Proceso);
            var Resultado = EnExito(WF, Salida, Tarea);
            

            // Every task the connector builds is raised with the full list of output connectors.
            // Choosing which connector accepts which task, through Validar, is left to the
            // subscriber.
            OnSuccessStage?.Invoke(this, DataConnectorOut.Generar(Resultado, Tarea), OutQueueNames);
            return Resultado;
        };

        //aignarle evento de tarea fallada para que se vuelva a encolar la tarea

        Proceso.EnError = (Webflow WF, Exception Ex) =>
        {
            // ActualRetry counts only requeues caused by errors. With MaxRetryTask = 3, a task
            // runs at most 4 times (1 + 3) before it lands in TareasFalladas. Requeues from Pause
            // or Cancel do not increment it. The process leaves Procesos first, so a requeued task
            // that starts at once can register under its TaskId.
            DestruirProceso(Proceso);
            bool Fallida = false;
            if (Proceso.Tarea.ActualRetry < MaxRetryTask)
            {
                Proceso.Tarea.ActualRetry++;
                // PushInTask sets the control state back to EnEspera and calls
                // StartProcessFactory, so the retried task waits its turn at the back of the FIFO.
                // In OneTime mode the factory flag is cleared first, so the retry starts. A paused
                // stage (a logout) has already requeued the task, and Resume starts it.
                if (StartMode == StartModes.OneTime && !Paused)
                {
                    IsProcessFactoryRunning = false;
                }
                PushInTask(Proceso.Tarea);
            }
            else
            {
                Fallida = true;
                TareasFalladas.Add(Proceso.Tarea);
                TareasControl[Tarea.TaskId] = TareasTipo.Fallada;
                if (StartMode == StartModes.OneTime && EstadoActual != State.Finished)
                {
                    EstadoActual = State.Finished;
                }
            }
            EnError(WF, Ex);
            // A task that failed for good raises the stage's success event with no tasks, so the
            // Webflow checks whether the run is over.
            if (Fallida)
            {
                OnSuccessStage?.Invoke(this, new List<StageTask>(), OutQueueNames);
            }
        };
        Proceso.OnLogout += OnLoggedout;
        Proceso.OnMessage += OnMessageReceived;
        Procesos.TryAdd(Tarea.TaskId, Proceso);

        if (Tarea != null)
        {
            Proceso.Ejecutar(WF, Tarea);
        }
    }

    private void OnMessageReceived(Webflow.LogEntry Log)
    {
        Log.StageIdSesion = StageIdSesion;
        Log.StageId = StageId;
        OnMessage?.Invoke(Log);
    }

    private void OnLoggedout()
    {
        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage logout detected", StageIdSesion = StageIdSesion, StageId = StageId });
        // A logout pauses the whole stage, so the tasks that were running return to the queue
        // before listeners are told.
        Pause();
        LogOutDetected?.Invoke();
    }

    public event OnStageSuccess OnSuccessStage;
    public delegate void OnStageSuccess(HTMLStage sender, List<StageTask> Tareas, List<HelperOutputConnector> OutNames);

    /// <summary>
    /// Elimina todos los proceso pendientes por ejecutar...  los que se hubieran esta ejecutando, quedarían en pausa y se podrían manejar con los métodos: Resume (continuar), Cancel (Cancelar y destruir)
    /// </summary>
    public void ClearTasks()
    {
        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage task cleared", StageIdSesion = StageIdSesion, StageId = StageId });
        Tareas.Clear();
        // Resetting Finished to Pending lets StartProcessFactory run again. Only queued tasks are
        // removed, and running processes are left alone.
        EstadoActual = State.Pending;
    }

    /// <summary>
    /// Pausa la ejecución de todos los procesos a la espera de un método Resume
    /// </summary>
    public void Pause()
    {
        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage pausando procesos", StageIdSesion = StageIdSesion, StageId = StageId });
        Paused = true;
        while (Procesos.Count > 0)
        {
            HTMLProcess Proceso;
            Procesos.TryRemove(Procesos.FirstOrDefault().Key, out Proceso);
            if (Proceso != null)
            {
                // Running tasks go back into the queue with their retry count unchanged, so a
                // pause costs no retry.
                PushInTask(Proceso.Tarea); //se devuelve a la cola de procesamiento ya que sólo se está pausando pero se pueden reanudar..
                DestruirProceso(Proceso);
            }

        }
    }

    /// <summary>
    /// Cancela la ejecución y finalizar la etapa...
    /// </summary>
    public void Cancel()
    {
        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage cancelando procesos", StageIdSesion = StageIdSesion, StageId = StageId });
        Paused = true;
        while (Procesos.Count > 0)
        {
            HTMLProcess Proceso;
            Procesos.TryRemove(Procesos.FirstOrDefault().Key, out Proceso);
            if (Proceso != null)
            {
                // Tasks are requeued here too, but Terminar stops every factory loop, so they stay
                // in Tareas unless ClearTasks or Dispose removes them.
                PushInTask(Proceso.Tarea); //se devuelve a la cola de procesamiento ya que sólo se está pausando pero se pueden reanudar..
                DestruirProceso(Proceso);
            }
        }
        Terminar = true;
        EstadoActual = State.Finished;

        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage finalizado", StageIdSesion = StageIdSesion, StageId = StageId });
    }

    private void DestruirProceso(HTMLProcess Proceso)
    {
        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage destruir proceso", StageIdSesion = StageIdSesion, StageId = StageId, ProcessId = Proceso.ProcessId, ProcessIdSesion = Proceso.ProcessIdSesion });

        // Removal is by TaskId. Terminar is set and the handlers are unhooked before Dispose, so a
        // disposed process raises no more logs or logout pauses into this stage.
        Procesos.TryRemove(Proceso.Tarea.TaskId, out _);
        Proceso.Terminar = true;
        Proceso.OnLogout -= OnLoggedout;
        Proceso.OnMessage -= OnMessageReceived;
        Proceso.Dispose();
    }

    /// <summary>
    /// Continúa con la ejecuciónn de todas las tareas pendientes (de los procesos pausados pero que no se han cancelado)
    /// </summary>
    /// <param name="WF">Recibe la sesión de webflow</param>
    public void Resume(Webflow WF)
    {
        OnMessage?.Invoke(new Webflow.LogEntry() { Operacion = "HTML Stage resume", StageIdSesion = StageIdSesion, StageId = StageId });
        Paused = false;
        //si estaba en modo OneTime y todavía quedaban proceso finalizaba, pero ahora se reanuda dos veces, entonces forzar a que puedaa iniciar el proceso de nuevo si es que se cancelaron antes de terminar y se reanudan después...
        if (StartMode == StartModes.OneTime && EstadoActual != State.Finished)
        {
            // A OneTime stage that has not finished would otherwise keep its factory flag set for
            // good, and the requeued tasks would never start again.
            IsProcessFactoryRunning = false;
        }

        StartProcessFactory();
    }

    public void Dispose()
    {
        // Pause pushes running tasks back into the queue, and the Clear that follows drops them.
        // After Dispose no task is left queued or running, and Terminar ends a Recurrent factory.
        Terminar = true;
        Pause();
        Tareas.Clear();
        while (Procesos.Count > 0)
        {
            HTMLProcess Proceso;
            Procesos.TryRemove(Procesos.FirstOrDefault().Key, out Proceso);
            if (Proceso != null)
            {
                DestruirProceso(Proceso);
            }
        }
        Procesos.Clear();
    }

    public class HelperOutputConnector
    {
        public string StageId;
        public string PropertyId = String.Empty;
        /// <summary>
        /// The default pattern matches any value, including an empty one.
        /// </summary>
        public string Expresionregular = "(.*)";
        public bool CopyParentTaskProperties = false;
        public HelperOutputConnector(string _StageId)
        {
            StageId = _StageId;
        }

        public bool Validar(StageTask Tarea)
        {
            // An empty PropertyId accepts every task. Otherwise the property must exist and match
            // the expression, and a missing property rejects the task.
            if (this.PropertyId == String.Empty)
            {
                return true;
            }
            Regex RX = new Regex(Expresionregular);
            if (Tarea.Properties.ContainsKey(PropertyId) && RX.IsMatch(Tarea.Properties[PropertyId].Value.ToString()))
            {
                return true;
            }
            return false;
        }
    }

    public class StageTask
    {
        public Guid WebflowIdSession;
        public string? TaskId;
        public int ActualRetry = 0;
        public Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Properties = new Dictionary<string, HTMLResponseHelper.HTMLResponseValue>();
        public StageTask ParentTask = null;

        public int TaskInternalId;
        public DateTime CreationDate;
        public StageTask(Guid _WebflowIdSession)
        {
            WebflowIdSession = _WebflowIdSession;
            Random TaskRandomId = new Random();
            // Next's upper bound is exclusive, giving 1000 to 9998. The value is not guaranteed
            // unique across tasks.
            TaskInternalId = TaskRandomId.Next(1000, 9999);
            CreationDate = DateTime.Now;
        }
    }


    public class HTMLStageConfiguration
    {
        public Webflow WF;
        public string StageId;
        public int LevelId;
        public List<HelperOutputConnector> OutQueueName;
        public HTMLProcess.HTMLProcessConfig ProcessConfig;
        public StartModes StartMode;
        public DataConnector DataConnectorOut;
        private HTMLProcess.OnSuccess EnExito;
        private HTMLProcess.OnError EnError;
        public bool SimulateError;
        public int MaxRetryTask = 3;
        public int MaxThreads = 3;

        public HTMLStageConfiguration(string _StageId, HTMLProcess.HTMLProcessConfig _ProcessConfig, List<HelperOutputConnector> _OutQueueName, StartModes _StartMode, DataConnector _DataConectorOut, HTMLProcess.OnSuccess _EnExito, HTMLProcess.OnError _EnError)
        {
            StageId = _StageId;
            ProcessConfig = _ProcessConfig;
            OutQueueName = _OutQueueName;
            StartMode = _StartMode;
            DataConnectorOut = _DataConectorOut;
            EnExito = _EnExito;
            EnError = _EnError;
        }

        public HTMLStage Create(Webflow _WF)
        {
            WF = _WF;
            // SimulateError is set after construction because the constructor does not read it
            // from the configuration.
            return new HTMLStage(_WF, this, EnExito, EnError){SimulateError = this.SimulateError};



        }

        public enum StartModes
        {
            OneTime = 0,
            Recurrent = 1
        }

        public abstract class DataConnector
        {
            public enum Tipo
            {
                Diccionario = 0,
                DataTable = 1
            }
            public Tipo TipoConnector;
            public abstract List<StageTask> Generar(Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Salida, StageTask ParentTask);
        }

        public class DataConnectorDiccionario : DataConnector
        {
            public List<Helper> Definicion;

            public class Helper
            {
                public string OriginalKey;
                public string FinalKey;
                public string CleanUpExpression;
                public bool IsTaskId;
            }

            public DataConnectorDiccionario(List<Helper> _Definicion)
            {
                TipoConnector = Tipo.Diccionario;
                Definicion = _Definicion;
                // Exactly one field must be marked IsTaskId. That value becomes the new task's
                // TaskId and also stays among its properties.
                if (Definicion.Where(H => H.IsTaskId == true).Count() != 1)
                {
                    throw new Exception("La definiciónd debe contener un campo TaskId, y sólo uno.");
                }
            }

            public override List<StageTask> Generar(Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Salida, StageTask ParentTask)
            {
                StageTask RetornoTarea = new StageTask(ParentTask.WebflowIdSession);
                foreach (var Campo in Definicion)
                {
                    string Valor;
                    // Lookup order is the process output, then the parent task's properties, then
                    // the parent TaskId as a last resort.
                    if (Salida.ContainsKey(Campo.OriginalKey))
                    {
                        Valor = Salida[Campo.OriginalKey].Value.ToString();
                    }
                    else
                    {
                        try
                        {
                            Valor = ParentTask.Properties[Campo.OriginalKey].Value.ToString();
                        }
                        catch
                        {
                            Valor = ParentTask.TaskId.ToString(); //si no exite entocnes le pone el mismo número de tarea, es el valor por defecto...
                        }
                    }
                    // Match.Value equals Groups[0].Value, so the result is always the whole match
                    // and capture groups are ignored. Group 0 always exists, so when nothing
                    // matches the value becomes empty. For example, "\d+" turns "abc12" into "12"
                    // and turns "abc" into "".
                    if (Campo.CleanUpExpression != null && Campo.CleanUpExpression != "")
                    {
                        Regex RX = new Regex(Campo.CleanUpExpression);
                        if(RX.IsMatch(Valor))
                        {
                            Valor = RX.Match(Valor).Value;
                        }
                        if(RX.Match(Valor).Groups.Count > 0)
                        {
                            Valor = RX.Match(Valor).Groups[0].Value;
                        }
                    }

                    if (Campo.IsTaskId)
                    {
                        RetornoTarea.TaskId = Valor;
                    }
                    // Two definitions with the same FinalKey make Add throw.
                    RetornoTarea.Properties.Add(Campo.FinalKey, new HTMLResponseHelper.HTMLResponseValue { Value = Valor, ParameterNextStep = true });
                }
                RetornoTarea.ParentTask = ParentTask;

                return new List<StageTask>() { RetornoTarea };

            }
        }

        public class DataConnectorDataTable : DataConnector
        {
            public string DataTableColumnTaskId;
            public string PropertyNameDataTable;
            public List<HelperColumnaPropiedad> Transformaciones = new List<HelperColumnaPropiedad>();

            public class HelperColumnaPropiedad
            {
                public string ColumnaOrigen;
                public string Propiedad;
                public string CleanUpExpression = "(.*)"; //la expresión regulara que evaluará el valor de la celda (por si hay que limpiarle caracteres extraños)
                public delegate string FuncionGenerica(DataRow DR);
                public FuncionGenerica FuncionConversion;
            }

            public DataConnectorDataTable(string _DataTableColumnTaskId,string _PropertyNameDataTable)
            {
                TipoConnector = Tipo.DataTable;
                DataTableColumnTaskId = _DataTableColumnTaskId;
                PropertyNameDataTable = _PropertyNameDataTable;
            }
   
            public override List<StageTask> Generar(Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Salida, StageTask ParentTask)
            {
                // A missing key throws, and a value that is not a DataTable fails the cast. An
                // empty table yields an empty list.
                var DT = (DataTable)Salida[PropertyNameDataTable].Value;
                var ListaRetorno = new List<StageTask>();
                //1 de las columnas tendrá el id de la tarea para procesar las inner pages, en la definición de columnas se tiene que mencionar la columna en cuestión 
                //ya que el DataTable no manjea ese número (valor de la tarea), esto es sólo para webflow. Si concidiera una columna del  DataTable con el mismo nombre 
                //de los valores que setearía el proceso de webflow (ejemplo; "ADDED_QUEUE_DATE") no hay problema, ya que webflow sólo extgot eso del html y lo ingresa a sus parámetros, el DT es aparte...

                foreach (DataRow DR in DT.Rows)
                {
                    var Tarea = new StageTask(ParentTask.WebflowIdSession);
                    foreach (DataColumn DC in DT.Columns)
                    {
                        if (DC.ColumnName == DataTableColumnTaskId)
                        {
                            // When no column carries this name, TaskId stays null and PushInTask
                            // falls back to the session Guid.
                            Tarea.TaskId = DR[DC.ColumnName].ToString();
                        }
                        // Every column becomes a string property named after the column. A
                        // transformation whose Propiedad repeats a column name makes Add throw.
                        Tarea.Properties.Add(DC.ColumnName, new HTMLResponseHelper.HTMLResponseValue { ParameterNextStep = false, Value = DR[DC.ColumnName].ToString() });
                    }
                    //agregar campos dinamicamente
                    foreach (var Transformacion in Transformaciones)
                    {
                        // A conversion function takes precedence, and then ColumnaOrigen and
                        // CleanUpExpression are not used.
                        if (Transformacion.FuncionConversion!=null)
                        {
                            Tarea.Properties.Add(Transformacion.Propiedad, new HTMLResponseHelper.HTMLResponseValue { ParameterNextStep = false, Value = Transformacion.FuncionConversion(DR) });
                        }
                        else
                        {
                            Regex RX = new Regex(Transformacion.CleanUpExpression);
                            // Only group 1 is taken. The default "(.*)" yields the whole cell, and
                            // an expression without a group, or a cell with no match, yields an
                            // empty string.
                            Tarea.Properties.Add(Transformacion.Propiedad, new HTMLResponseHelper.HTMLResponseValue { ParameterNextStep = false, Value = RX.Match(DR[Transformacion.ColumnaOrigen].ToString()).Groups[1].Value });
                        }
                    }
                    //^Agregar campos dinamicas


                    Tarea.ParentTask = ParentTask;
                    ListaRetorno.Add(Tarea);
                }

                return ListaRetorno;

            }
        }


    }
}
