/*
 * Holds the service's result as appointments grouped by Person, each key holding its list. The
 * serializer sends the dictionary as key-value entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.AppointmentService.Contracts.DataContracts
{
    [DataContract]
    public class DepartmentAppointmentData
    {
        [DataMember]
        public Dictionary<Person, List<AppointmentData>> Appointments { get; set; }
    }
}
