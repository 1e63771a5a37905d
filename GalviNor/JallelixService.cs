/*
 * Runs as a Windows service that loads configuration, builds one connector and starts background
 * polling loops on a shared cancellation token. The export loop checks the clock every second and
 * exports reports on the configured days and time. The import loop, started only when automatic
 * order import is on, pulls orders and ASKs at a fixed interval. Both loops check the licence
 * before each run and log errors without stopping.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using JALLELIX.Connector;
using JALLELIX.Common;
using JALLELIX.Common.Helpers;
using JALLELIX.Common.LicenceValid;

namespace GalviNor
{
	public class JallelixService : ServiceBase
	{
		private CancellationTokenSource _cancellationTokenSource;
		private Task _exportTask, _importTask;
		private JallelixConnectorService _connector;
		private IContainer components;

		public JallelixService()
		{
			InitializeComponent();
		}

		protected override void OnStart(string[] args)
		{
			try
			{
				// 1) Wczytaj konfigurację
				JallelixConf.LoadFromFile();
				// 2) Twórz nawiązanie Connector’a
				_connector = new JallelixConnectorService(JallelixConf.Configuration.ConnectorVersion);

				// 3) Uruchom pętle eksportu i importu
				_cancellationTokenSource = new CancellationTokenSource();
				var token = _cancellationTokenSource.Token;

				// Both loops share one token, so a single Cancel in OnStop ends both; when the
				// import flag is off, _importTask stays null and OnStop skips it.
				_exportTask = Task.Run(() => RunExportLoopAsync(token), token);
				if(JallelixConf.Configuration.IsAutomatOrdersImport)
				_importTask = Task.Run(() => RunImportLoopAsync(token), token);

				// 4) Logowanie
				JallelixLogger.Info("Usługa RALSAVEL Jallelix została uruchomiona.");
			}
			catch (Exception ex)
			{
				JallelixLogger.Error("Błąd w OnStart – nie można uruchomić usługi", ex);
				// Rethrowing lets the service host see the start as failed rather than keep
				// running without a connector.
				throw;
			}
		}

		protected override void OnStop()
		{
			try
			{
				// 1) Powiadom Taski o zakończeniu
				if (_cancellationTokenSource != null)
					_cancellationTokenSource.Cancel();

				// 2) Poczekaj do 5s lub do zakończenia
				if (_exportTask != null)
					_exportTask.Wait(TimeSpan.FromSeconds(5));
				// Each wait is capped at five seconds, so OnStop returns even while an export or
				// import call is still running.
				if (_importTask != null)
					_importTask.Wait(TimeSpan.FromSeconds(5));

				// 3) Logowanie
				JallelixLogger.Info("Usługa RALSAVEL Jallelix została zatrzymana.");
			}
			catch (AggregateException ae)
			{
				foreach (var e in ae.InnerExceptions)
				{
					JallelixLogger.Error("Błąd podczas zatrzymywania usługi", e);
				}
			}
			catch (Exception ex)
			{
				JallelixLogger.Error("Błąd ogólny w OnStop", ex);
			}
			finally
			{
				// 4) Ostateczny cleanup
				_connector = null;
			}
		}

		#region Pętle zadań

		private async Task RunExportLoopAsync(CancellationToken token)
		{
			DateTime lastExport = DateTime.MinValue;

			while (!token.IsCancellationRequested)
			{
				string validationMessage;
				if (JallelixConf.Configuration.IsAutomatReportsExport)
				{
					var now = DateTime.Now;

					// Polled once a second, this test matches about sixty times in the target
					// minute, and the more-than-one-minute gap since lastExport lets only the
					// first match export; e.g. an export at 08:30:00 sets lastExport, so checks
					// from 08:30:01 to 08:30:59 are skipped.
					if (
						JallelixConf.Configuration.ExportDays.Contains(now.DayOfWeek)
						&& now.Hour == JallelixConf.Configuration.ReportExportHour
						&& now.Minute == JallelixConf.Configuration.ReportExportMinute
						&& (now - lastExport).TotalMinutes > 1
					)
					{
						// Licencja
						if (!LicenceChecker.IsLicenceValid(out validationMessage))
						{
							JallelixLogger.Info($"Eksport zablokowany – licencja nieważna: {validationMessage}");
						}
						else
						{
							try
							{
								var dateRange = ExportRangeHelper.GetExportDateRange();
								JallelixLogger.Info($"Start automatic export (from {dateRange.Begin} to {dateRange.End})...");
								_connector.ExportSettings.DateFrom = dateRange.Begin;
								_connector.ExportSettings.DateTo = dateRange.End;
								_connector.Export();
								JallelixConf.Configuration.LastExportDate = now;
								JallelixConf.Configuration.SaveToFile();
								JallelixLogger.Trace("End automatic export");
							}
							catch (Exception ex)
							{
								JallelixLogger.Error("Błąd podczas automatycznego eksportu", ex);
							}

							// Set even when the export threw, so a failed export is not retried in
							// the same minute.
							lastExport = now;
						}
					}
				}

				try
				{
					await Task.Delay(1000, token);
				}
				catch (TaskCanceledException) { break; }
			}
		}

		private async Task RunImportLoopAsync(CancellationToken token)
		{
			// Read once before the loop, so a changed interval applies only when the loop is
			// started again; e.g. a value of 15 gives a 15-minute pause.
			TimeSpan interval = TimeSpan.FromMinutes(Convert.ToDouble(JallelixConf.Configuration.AutomatImportInterval));
			while (!token.IsCancellationRequested)
			{
				string validationMessage;

				if (!LicenceChecker.IsLicenceValid(out validationMessage))
				{
					JallelixLogger.Info($"Import zablokowany – licencja nieważna: {validationMessage}");
				}
				else
				{
					try
					{
						// The first pass runs at once, before any delay, and orders always go
						// before ASKs; an error in orders skips ASKs for that pass.
						_connector.ImportOrders();
						_connector.ImportASKs();
					}
					catch (Exception ex)
					{
						JallelixLogger.Error("Błąd podczas automatycznego importu", ex);
					}
				}

				try
				{
					await Task.Delay(interval, token);
				}
				catch (TaskCanceledException) { break; }
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ServiceName = "RALSAVEL Jallelix Service";
		}
	}
}
