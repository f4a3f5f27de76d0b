/*
 * Runs one node of a cluster on a timer. Each round reports a heartbeat, then asks the subclass
 * for as many tasks as there are free seats and starts one Webflow per task. Subclasses supply the
 * configuration, task retrieval, Webflow construction and the heartbeat and log reporting. Running
 * webflows are kept in Webflows by session id. Each one removes itself through OnFinalize, which
 * also sends a new heartbeat and pushes that webflow's SQL log. Coordinar runs on each timer tick
 * and once from a thread started in the constructor.
 */
using System.Linq;
using System.Timers;
using System.Collections.Concurrent;
using System.Data;

namespace Webflow._8;

public abstract class HTMLAgent:IDisposable
{
    public class HelperConfig
    {
        /// <summary>
        /// Seats is the most webflows this node runs at once. Coordinar requests tasks until the
        /// count of Webflows reaches it.
        /// </summary>
        public int ClusterId;
        public string Cluster;
        public CreditType CreditosTipo;
        public int CreditosConfig;
        public int NodoId;
        public int Seats;
    }
    public class HelperCluster
    {
        public int ClusterId;
        public int NodoId;
        public DataTable Data;
    }
    protected ConcurrentDictionary<Guid,Webflow> Webflows=new ConcurrentDictionary<Guid, Webflow>();
    protected System.Timers.Timer Temporizador;
    protected HelperConfig Config;
    protected int CreditosActuales;
    protected string LogPath;
    protected string ClusterName;
    protected int HeartBeatIntervalSeconds;
    protected int MinStartTimeHour;
    
    public enum CreditType
    {
        PorHora=1,
        PorSesion=2
    }
    public HTMLAgent(string _ClusterName, int _HeartBeatIntervalSeconds=30,int _MinStartTimeHour=5)
    {
        HeartBeatIntervalSeconds=_HeartBeatIntervalSeconds;
        MinStartTimeHour=_MinStartTimeHour;
        ClusterName=_ClusterName;
        // LoadConfig is called from the base constructor, so an override runs before the derived
        // constructor's body. It can only rely on ClusterName and the fields set above.
        Config=LoadConfig(ClusterName);
        Temporizador=new System.Timers.Timer();
        // Seconds are converted to milliseconds: the default of 30 gives 30000.
        Temporizador.Interval=HeartBeatIntervalSeconds*1000;
        Temporizador.Elapsed+=Coordinar;
        Temporizador.Start();
        // The log file is relative to the working directory. Cluster "A" logs to "A_log.txt".
        LogPath=ClusterName+"_log.txt";
        try
        {
            File.AppendAllLines(LogPath,[$"{DateTime.Now.Date.ToShortDateString()} {DateTime.Now.ToShortTimeString()} **************** Iniciando cluster {ClusterName} ********************"]);
        }
        catch
        {
        }
        // Runs a first round immediately instead of waiting one full interval for the timer. An
        // error in it is logged, so it does not end the process.
        new Thread(() =>
        {
            try
            {
                Coordinar();
            }
            catch (Exception Ex)
            {
                Log(true, Ex.Message);
            }
        }).Start();
    }
    /// <summary>
    /// Write errors are swallowed, so logging never throws to the caller.
    /// </summary>
    protected void Log(bool Err,string Texto)
    {
        try
        {
            File.AppendAllLines(LogPath,[$"{DateTime.Now.Date.ToShortDateString()} {DateTime.Now.ToShortTimeString()} {(!Err?"INFO":"ERROR")} {Texto}"]);
        }
        catch
        {
        }
    }
    protected void Log(bool Err,IEnumerable<string> Texto)
    {
        try
        {
            // Writes each string as its own timestamped line in a single append.
            File.AppendAllLines(LogPath,Texto.Select(T=>$"{DateTime.Now.Date.ToShortDateString()} {DateTime.Now.ToShortTimeString()} {(!Err?"INFO":"ERROR")} {T}"));
        }
        catch
        {
        }
    }
    private void Coordinar(object sender, ElapsedEventArgs e)
    {
        Coordinar();
    }
    private void Coordinar()
    {
        ReportarHeartBeat(Config.ClusterId, Config.NodoId, HeartBeatdataGet());
        // Free seats are Seats minus running webflows: with 5 seats and 2 running, 3 tasks are
        // requested. The hour is local, so a MinStartTimeHour of 5 starts nothing from 00:00 to
        // 04:59.
        if (Config.Seats - Webflows.Count() > 0 && DateTime.Now.Hour >= MinStartTimeHour)
        {
            Log(false,$"Solicitando {Config.Seats - Webflows.Count()} tareas, Seats: {Config.Seats}, ClusterId: {Config.ClusterId}, Nodo: {Config.NodoId}");
            var DTTareas=SolicitarTareas(Config.ClusterId,Config.NodoId,Config.Seats-Webflows.Count());
            Log(false,"Solicitando Tareas");
            Queue<HTMLStage.StageTask> Tareas=ConvertidorTareas(DTTareas);
            // Fills seats one task at a time while tasks remain. If fewer tasks come back, the
            // remaining seats wait for the next round.
            for (int I=Webflows.Count();I<Config.Seats;I++)
            {
                if (Tareas.Count>0)
                {
                    HTMLStage.StageTask Tarea=Tareas.Dequeue();
                    Webflow WF=WFFactory(Tarea.WebflowIdSession,DTTareas,Tarea);
                    // The handler is attached before Ejecutar, so a webflow that ends quickly
                    // still reaches FinalizaWF.
                    WF.OnFinalize+=FinalizaWF;
                    Webflows.TryAdd(WF.WebflowIdSesion,WF);
                    Log(false,$"Iniciando webflow {Tarea.WebflowIdSession}");
                    WF.Ejecutar();
                    Log(false,$"Iniciado {Tarea.WebflowIdSession}");
                }
            }
        }
        else
        {
            Log(false,$"No se solicitan tareas, Seats: {Config.Seats}, Webflows: {Webflows.Count()}, MinStartTimeHour: {MinStartTimeHour}, Hora actual: {DateTime.Now.Hour}");
        }
    }
    public static DataTable HearBeatDTSchema()
    {
        // Each webflow's DTStages rows are copied in by position, so their columns must follow
        // this order and these types.
        DataTable Tabla=new DataTable()
        {
            Columns=
            {
                {"WebflowIdSesion",typeof(Guid)},
                {"StageId",typeof(string)},
                {"LevelId",typeof(int)},
                {"TasksInQueue",typeof(int)},
                {"TasksInProgress",typeof(int)},
                {"TasksSuccess",typeof(int)},
                {"TasksFailed",typeof(int)},
                {"Status",typeof(string)}
            }
        };
        return Tabla;
    }
    protected DataTable HeartBeatdataGet()
    {
        DataTable TablaHeartBeat=HearBeatDTSchema();
        Log(false,"Preparando datos heartbeat");
        var ConcurrentData=new List<DataTable>();
        // Only the DTStages tables are collected while holding the lock. Their rows are copied
        // after the lock is released.
        lock (Webflows)
        {
            foreach (var W in Webflows.Values)
            {
                var Data=W.GetHeartBeatData();
                ConcurrentData.Add(Data.DTStages);
            }
        }
        foreach (var Concurrent in ConcurrentData)
        {
            foreach (DataRow Data in Concurrent.Rows)
            {
                TablaHeartBeat.Rows.Add(Data.ItemArray);
            }
        }
        // Marks every copied row as Unchanged before the table is handed to ReportarHeartBeat.
        TablaHeartBeat.AcceptChanges();
        Log(false,"Listo datos heartbeat");
        return TablaHeartBeat;
    }
    private void FinalizaWF(Webflow WF,Exception Ex)
    {
        WF.OnFinalize-=FinalizaWF;
        // This overload removes the entry only if the key still maps to this same Webflow
        // instance.
        Webflows.TryRemove(new KeyValuePair<Guid,Webflow>(WF.WebflowIdSesion,WF));
        ReportarHeartBeat(Config.ClusterId,Config.NodoId,HeartBeatdataGet());
        Log(Ex!=null,$"Finalizado webflow {WF.WebflowIdSesion}");
        // The webflow's SQLLogs are turned into a DataSet and sent with its session id.
        ReportarLog(WF.WebflowIdSesion,Webflow.LogEntry.ToDataSet(WF.SQLLogs.ToList()));
        WF=null;
        GC.Collect();
    }
    protected Queue<HTMLStage.StageTask> ConvertidorTareas(DataSet DTTareas)
    {
        Queue<HTMLStage.StageTask> Tareas=new Queue<HTMLStage.StageTask>();
        // Only the first table is read. Each row needs TaskId, which must parse as a Guid or a
        // FormatException is thrown, plus UsuarioId and Asignacion.
        foreach (DataRow Row in DTTareas.Tables[0].Rows)
        {
            HTMLStage.StageTask Tarea=new HTMLStage.StageTask(Guid.Parse(Row["TaskId"].ToString()));
            Tarea.Properties.Add("UsuarioId",new HTMLResponseHelper.HTMLResponseValue(){ParameterNextStep=false,Value=Row["UsuarioId"]});
            Tarea.Properties.Add("Asignacion",new HTMLResponseHelper.HTMLResponseValue(){ParameterNextStep=false,Value=Row["Asignacion"]});
            Tareas.Enqueue(Tarea);
        }
        return Tareas;
    }
    public void Dispose()
    {
        Temporizador.Stop();
        Temporizador.Elapsed-=Coordinar;
        Temporizador.Dispose();
        // Clearing the map only drops the references it holds.
        Webflows.Clear();
        GC.Collect();
        Log(false,$"************** Finalizando cluster {ClusterName} ***************");
    }
    
    
    /// <summary>
    /// Seats here is the number of free seats, not Config.Seats.
    /// </summary>
    protected abstract DataSet SolicitarTareas(int ClusterId,int NodoId,int Seats);
    /// <summary>
    /// Receives the whole task DataSet along with the single task it should build a Webflow for.
    /// </summary>
    protected abstract Webflow WFFactory(Guid WebFlowIdSession,DataSet Datos,HTMLStage.StageTask Tarea);
    protected abstract HelperConfig LoadConfig(string Cluster);
    public abstract void ReportarHeartBeat(int ClusterId,int NodoId,DataTable HeartBeatData);
    public abstract void ReportarLog(Guid WebflowIdSession,DataSet Log);

}
