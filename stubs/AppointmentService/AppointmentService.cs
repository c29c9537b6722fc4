// Stand-in for the appointment and authentication WCF services: serves the contracts in
// Jalbeno.WCF.AppointmentService.Contracts from an XML data file of users, departments, persons and
// their duties, read anew on each call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using Jalbeno.WCF.AppointmentService.Contracts.DataContracts;
using Jalbeno.WCF.AppointmentService.Contracts.ServiceContracts;
using Jalbeno.WCF.AuthenticationService.Contracts.DataContracts;
using Jalbeno.WCF.AuthenticationService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace AppointmentServiceStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AppointmentService : IAppointmentService, IAuthenticationService
    {
        private readonly string dataFile;
        private readonly HashSet<string> issuedAuthorizations = new HashSet<string>();

        public AppointmentService(string dataFile)
        {
            this.dataFile = dataFile;
        }

        public JsonWebToken Authenticate(string userName, string password)
        {
            if (!XDocument.Load(dataFile).Root.Elements("User")
                .Any(u => (string)u.Attribute("Name") == userName && (string)u.Attribute("Password") == password))
            {
                return null;
            }
            var token = new JsonWebToken { AccessToken = Guid.NewGuid().ToString("N") };
            issuedAuthorizations.Add("Bearer " + token.AccessToken);
            return token;
        }

        public DepartmentAppointmentData GetDepartmentAppointmentData(int[] departmentIds, Period period, AppointmentFormatSettings formatSettings, string emailDomain)
        {
            var request = (HttpRequestMessageProperty)OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name];
            var authorization = request.Headers[HttpRequestHeader.Authorization];
            if (authorization != null && !issuedAuthorizations.Contains(authorization))
            {
                throw new FaultException("The access token was not issued by this service.");
            }
            var appointments = new Dictionary<Person, List<AppointmentData>>();
            foreach (var department in XDocument.Load(dataFile).Root.Elements("Department").Where(d => departmentIds.Contains((int)d.Attribute("Id"))))
            {
                foreach (var person in department.Elements("Person"))
                {
                    var emailAddress = (string)person.Attribute("EmailAddress");
                    var key = new Person
                    {
                        FirstName = (string)person.Attribute("FirstName"),
                        LastName = (string)person.Attribute("LastName"),
                        EmailAddress = string.IsNullOrEmpty(emailAddress) || emailAddress.Contains("@") ? emailAddress : emailAddress + "@" + emailDomain,
                    };
                    appointments.Add(key, person.Elements("Duty")
                        .Select(duty => ToAppointmentData(duty, (string)department.Attribute("Name"), formatSettings))
                        .Where(a => a.Start < period.End && a.End > period.Start)
                        .ToList());
                }
            }
            return new DepartmentAppointmentData { Appointments = appointments };
        }

        private static AppointmentData ToAppointmentData(XElement duty, string departmentName, AppointmentFormatSettings formatSettings)
        {
            var day = DateTime.Today.AddDays((int)duty.Attribute("DayOffset"));
            var isAllDay = (bool?)duty.Attribute("AllDay") ?? false;
            var title = (string)duty.Attribute("Title");
            return new AppointmentData
            {
                Id = (string)duty.Attribute("Id"),
                Start = isAllDay ? day : day + TimeSpan.Parse((string)duty.Attribute("Start")),
                End = isAllDay ? day.AddDays(1) : day + TimeSpan.Parse((string)duty.Attribute("End")),
                Subject = string.Format(formatSettings.SubjectFormat, title, departmentName),
                Body = string.Format(formatSettings.BodyFormat, title, departmentName),
                IsAllDay = isAllDay,
            };
        }
    }
}
