/*
 * Settings the job is configured with; the example agent fills it from the settings file with
 * XmlSerializer, which needs the public setters and the parameterless constructor.
 */
namespace Jalbeno.JobAgent.ExchangeCalendarSynchronisationJob.Settings
{
	public class ExchangeCalendarSynchronisationJobSettings
	{
		public string EmailDomain { get; set; }

		public string BodyFormat { get; set; }

		public string SubjectFormat { get; set; }

		public string CalendarName { get; set; }

		public int SynchronisationRangeStart { get; set; }

		public int SynchronisationRangeLength { get; set; }

		public int[] DepartmentIds { get; set; }
	}
}
