/*
 * Runs one synchronisation pass: after Configure has stored the settings, Execute reads the
 * appointment service connection data from the run's data map, computes a date period and a
 * department list, fetches those departments' appointments over WCF and hands them to an Exchange
 * synchronizer. The run stops early, with a log entry, when no service address or department list
 * is set or when no appointments come back. Configure must be called before Execute, because
 * Execute reads the stored settings without a null check.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Jalbeno.Framework.ExchangeWebService.Authentication;
using Jalbeno.Framework.Extensions;
using Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob.Properties;
using Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob.Settings;
using Jalbeno.JobAgent.Jobs;
using Jalbeno.WCF.AppointmentService.Contracts.DataContracts;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob
{
	public partial class ExchangeCalendarSynchronisationJob : IAgentJob, IConfigurable<object>
	{
		private readonly ILog m_logger = LogManager.GetLogger(typeof (ExchangeCalendarSynchronisationJob));
		/// <summary>
		/// Set by Configure and null until then.
		/// </summary>
		private ExchangeCalendarSynchronisationJobSettings m_jobConfiguration;

		public string Id => "jalbeno.agentjobs.exchangesynchronisation";

		public string SettingsType => "Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob.Settings.ExchangeCalendarSynchronisationJobSettings, ZenbeTec.ExchangeCalendarSynchronisationJob.Settings";

		public bool DisallowConcurrentExecution => true;

		public string GetName(CultureInfo cultureInfo)
		{
			// ResourceManager.GetString looks up the string for the given culture, falls back
			// through parent cultures, and returns null if the key is absent.
			return Resources.ResourceManager.GetString("ExchangeCalendarSynchronisationJob_Name", cultureInfo);
		}

		public string GetDescription(CultureInfo cultureInfo)
		{
			return Resources.ResourceManager.GetString("ExchangeCalendarSynchronisationJob_Description", cultureInfo);
		}

		public void Execute(IAgentJobExecutionContext executionContext)
		{
			var appointmentServiceConnectionData = new AppointmentServiceConnectionData(executionContext.DataMap);
			// An empty or missing address ends the run with only a warning. An empty user name
			// below is only logged, and it means no access token is requested later.
			if (String.IsNullOrEmpty(appointmentServiceConnectionData.Address))
			{
				m_logger.Warn("AppointmentServiceAddress not configured.");
				return;
			}
			m_logger.Debug("AppointmentServiceAddress = " + appointmentServiceConnectionData.Address);
			if(String.IsNullOrEmpty(appointmentServiceConnectionData.UserName))
			{
				m_logger.Warn("AppointmentServiceUserName not configured. Authentication is skipped.");
			}
			else
			{
				m_logger.Debug("AppointmentServiceUserName = " + appointmentServiceConnectionData.UserName);
			}
			var emailDomain = m_jobConfiguration.EmailDomain;
			var formatSettings = new AppointmentFormatSettings
			                     	{
			                     		BodyFormat = m_jobConfiguration.BodyFormat,
			                     		SubjectFormat = m_jobConfiguration.SubjectFormat,
			                     	};
			// The period starts SynchronisationRangeStart days from today's midnight and spans
			// SynchronisationRangeLength days inclusive. With -7 and 30, Start is today minus 7
			// and End is today plus 22, both at 00:00. A length of 1 makes End equal Start.
			var period = new Period
			                     	{
			                     		Start = DateTime.Today.AddDays(m_jobConfiguration.SynchronisationRangeStart),
			                     	};
			period.End = period.Start.AddDays(m_jobConfiguration.SynchronisationRangeLength - 1);

			int[] departmentIds;
			// A comma-separated run setting overrides the configured list, so "3,5" gives {3, 5}.
			// Any piece that int.Parse cannot read, such as the empty piece in "3,,5", throws
			// FormatException and aborts the run.
			var departmentIdsFromExecutionContext = (string)executionContext.DataMap.GetOrDefault("RunSettings.DepartmentIds");
			if(!string.IsNullOrEmpty(departmentIdsFromExecutionContext))
			{
				departmentIds = departmentIdsFromExecutionContext.Split(',').Select(int.Parse).ToArray();
			}
			else
			{
				departmentIds = m_jobConfiguration.DepartmentIds;
			}
			// Only a null list stops the run here.
			if (departmentIds == null)
			{
				m_logger.Warn("No departments specified.");
				return;
			}


			m_logger.Info("Connecting to Service at " + appointmentServiceConnectionData.Address + " ...");
			var appointmentRepository = new WcfAppointmentRepository(appointmentServiceConnectionData);
			m_logger.Info("Fetching GetDepartment Appointment Data ...");
			m_logger.Debug(String.Format("Period = {0:d} - {1:d}", period.Start, period.End));
			m_logger.Debug("Departments = " + String.Join(", ", departmentIds));
			var departmentAppointmentData = appointmentRepository.GetDepartmentAppointmentData(departmentIds, period, formatSettings, emailDomain);
			// When the service returns no appointments, nothing is sent to Exchange, so existing
			// calendar entries are neither changed nor deleted in that case.
			if (departmentAppointmentData.Appointments.Count == 0)
			{
				m_logger.Info("Department Appointment Data is empty.");
				return;
			}
			m_logger.Info("Building Exchange Connection Data...");
			var exchangeConnectionData = GetExchangeConnectionData(executionContext.DataMap);
			
			m_logger.Info(String.Format("Connecting to Exchange Server at {0} ...", exchangeConnectionData.ServiceUrl));
			var exchangeSynchronizer = new ExchangeCalendarSynchronizer(exchangeConnectionData);
			m_logger.Info("Configuring Tracing ...");
			// ExchangeTraceEnabled must be present in the data map and must parse as "true" or
			// "false" (case is ignored); otherwise this line throws.
			var exchangeTraceEnabled = Boolean.Parse((string) executionContext.DataMap["ExchangeTraceEnabled"]);
			m_logger.Debug(String.Format("ExchangeTraceEnabled = {0}", exchangeTraceEnabled));
			if (exchangeTraceEnabled)
			{
				exchangeSynchronizer.TraceEnabled = true;
				// ExchangeTraceFlags is read only when tracing is on. Enum.Parse accepts one flag
				// name or a comma-separated list such as "EwsRequest, EwsResponse", and throws on
				// unknown names.
				exchangeSynchronizer.TraceFlags =
					(Microsoft.Exchange.WebServices.Data.TraceFlags)
					Enum.Parse(typeof (Microsoft.Exchange.WebServices.Data.TraceFlags),
					           (string) executionContext.DataMap["ExchangeTraceFlags"]);

				m_logger.Debug(String.Format("ExchangeTraceFlags = {0:G}", exchangeSynchronizer.TraceFlags));
			}

			m_logger.Info("Updating appointments ...");
			// The trace settings must be assigned before this call, because the synchronizer
			// applies them to the service object it creates inside UpdateAppointments.
			exchangeSynchronizer.UpdateAppointments(departmentAppointmentData, period, m_jobConfiguration.CalendarName);
		}

		public void Configure(object configuration)
		{
			// A direct cast: a settings object of another type throws InvalidCastException here,
			// while null is stored and then fails later in Execute.
			m_jobConfiguration = (ExchangeCalendarSynchronisationJobSettings) configuration;
		}
	}
}
