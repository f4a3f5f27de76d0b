/*
 * Buffers log events in two concurrent queues and drains them on timers. Every 10 seconds the
 * local queue is appended to a daily text file, on PC-capable devices only. Every 30 seconds the
 * server queue goes to Central.EnviarLogs. Log reads _central, so Init must come first. Flush
 * drains both queues immediately, but only after Init. Dispose stops the timers without draining,
 * so Flush belongs before it.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Services;
using System.Collections.Concurrent;
using System.Timers;

namespace SYSATIX.Shared.Clases.Scoped
{
	public class Logger : IDisposable
	{
		private Central _central;
		private IFormFactor _formFactor;
		private bool _initialized = false;
		private bool _isLocalCapable;
		private System.Timers.Timer _timerLocal;
		private System.Timers.Timer _timerServer;

		string _FileNameLog = $"Log_{DateTime.Now.ToString("yyyy-MM-dd")}";
		string _FileNameInteractionLog = $"Interaction_{DateTime.Now.ToString("yyyy-MM-dd")}";

		private ConcurrentQueue<HLogEvento> _qEventosLocal = new();
		private ConcurrentQueue<HLogEvento> _qEventosServer = new();
		public void Flush()
		{
			if (_initialized)
			{
				// The handlers ignore their arguments, so null is passed. Each call is guarded
				// separately so a failing file write does not stop the server send.
				try { Registrar(null, null); } catch (Exception) { }
				try { RegistrarServer(null, null); } catch (Exception) { }
			}
		}

		public void Dispose()
		{
            try
            {
                if (_timerLocal != null)
                {
                    _timerLocal.Stop();
                    _timerLocal.Dispose();
                }
            }
            catch (Exception) { }
            try
            {
                if (_timerServer != null)
                {
                    _timerServer.Stop();
                    _timerServer.Dispose();
                }
            }
            catch (Exception) { }
		}
		public void Init(Central central, IFormFactor formFactor)
		{
			_central = central;
			_initialized = true;
			_formFactor = formFactor;
			if (_formFactor.IsPCCapable())
			{
				_isLocalCapable = true;
				_timerLocal = new System.Timers.Timer();
				// System.Timers.Timer raises Elapsed repeatedly on thread-pool threads.
				_timerLocal.Elapsed += Registrar;
				_timerLocal.Interval = 10000; //10 segundos
				_timerLocal.Start();
			}
			_timerServer = new System.Timers.Timer();
			_timerServer.Elapsed += RegistrarServer;
			_timerServer.Interval = 30000; //30 segundos
			_timerServer.Start();
		}
		private void Registrar(object? sender, ElapsedEventArgs e)
		{
			// Gated on Central._isPCCapable rather than the form factor. The ClientLog folder must
			// already exist.
			if (_central != null && _central._isPCCapable)
			{
				HLogEvento evento;
				var eventos = new List<HLogEvento>();
				while (_qEventosLocal.TryDequeue(out evento))
				{
					eventos.Add(evento);
				}
				if (eventos.Count > 0)
				{

					// The file name uses the current date, so events drained after midnight go to
					// the next day's file.
					File.AppendAllLines(
						$@"{_central._paths[IPrincipal.GlobalPaths.ClientLog]}\Log_{DateTime.Now.ToString("yyyy-MM-dd")}.txt",
						eventos.Select(s => s.ToString()));
				}
			}
		}
		private void RegistrarServer(object? sender, ElapsedEventArgs e)
		{
			if (_central != null)
			{
				HLogEvento evento;
				var eventos = new List<HLogEvento>();
				while (_qEventosServer.TryDequeue(out evento))
				{
					eventos.Add(evento);
				}
				if (eventos.Count > 0)
				{
					_central.EnviarLogs(eventos);
				}
			}
		}

		/// <summary>
		/// Non-PC devices never fill the local queue. Every event goes to the server queue.
		/// </summary>
		public void Log(HLogEvento evento)
		{
			if (_central._isPCCapable)
				_qEventosLocal.Enqueue(evento);
			_qEventosServer.Enqueue(evento);
		}
	}
}
