/*
 * Mirrors each person's appointment list into that person's Exchange calendar through Exchange Web
 * Services impersonation. UpdateAppointments connects once, then for each person binds the default
 * calendar or a named subfolder, loads the items in the period and matches them to the incoming
 * data by a tag stored in a custom extended property. Tagged items found in the data are
 * overwritten, tagged items missing from it are hard-deleted, and data left unmatched is created
 * as new tagged items. Items without the tag are never touched, and a failure for one person is
 * logged before the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Common.Logging;
using Jalbeno.Framework.Annotations;
using Microsoft.Exchange.WebServices.Data;
using Jalbeno.WCF.AppointmentService.Contracts.DataContracts;
using Jalbeno.WCF.Common.Contracts.DataContracts;

using Jalbeno.Framework.ExchangeWebService.Authentication;


namespace Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob
{
	public class ExchangeCalendarSynchronizer
	{
		private static readonly Guid JalbenoIdPropertySetId = new Guid("{FD1C0F9F-9B12-42A6-8591-3A98241CC4FD}");
		/// <summary>
		/// Named string property that stores the source Id on every appointment this class creates.
		/// It is how later runs recognise their own items.
		/// </summary>
		private static readonly ExtendedPropertyDefinition JalbenoIdExtendedPropertyDefinition = new ExtendedPropertyDefinition(JalbenoIdPropertySetId, "JalbenoId", MapiPropertyType.String);
		
		private readonly IExchangeConnectionData m_connectionData;
		private readonly ILog m_logger = LogManager.GetLogger(typeof (ExchangeCalendarSynchronizer));

		/// <summary>
		/// The connection data is only stored here; the connection is made in UpdateAppointments.
		/// </summary>
		public ExchangeCalendarSynchronizer(IExchangeConnectionData connectionData)
		{
			m_connectionData = connectionData;
		}

		/// <summary>
		/// Read only inside UpdateAppointments, so it must be set before that call to take effect.
		/// </summary>
		public bool TraceEnabled { get; set; }

		public TraceFlags TraceFlags { get; set; }

		public void UpdateAppointments([NotNull] DepartmentAppointmentData departmentAppointmentData, [NotNull] Period period, string calendarName)
		{
			if (departmentAppointmentData == null) throw new ArgumentNullException("departmentAppointmentData");
			if (period == null) throw new ArgumentNullException("period");
			// One service object serves every person; only its impersonated user is changed on
			// each iteration.
			var service = Service.ConnectToService(m_connectionData);
			// ServicePointManager.ServerCertificateValidationCallback is process-wide static
			// state, so this replaces any earlier callback for all later HTTPS requests in the
			// process.
			ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
			if (TraceEnabled)
			{
				service.TraceEnabled = true;
				service.TraceFlags = TraceFlags;
			}
			foreach (var keyValuePair in departmentAppointmentData.Appointments)
			{
				// A person without an email address cannot be impersonated, so that person's
				// appointments are skipped entirely.
				if (String.IsNullOrEmpty(keyValuePair.Key.EmailAddress))
				{
					m_logger.Warn("Skipping " + keyValuePair.Key.FirstName + " " + keyValuePair.Key.LastName + " because email address is missing.");
					continue;
				}
				try
				{
					string emailAddress = keyValuePair.Key.EmailAddress;
					m_logger.Info("Impersonate as " + keyValuePair.Key.FirstName + " " + keyValuePair.Key.LastName + " with email address " + emailAddress + " ...");
					service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, emailAddress);
					// Binds that mailbox's default Calendar folder. It is used directly, or as the
					// parent that is searched for a named calendar.
					var root = CalendarFolder.Bind(service, new FolderId(WellKnownFolderName.Calendar, emailAddress));
                    CalendarFolder calendar = null;
                    if (String.IsNullOrEmpty(calendarName))
					{
					    m_logger.Info("No calendar name provided, using default calendar...");
					    calendar = root;
					}
					else
					{
                        m_logger.Info("Searching for calendar folder " + calendarName + " ...");
				        // Only the first 100 direct child folders are searched, and the name must
				        // match exactly (case-sensitive). If several folders share the name, the
				        // first one wins. If none matches, a new folder is created.
				        var folderView = new FolderView(100);
				        foreach (var folder in root.FindFolders(folderView).OfType<CalendarFolder>())
				        {
				            if (folder.DisplayName == calendarName)
				            {
				                calendar = folder;
				                break;
				            }
				        }
				        if (calendar == null)
				        {
				            m_logger.Info("Creating folder " + calendarName + " ...");
				            calendar = new CalendarFolder(service) { DisplayName = calendarName };
				            // The new folder is saved as a child of the default calendar, so the
				            // next run finds it in the search above.
				            calendar.Save(root.Id);
				        }
					}

                    // This dictionary is built fresh for each person and serves as the set still
                    // to be written. Duplicate Ids make ToDictionary throw ArgumentException,
                    // which the catch below logs, skipping that person.
                    var dictionaryDepartmentAppointmentData =
						keyValuePair.Value.ToDictionary(a => a.Id);
					// The property set adds the tag property to the first-class properties, so
					// every returned appointment carries it when it was stamped.
					var calendarView = new CalendarView(period.Start, period.End) { PropertySet = new PropertySet(BasePropertySet.FirstClassProperties, JalbenoIdExtendedPropertyDefinition) };
					m_logger.Info(String.Format("Searching for appointments between {0:d} and {1:d} ...", period.Start, period.End));
					var findAppointments = calendar.FindAppointments(calendarView);
					m_logger.Info(String.Format("{0} appointments found...", findAppointments.TotalCount));
					foreach (var appointment in findAppointments)
					{
						// An appointment without the tag yields null here and is left alone.
						var id = (string) appointment.ExtendedProperties.FirstOrDefault(ep => ep.PropertyDefinition.Id == JalbenoIdExtendedPropertyDefinition.Id)?.Value;
						if (String.IsNullOrEmpty(id))
						{
							m_logger.Debug("Appointment has no JalbenoId and is skipped");
							continue;
						}
						m_logger.Debug("JalbenoId = " + id);
						if (!dictionaryDepartmentAppointmentData.ContainsKey(id))
						{
							m_logger.Debug("Appointment is not found in the duties data and will be deleted");
							// HardDelete removes the item permanently, without moving it to
							// Deleted Items. A second calendar item with an Id already handled in
							// this loop is no longer in the dictionary, so it is also deleted.
							appointment.Delete(DeleteMode.HardDelete);
							continue;
						}
						m_logger.Debug("Appointment is updating...");
						var appointmentData = dictionaryDepartmentAppointmentData[id];
						UpdateAppointmentsData(appointment, appointmentData);
						// AlwaysOverwrite replaces any changes made on the server. SendToNone
						// updates the item without notifying attendees.
						appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
						// Removing the entry keeps it out of the creation loop below. Example:
						// data has A, B and C, and the calendar holds tagged A and D plus untagged
						// X; A is updated, D is deleted, X is ignored, and B and C are created.
						dictionaryDepartmentAppointmentData.Remove(id);
					}
					m_logger.Info(String.Format("Adding {0} appointments ...", dictionaryDepartmentAppointmentData.Count));
					foreach (var appointmentData in dictionaryDepartmentAppointmentData.Values)
					{
						m_logger.Debug("Adding appointment...");
						var appointment = new Appointment(service);
						UpdateAppointmentsData(appointment, appointmentData);
						// Stamping the source Id lets the next run match this item instead of
						// creating a duplicate.
						appointment.SetExtendedProperty(JalbenoIdExtendedPropertyDefinition, appointmentData.Id);
						appointment.Save(calendar.Id, SendInvitationsMode.SendToNone);
					}
				}
				catch (Exception exception)
				{
					m_logger.Error("Synchronizing appointments for " + keyValuePair.Key.EmailAddress + " failed.", exception);
				}
			}
		}

		/// <summary>
		/// Shared by the update and create paths. StartTimeZone is set to the host machine's local
		/// zone, so Start is interpreted in the job host's time zone, and reminders are always
		/// switched off.
		/// </summary>
		private static void UpdateAppointmentsData([NotNull] Appointment appointment, [NotNull] AppointmentData appointmentData)
		{
			appointment.Start = appointmentData.Start;
			appointment.StartTimeZone = TimeZoneInfo.Local;
			appointment.End = appointmentData.End;
			appointment.Subject = appointmentData.Subject;
			appointment.Body = appointmentData.Body;
			appointment.IsAllDayEvent = appointmentData.IsAllDay;
			appointment.IsReminderSet = false;
		}

		/// <summary>
		/// Returns true only when validation reported no SSL policy errors. Every other branch
		/// returns false, so self-signed or otherwise faulty certificates are refused.
		/// </summary>
		private static bool CertificateValidationCallBack(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// If the certificate is a valid, signed certificate, return true.
			if (sslPolicyErrors == SslPolicyErrors.None)
				return true;

			// If there are errors in the certificate chain, look at each error to determine the cause.
			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
			{
				if (chain != null && chain.ChainStatus != null)
				{
					foreach (var status in chain.ChainStatus)
					{
						// A self-signed certificate is recognised by Subject and Issuer being
						// equal.
						if ((certificate.Subject == certificate.Issuer) &&
							(status.Status == X509ChainStatusFlags.UntrustedRoot))
						{
							// Self-signed certificates with an untrusted root are checked no further; they are refused below.
							continue;
						}
						if (status.Status != X509ChainStatusFlags.NoError)
						{
							// If there are any other errors in the certificate chain, the certificate is invalid,
							// so the method returns false.
							return false;
						}
					}
				}
				// When processing reaches this line, the only errors in the certificate chain are 
				// untrusted root errors for self-signed certificates, or the chain has no status at all.
				// Anyone can make such a certificate, so the method returns false.
				return false;
			}
			// In all other cases, return false.
			return false;
		}
	}
}
