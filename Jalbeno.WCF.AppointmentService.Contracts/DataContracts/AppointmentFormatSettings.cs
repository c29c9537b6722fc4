/*
 * Carries the subject and body format strings that a caller sends along with each appointment
 * query.
 */
using System.Runtime.Serialization;

namespace Jalbeno.WCF.AppointmentService.Contracts.DataContracts
{
    [DataContract]
    public class AppointmentFormatSettings
    {
        [DataMember]
        public string BodyFormat { get; set; }
        [DataMember]
        public string SubjectFormat { get; set; }
    }
}
