/*
 * WCF data contract for a span of time given by its start and end.
 */
using System;
using System.Runtime.Serialization;

namespace Jalbeno.WCF.Common.Contracts.DataContracts
{
    [DataContract]
    public class Period
    {
        [DataMember]
        public DateTime Start { get; set; }
        [DataMember]
        public DateTime End { get; set; }
    }
}
