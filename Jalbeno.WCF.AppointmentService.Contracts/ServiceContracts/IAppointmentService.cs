/*
 * Declares the single WCF operation. Callers pass department ids, a Period, format settings and an
 * email domain, and get back appointments grouped per person.
 */
using System.ServiceModel;
using Jalbeno.WCF.AppointmentService.Contracts.DataContracts;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.AppointmentService.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface IAppointmentService
    {
        [OperationContract]
        DepartmentAppointmentData GetDepartmentAppointmentData(int[] departmentIds, Period period, AppointmentFormatSettings formatSettings, string emailDomain);
    }
}
