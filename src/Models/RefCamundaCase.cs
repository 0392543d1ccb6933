/*
 * Wraps a stored process case with a typed reference to a business document of type T, so a case
 * can be returned together with its linked document. The constructor copies the case's values one
 * by one into the new wrapper.
 */
using DorleTor.Camunda.Infrastructures.Entities;
using DorleTor.Infrastructures.Entities;

namespace DorleTor.Camunda.Infrastructures.Models
{
    public class RefCamundaCase<T> : CamundaCase where T : BaseEntity
    {
        public RefCamundaCase(CamundaCase @case, Reference<T> reference) 
        {
            Id = @case.Id;
            Code = @case.Code;
            Name = @case.Name;
            Description = @case.Description;
            CreatedBy = @case.CreatedBy;
            CreatedDate = @case.CreatedDate;
            LastModified = @case.LastModified;
            IsDeleted = @case.IsDeleted;
            RefCode = @case.RefCode;
            EventType = @case.EventType;
            ProcessDefCode = @case.ProcessDefCode;
            StartTime = @case.StartTime;
            State = @case.State;
            EndTime = @case.EndTime;
            BusinessKey = @case.BusinessKey;
            ProcessDefVersion = @case.ProcessDefVersion;
            TenantCode = @case.TenantCode;
            Group = @case.Group;
            Owner = @case.Owner;
            Reference = reference;
        }

        public Reference<T> Reference { get; set; }
    }
}
