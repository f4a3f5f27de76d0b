/*
 * Runs a configured chain of HTTP steps on a worker thread. Each step is built from its
 * configuration, executed and logged, and then the joint registered for its id decides what
 * happens next: move to another step, finish with success or error, or restart from the initial
 * step. Values move between steps through Append: before a step runs, entries flagged
 * ParameterNextStep are copied into its Parametros, and a successful NextStep replaces Append with
 * the step's decoded response plus values computed by the joint's delegates. On failure, error
 * text is derived and tested against the logged-out expression first, then against the joint's
 * error rules in queue order. Each restart uses up one attempt, and the loop stops when Terminar
 * is set or attempts run out; a finishing action or the attempt limit calls EnExito or EnError.
 * HTMLResponseHelper carries one step's result, with the raw body under "Bytes" and error text
 * under "Error".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Webflow._8;
namespace Webflow._8
{
    /// <summary>
    /// Holds one run's state, all read and written by the loop in EjecutarInterno: the current
    /// step, the values on offer to it, the attempt counter and the stop flag.
    /// </summary>
    public class HTMLProcess : IDisposable
    {

        /// <summary>
        /// Receives the last step's decoded response when a FinalizeSuccess action ends the run,
        /// whether that action comes from the success condition or from an error rule.
        /// </summary>
        public delegate Dictionary<string, HTMLResponseHelper.HTMLResponseValue>? OnSuccess(Webflow WF, Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Salida, HTMLStage.StageTask? Tarea);
        /// <summary>
        /// Receives the failure that ends a run. When attempts run out this is MaxException, which
        /// is null if no step ever failed, as with Retries set to 0.
        /// </summary>
        public delegate void OnError(Webflow WF, Exception Ex);
        /// <summary>
        /// Raised with no arguments just before EnError, when a logged-out error ends the process
        /// under ExitProcess.
        /// </summary>
        public delegate void OnLoggedOutDetected();
        /// <summary>
        /// Receives every log entry of the run, and each raise checks for subscribers first. All
        /// entries except the start entry are raised from the step loop rather than from the caller
        /// of Ejecutar.
        /// </summary>
        public event LogMessage OnMessage;

        public string ProcessId;
        public int ProcessIdSesion = 0;
        /// <summary>
        /// Step configurations looked up by Id. On duplicate ids, GetStep takes the first.
        /// </summary>
        protected List<HTMLStepConfiguration> Pasos;
        /// <summary>
        /// Joints looked up by StepId. Every step that runs needs one, because its PauseTimeMs and
        /// actions are read without a null check.
        /// </summary>
        protected List<HTMLJoint> Uniones;
        /// <summary>
        /// Tested against the raw body only when the step gave no "Error" entry. It is then tested
        /// again against the derived error text to choose the logout branches.
        /// </summary>
        public Regex RegexLoggedOut;
        public HTMLProcessConfig.LoggedOutType LoggedOutAction;
        public OnSuccess EnExito;
        public OnError EnError;
        /// <summary>
        /// Number of attempts, counted by ActualRetry from 1. With 5, the fifth restart raises
        /// ActualRetry to 6 and the loop ends.
        /// </summary>
        public int Retries = 5;
        protected string StepIdInit;
        /// <summary>
        /// Read at the top of each loop pass, so setting it lets the pass in progress finish first.
        /// </summary>
        public bool Terminar = false;
        public delegate void LogMessage(Webflow.LogEntry Log);
        public enum LogType
        {
            Informacion = 1,
            Advertencia = 2,
            Error = 3
        }
        /// <summary>
        /// Request and response details of one step, carried in HTMLResponseHelper.LogEntrie and
        /// passed as StepData in the step's log entry. Its HTML is logged on its own when a
        /// DataTable was decoded.
        /// </summary>
        public class HTMLProcessLogger : IDisposable
        {
            public string StepId;
            public string Url;
            public string Method;
            public string Headers;
            public string Values;
            public string HTML;
            public Exception Ex = null;
            public DateTime Fecha = DateTime.Now;
            public string ResponseContenttype;
            public int ResponseCode = -1;

            public bool Success;
            public void Dispose()
            {

            }
        }

        /// <summary>
        /// Serializable settings from which the HTMLProcess constructor copies its fields.
        /// ParametrosIniciales is taken by reference, so merges of task properties can write back
        /// into this dictionary.
        /// </summary>
        [Serializable()]
        public class HTMLProcessConfig
        {
            /// <summary>
            /// Applies only when the error text matches the logged-out expression. None restarts
            /// from the initial step; ExitProcess ends the run, raising OnLogout and then EnError.
            /// </summary>
            public enum LoggedOutType
            {
                None=0,
                ExitProcess=1
            }
            /// <summary>
            /// Retries and ParametrosIniciales keep their defaults here, 5 and an empty dictionary.
            /// </summary>
            public HTMLProcessConfig(string _ProcessId, List<HTMLStepConfiguration> _Pasos, List<HTMLJoint> _Uniones, string _StepIdInit, LoggedOutType _LoggedOutAction, string _LoggedOutExpression)
            {
                ProcessId = _ProcessId;
                Pasos = _Pasos;
                Uniones = _Uniones;
                StepIdInit = _StepIdInit;
                LoggedOutExpression = _LoggedOutExpression;
                LoggedOutAction = _LoggedOutAction;
            }
            public string ProcessId;
            public List<HTMLStepConfiguration> Pasos;
            public List<HTMLJoint> Uniones;
            public string LoggedOutExpression;
            public string StepIdInit;
            public LoggedOutType LoggedOutAction = LoggedOutType.None;
            public int Retries = 5;
            public Dictionary<string, HTMLResponseHelper.HTMLResponseValue> ParametrosIniciales = new Dictionary<string, HTMLResponseHelper.HTMLResponseValue>();
        }


        /// <summary>
        /// Starts at 1 and is raised only by Reintentar. Successful steps, diversions by error
        /// rules and ExitProcess logouts never use up an attempt.
        /// </summary>
        protected int ActualRetry = 1;
        /// <summary>
        /// Error of the latest failed step, cleared on each success. It is passed to EnError by
        /// FinalizeError rules and when attempts run out.
        /// </summary>
        public Exception MaxException { get; set; } = null;
        /// <summary>
        /// Step ids already failed on purpose, so each id is failed at most once per process
        /// object.
        /// </summary>
        public Dictionary<string, int> ErrorSimulations = new Dictionary<string, int>();
        private HTMLStepConfiguration? ActualStep;
        /// <summary>
        /// Values on offer to the next step. Only entries with ParameterNextStep set are copied
        /// into its Parametros. Each step outcome replaces the whole dictionary rather than merging
        /// into it.
        /// </summary>
        public Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Append;
        public HTMLStage.StageTask Tarea;
        /// <summary>
        /// When set, every step that succeeds is turned into a failure once.
        /// </summary>
        public bool SimulateError = false;
        public event OnLoggedOutDetected OnLogout;
        /// <summary>
        /// ProcessIdSesion is a random number from 1000 to 9998 that tells runs apart in the logs.
        /// </summary>
        public HTMLProcess(HTMLProcessConfig Config, OnSuccess _OnSuccess, OnError _OnError)
        {
            Random RND = new Random();
            ProcessIdSesion = RND.Next(1000, 9999);
            this.ProcessId = Config.ProcessId;
            this.Pasos = Config.Pasos;
            this.Uniones = Config.Uniones;
            // Compiled once here. A null or invalid LoggedOutExpression makes construction throw.
            this.RegexLoggedOut = new Regex(Config.LoggedOutExpression);
            this.Retries = Config.Retries;
            this.LoggedOutAction = Config.LoggedOutAction;
            this.StepIdInit = Config.StepIdInit;
            this.EnExito = _OnSuccess;
            this.EnError = _OnError;
            // Resolved now so the first pass knows where to start. It is null when no step has
            // StepIdInit.
            ActualStep = GetStep(this.StepIdInit);
            // Same dictionary object as the config's, not a copy.
            Append = Config.ParametrosIniciales;
        }

        /// <summary>
        /// Start process
        /// </summary>
        public void Ejecutar(Webflow WF)
        {
            // The thread only starts EjecutarInterno. Ejecutar returns without waiting, and
            // results arrive through EnExito, EnError and OnMessage.
            Thread thread = new Thread((async () => { EjecutarInterno(WF); }));
            // Cleared before Start so the loop sees it unset. ActualRetry and ActualStep keep
            // whatever values an earlier run left.
            Terminar = false;
            thread.Start();
            if (OnMessage != null)
            {
                OnMessage(new Webflow.LogEntry()
                {
                    Operacion = "HTML Proceso Iniciado",
                    ProcessIdSesion = ProcessIdSesion,
                    ProcessId = ProcessId
                });
            }
        }
        public void Ejecutar(Webflow WF, HTMLStage.StageTask _Tarea)
        {
            Tarea = _Tarea;
            // Task properties overwrite initial parameters with the same key and add the rest.
            // Until a step outcome replaces Append, these writes land in the config's
            // ParametrosIniciales.
            foreach (KeyValuePair<string, HTMLResponseHelper.HTMLResponseValue> Item in _Tarea.Properties)
            {
                if (Append.ContainsKey(Item.Key))
                {
                    Append[Item.Key] = Item.Value;
                }
                else
                {
                    Append.Add(Item.Key, Item.Value);
                }
            }
            Ejecutar(WF);
        }
        /// <summary>
        /// One pass per step: forward flagged values, run the step, log it, optionally fake a
        /// failure, pause, then follow the joint. DebugDecodedHTML only controls the HTML snapshot.
        /// </summary>
        private async void EjecutarInterno(Webflow WF,bool DebugDecodedHTML=true)
        {
            // The condition allows at most Retries attempts. With Retries 0 the loop never runs,
            // and EnError gets a null MaxException.
            while (ActualRetry < Retries + 1 && !Terminar)
            {
                foreach (KeyValuePair<string, HTMLResponseHelper.HTMLResponseValue> Param in Append)
                {
                    if (Param.Value.ParameterNextStep && ActualStep!=null)
                    {
                        // Writes are made under a lock on the dictionary, which stays on the step
                        // configuration across passes and runs.
                        lock (ActualStep.Parametros)
                        {
                            if (ActualStep.Parametros.ContainsKey(Param.Key))
                            {
                                // A flagged entry with a null Value, as an injection delegate may
                                // return, is passed on as empty text.
                                ActualStep.Parametros[Param.Key] = Convert.ToString(Param.Value.Value);
                            }
                            else
                            {
                                ActualStep.Parametros.Add(Param.Key, Convert.ToString(Param.Value.Value));
                            }
                        }
                        
                    }
                    
                }
                HTMLResponseHelper Step;
                // Only the step object is disposed here. The returned HTMLResponseHelper is not,
                // so Append can keep using its RespuestaDecoded.
                using (HTMLStep Paso = ActualStep.CrearStep())
                {
                    Step = await Paso.EjecutarAsync(WF);
                }

                Webflow.LogEntry Log = new Webflow.LogEntry()
                {
                    Operacion = "Step completado",
                    ProcessIdSesion = ProcessIdSesion,
                    ProcessId = ProcessId,
                    StepData = Step.LogEntrie,
                    StepId = Step.LogEntrie.StepId
                };
                // A web exception takes precedence over a general one in the log entry. Either one
                // only marks the entry as an error; Step.Succeeded alone decides the outcome.
                if (Step.ExcepcionWeb != null)
                {
                    Log.Ex = Step.ExcepcionWeb;
                    Log.Tipo = Webflow.LogEntry.LogType.Error;
                }
                else if (Step.Excepcion != null)
                {
                    Log.Ex = Step.Excepcion;
                    Log.Tipo = Webflow.LogEntry.LogType.Error;
                }
                Dictionary<string, string> Datos = new Dictionary<string, string>();
                bool Snapshot = false;
                // Only string and DataTable values go into the log data, with DataTables
                // serialized to JSON. Other values, such as the byte array under "Bytes", are left
                // out.
                foreach (KeyValuePair<string, HTMLResponseHelper.HTMLResponseValue> Item in Step.RespuestaDecoded)
                {
                    if (Item.Value.Value != null && typeof(string) == Item.Value.Value.GetType())
                    {
                        Datos.Add(Item.Key, Item.Value.Value.ToString());
                    }
                    else if (Item.Value.Value != null && typeof(System.Data.DataTable) == Item.Value.Value.GetType())
                    {
                        Datos.Add(Item.Key, JsonConvert.SerializeObject(Item.Value.Value));

                        // Snapshot limits the full-HTML entry to one per step even when several
                        // DataTables were decoded. It is sent before the step's own entry.
                        if (!Snapshot && DebugDecodedHTML && Step.LogEntrie.HTML != null)
                        {
                            // Guardar el HTML Completo
                            Webflow.LogEntry log = new Webflow.LogEntry()
                            {
                                Operacion = "Registrar HTML de DataTable",
                                ProcessIdSesion = ProcessIdSesion,
                                ProcessId = ProcessId,
                                Tipo = Webflow.LogEntry.LogType.Información
                            };
                            if (log.Datos == null)
                            {
                                log.Datos = new Dictionary<string, string>();
                            }
                            log.Datos.Add("HTML", Step.LogEntrie.HTML);
                            if (OnMessage != null)
                            {
                                OnMessage(log);
                            }

                            Snapshot = true;
                        }
                    }
                }
                Log.Datos = Datos;


                if (OnMessage != null)
                {
                    OnMessage(Log);
                }
                // Looked up from the step that just ran, before ActualStep can change.
                HTMLJoint Union = GetJoint(ActualStep.Id);

                // Fails a succeeded step once per step id by replacing the decoded response with a
                // lone "Error" entry. For step "A" the error text becomes "Simulated error on step
                // A", and it goes through the logout check and the error rules like a real
                // failure.
                if (SimulateError && Step.Succeeded && !ErrorSimulations.ContainsKey(ActualStep.Id))
                {
                    ErrorSimulations.Add(ActualStep.Id,1);
                    Step.Succeeded = false;
                    Step.RespuestaDecoded = new Dictionary<string, HTMLResponseHelper.HTMLResponseValue>();
                    Step.RespuestaDecoded.Add("Error", new HTMLResponseHelper.HTMLResponseValue()
                    {
                        Value = "Simulated error on step " + ActualStep.Id
                    });
                    MaxException = new Exception("Simulated error on step");
                    if (OnMessage != null)
                    {
                        OnMessage(new Webflow.LogEntry()
                        {
                            Operacion = "HTMLProcess simulando error",
                            ProcessIdSesion = ProcessIdSesion,
                            ProcessId = ProcessId,
                            Tipo = Webflow.LogEntry.LogType.Advertencia
                        });
                    }

                }
                // Applies to every outcome before the next action, and blocks the thread that runs
                // the loop.
                if (Union.PauseTimeMs > 0)
                {
                    Thread.Sleep(Union.PauseTimeMs);
                }

                if (Step.Succeeded)
                {
                    MaxException = null;
                    switch (Union.SuccessAction.NextAction)
                    {
                        case HTMLJoint.ConditionSuccess.ActionType.NextStep:
                            // Append becomes the step's own decoded dictionary, so injected
                            // entries are added into it. Each delegate sees values injected before
                            // it, and only flagged entries, such as the injected ones, reach the
                            // next step.
                            Append = Step.RespuestaDecoded;
                            foreach (KeyValuePair<string, HTMLJoint.ConditionSuccess.DelegadoJoint> Item in Union.SuccessAction.ParametrosInject)
                            {
                                try
                                {
                                    if (Append.ContainsKey(Item.Key))
                                    {
                                        Append[Item.Key] = new HTMLResponseHelper.HTMLResponseValue()
                                        {
                                            Value = Item.Value(Step.RespuestaDecoded),
                                            ParameterNextStep=true
                                        };
                                    }
                                    else
                                    {
                                        Append.Add(Item.Key, new HTMLResponseHelper.HTMLResponseValue()
                                        {
                                            Value = Item.Value(Step.RespuestaDecoded),
                                            ParameterNextStep = true
                                        });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (OnMessage != null)
                                    {
                                        OnMessage(new Webflow.LogEntry()
                                        {
                                            Operacion = "HTMLProcess error al calcular salida de Joint",
                                            ProcessIdSesion = ProcessIdSesion,
                                            ProcessId = ProcessId,
                                            Tipo = Webflow.LogEntry.LogType.Error,
                                            Ex = ex
                                        });
                                    }
                                    // A throwing delegate is logged and stops the injections that
                                    // remain, but the process still moves on to NextStepId.
                                    break;
                                }

                            }
                            ActualStep = GetStep(Union.SuccessAction.NextStepId);
                            break;
                        case HTMLJoint.ConditionSuccess.ActionType.FinalizeSuccess:
                            // Terminar stops the loop before any further step runs.
                            EnExito(WF, Step.RespuestaDecoded, null);
                            Terminar = true;
                            if (OnMessage != null)
                            {
                                OnMessage(new Webflow.LogEntry()
                                {
                                    Operacion = "HTMLProcess terminado éxito",
                                    ProcessIdSesion = ProcessIdSesion,
                                    ProcessId = ProcessId
                                });
                            }
                            break;
                    }
                }
                else
                {
                    bool Desvio = false;
                    string ActualError = "Resultado de step inválido, error no decodificado";
                    // Error text comes from the step's "Error" entry first. Only without a usable
                    // one is the raw body tested against the logged-out expression.
                    if (Step.RespuestaDecoded.ContainsKey("Error") && Step.RespuestaDecoded["Error"].Value != null)
                    {
                        ActualError = Step.RespuestaDecoded["Error"].Value.ToString();
                    }
                    else if (RegexLoggedOut.IsMatch(Step.RespuestaString()))
                    {
                        ActualError = "";
                        bool First = false;
                        // Group 0 is the whole match and is skipped. Each captured group follows
                        // with a trailing space, so groups "session" and "expired" give "session
                        // expired ".
                        foreach (Group item in RegexLoggedOut.Match(Step.RespuestaString()).Groups)
                        {
                            if (First)
                            {
                                ActualError += item.Value + " ";
                            }
                            else
                            {
                                First = true;
                            }

                        }
                    }
                    MaxException = new Exception(ActualError);
                    // Both logout branches test the derived error text rather than the body, so an
                    // "Error" entry that matches the expression counts as a logout too.
                    if (LoggedOutAction == HTMLProcessConfig.LoggedOutType.ExitProcess && RegexLoggedOut.IsMatch(ActualError))
                    {
                        //Proceso terminado por logged out
                        Terminar = true;
                        if (OnMessage != null)
                        {
                            OnMessage(new Webflow.LogEntry()
                            {
                                Operacion = "HTMLProcess terminado fallo (Logged out)",
                                ProcessIdSesion = ProcessIdSesion,
                                ProcessId = ProcessId,
                                Tipo = Webflow.LogEntry.LogType.Error,
                                Ex = new Exception("Fallo en Step (logout)")
                            });
                        }
                        if (OnLogout != null)
                        {
                            OnLogout();
                        }
                        // Gets a new exception with the same text as MaxException.
                        EnError(WF, new Exception(ActualError));
                        Desvio = true;
                    }
                    else if (LoggedOutAction == HTMLProcessConfig.LoggedOutType.None && RegexLoggedOut.IsMatch(ActualError))
                    {
                        //Reiniciar
                        Append = Reintentar(WF);
                        Desvio = true;

                        if (OnMessage != null)
                        {
                            OnMessage(new Webflow.LogEntry()
                            {
                                Operacion = "HTMLProcess reintentando (Logged out)",
                                ProcessIdSesion = ProcessIdSesion,
                                ProcessId = ProcessId,
                                Tipo = Webflow.LogEntry.LogType.Advertencia,
                            });
                        }
                    }
                    else
                    {
                        // Rules are tried in queue order, and the first whose expression matches
                        // wins. The default "(.*)" matches any text, so a rule left at its default
                        // catches every error that reaches it.
                        foreach (HTMLJoint.ConditionError Cond in Union.ErrorActions)
                        {
                            // Compiled on every failure, so an invalid pattern throws here.
                            Regex reggex = new Regex(Cond.ErrorExpresion);
                            if (reggex.IsMatch(ActualError))
                            {
                                Desvio = true;
                                switch (Cond.NextAction)
                                {
                                    case HTMLJoint.ConditionError.ActionType.NextStep:
                                        // A diversion forwards nothing: the target step runs with
                                        // whatever its Parametros already held.
                                        Append = new Dictionary<string, HTMLResponseHelper.HTMLResponseValue>();
                                        ActualStep = GetStep(Cond.NextStepId);
                                        if (OnMessage != null)
                                        {
                                            OnMessage(new Webflow.LogEntry()
                                            {
                                                Operacion = "HTMLProcess fallo (desviando step)",
                                                ProcessIdSesion = ProcessIdSesion,
                                                ProcessId = ProcessId,
                                                Tipo = Webflow.LogEntry.LogType.Advertencia,
                                            });
                                        }
                                        break;
                                    case HTMLJoint.ConditionError.ActionType.FinalizeError:
                                        EnError(WF, MaxException);
                                        Terminar = true;
                                        if (OnMessage != null)
                                        {
                                            OnMessage(new Webflow.LogEntry()
                                            {
                                                Operacion = "HTMLProcess terminado fallo (salida step)",
                                                ProcessIdSesion = ProcessIdSesion,
                                                ProcessId = ProcessId,
                                                Tipo = Webflow.LogEntry.LogType.Error,
                                                Ex = new Exception("Fallo en Step (respuesta inesperada)")
                                            });
                                        }
                                        break;
                                    case HTMLJoint.ConditionError.ActionType.FinalizeSuccess:
                                        EnExito(WF, Step.RespuestaDecoded, null);
                                        Terminar = true;
                                        if (OnMessage != null)
                                        {
                                            OnMessage(new Webflow.LogEntry()
                                            {
                                                Operacion = "HTMLProcess terminado éxito",
                                                ProcessIdSesion = ProcessIdSesion,
                                                ProcessId = ProcessId
                                            });
                                        }
                                        break;
                                }
                            }
                            if (Desvio) break;
                        }
                    }
                    // When no error rule matched, the workflow restarts from the initial step with
                    // the task's own parameters. A logout path has already ended the process or
                    // restarted it, and uses up one attempt at most.
                    if (!Desvio)
                    {
                        Append = Reintentar(WF);
                    }
                }

                Thread.Sleep(50);
            }
            // Only reached with ActualRetry above Retries when attempts ran out; a loop ended by
            // Terminar reports nothing here, since the final action already called EnExito or
            // EnError.
            if (ActualRetry > Retries)
            {
                if (OnMessage != null)
                {
                    OnMessage(new Webflow.LogEntry()
                    {
                        Operacion = "HTMLProcess terminado (límite de intentos)",
                        ProcessIdSesion = ProcessIdSesion,
                        ProcessId = ProcessId,
                        Tipo = Webflow.LogEntry.LogType.Error,
                        Ex = new Exception("HTMLProcess terminado (límite de intentos)")
                    });
                }
                EnError(WF,MaxException);
            }
        }
        /// <summary>
        /// Restarts from the initial step, uses up one attempt and returns the task's own
        /// properties for the restart, or an empty parameter set when the process has no task, as
        /// for the login; the shared step configuration may hold another task's values by now.
        /// </summary>
        private Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Reintentar(Webflow WF)
        {
            ActualStep = GetStep(StepIdInit);
            ActualRetry++;
            return Tarea?.Properties ?? new Dictionary<string, HTMLResponseHelper.HTMLResponseValue>();
        }
        protected HTMLStepConfiguration? GetStep(string Id)
        {
            // First step with the given id, or null when none matches.
            return Pasos.Where(S => S.Id == Id).FirstOrDefault();
        }
        protected HTMLJoint? GetJoint(string StepId)
        {
            // First joint for the step id, or null when none matches.
            return Uniones.Where(S => S.StepId == StepId).FirstOrDefault();
        }
        public void Dispose()
        {
            // Only asks the loop to stop. A step already running completes, and its joint may
            // still call EnExito or EnError.
            Terminar = true;
            GC.Collect();
        }
    }
    /// <summary>
    /// Routing for one step, matched by StepId: the action after success, the error rules to try,
    /// and a pause taken before either.
    /// </summary>
    [Serializable()]
    public class HTMLJoint
    {
        public string StepId;
        /// <summary>
        /// Tried in enqueue order, and only the first match acts.
        /// </summary>
        public Queue<ConditionError> ErrorActions = new Queue<ConditionError>();
        /// <summary>
        /// Read without a null check whenever the step succeeds.
        /// </summary>
        public ConditionSuccess? SuccessAction;
        public int PauseTimeMs = 0;
        /// <summary>
        /// NextAction defaults to FinalizeSuccess, the enum's zero value, so a success condition
        /// that never sets it ends the run.
        /// </summary>
        [Serializable()]
        public class ConditionSuccess
        {
            public enum ActionType
            {
                FinalizeSuccess = 0,
                NextStep = 1
            }

            public ActionType NextAction;
            /// <summary>
            /// Read only when NextAction is NextStep.
            /// </summary>
            public string NextStepId;

            /// <summary>
            /// Each key names a value for the next step. Its delegate gets the succeeded step's
            /// decoded response, and the returned text is flagged for forwarding.
            /// </summary>
            public Dictionary<string, DelegadoJoint> ParametrosInject = new Dictionary<string, DelegadoJoint>();
            public delegate string? DelegadoJoint(Dictionary<string, HTMLResponseHelper.HTMLResponseValue> Parametros);
        }
        /// <summary>
        /// NextAction defaults to FinalizeError, the enum's zero value.
        /// </summary>
        [Serializable()]
        public class ConditionError
        {
            public enum ActionType
            {
                FinalizeError = 0,
                FinalizeSuccess = 1,
                NextStep = 2
            }

            public string? NextStepId;
            public ActionType NextAction;
            /// <summary>
            /// Tested against the derived error text.
            /// </summary>
            public string ErrorExpresion = "(.*)";
        }
    }

    /// <summary>
    /// Result of one step run: outcome flag, exceptions, headers, log record and decoded values.
    /// HTMLProcess reads "Error" for the error text and "Bytes" for the raw body.
    /// </summary>
    public class HTMLResponseHelper:IDisposable
    {
        public int? ResponseCode = null;
        public MediaTypeHeaderValue? ResponseContentType = null;
        /// <summary>
        /// Used by RespuestaString, so it must be non-null whenever bytes are stored.
        /// </summary>
        public Encoding Encoding =  null;
        public bool Succeeded = false;
        public Exception? Excepcion = null;
        public HttpRequestException?ExcepcionWeb = null;
        public HTMLProcess.HTMLProcessLogger LogEntrie = new HTMLProcess.HTMLProcessLogger();

        public System.Collections.Specialized.NameValueCollection Headers = new System.Collections.Specialized.NameValueCollection();
        public Dictionary<string, HTMLResponseValue> RespuestaDecoded = new Dictionary<string, HTMLResponseValue>();
        public class HTMLResponseValue
        {
            public object? Value;
            /// <summary>
            /// Only entries with this set are copied into the next step's Parametros.
            /// </summary>
            public bool ParameterNextStep = false;
        }

        public HTMLResponseHelper(Encoding _Encoding)
        {
            Encoding = _Encoding;
        }
        public string RespuestaString()
        {
            // Returns empty text when no body was stored, so the logged-out check then tests "".
            if (!RespuestaDecoded.ContainsKey("Bytes"))
            {
                return "";
            }
            return Encoding.GetString((byte[])RespuestaDecoded["Bytes"].Value);
        }
        /// <summary>
        /// Clears the dictionaries in place, so any holder of the same RespuestaDecoded, such as
        /// HTMLProcess.Append, sees it emptied too.
        /// </summary>
        public void Dispose()
        {
            Headers.Clear();
            RespuestaDecoded.Clear();
            this.LogEntrie.Dispose();
        }
        public byte[]? Bytes {
            get
            {
                // Returns null when no body was stored. A value of another type under "Bytes"
                // fails the cast.
                if (RespuestaDecoded.ContainsKey("Bytes"))
                {
                    return (byte[])RespuestaDecoded["Bytes"].Value;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // A null assignment is ignored and leaves existing bytes in place. An existing
                // entry is updated in place, keeping its ParameterNextStep flag.
                if (value != null)
                {
                    if (RespuestaDecoded.ContainsKey("Bytes"))
                    {
                        RespuestaDecoded["Bytes"].Value = value;
                    }
                    else
                    {
                        RespuestaDecoded.Add("Bytes", new HTMLResponseValue()
                        {
                            ParameterNextStep = false,
                            Value = value
                        });
                    }
                }
            }
        }
    }
}
