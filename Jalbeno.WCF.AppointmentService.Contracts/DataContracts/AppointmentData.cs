/*
 * Carries one appointment over WCF as a data contract. All six properties are marked [DataMember],
 * so DataContractSerializer puts every one of them on the wire.
 */
using System;
using System.Runtime.Serialization;

namespace Jalbeno.WCF.AppointmentService.Contracts.DataContracts
{
    [DataContract]
    public class AppointmentData
    {
        [DataMember]
        public DateTime Start { get; set; }
        [DataMember]
        public DateTime End { get; set; }
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public string Body { get; set; }
        [DataMember]
        public bool IsAllDay { get; set; }
        [DataMember]
        public string Id { get; set; }
    }
}
