/*
 * Wraps a stored user task with a typed reference to the business document of type T. The task's
 * values are copied into a new CamundaTask-derived object, so the wrapper can be used anywhere a
 * task is expected.
 */
using DorleTor.Camunda.Infrastructures.Entities;
using DorleTor.Infrastructures.Entities;

namespace DorleTor.Camunda.Infrastructures.Models
{
    public class RefCamundaTask<T> : CamundaTask where T : BaseEntity
    {
        /// <summary>
        /// task must not be null, because every property is read from it immediately. reference is
        /// stored without checks, so passing null gives a wrapper whose Reference is null.
        /// </summary>
        public RefCamundaTask(CamundaTask task, Reference<T> reference)
        {
            Id = task.Id;
            Code = task.Code;
            Name = task.Name;
            Description = task.Description;
            CreatedBy = task.CreatedBy;
            CreatedDate = task.CreatedDate;
            LastModified = task.LastModified;
            IsDeleted = task.IsDeleted;
            ActivityCode = task.ActivityCode;
            State = task.State;
            EventType = task.EventType;
            ProcessDefCode = task.ProcessDefCode;
            RefCode = task.RefCode;
            ProcessInstanceCode = task.ProcessInstanceCode;
            StartTime = task.StartTime;
            EndTime = task.EndTime;
            TenantCode = task.TenantCode;
            ProcessDesc = task.ProcessDesc;
            ActivityDesc = task.ActivityDesc;
            TaskCode = task.TaskCode;
            Assignee = task.Assignee;
            Reference = reference;
            Group = task.Group;
            Owner = task.Owner;
        }

        /// <summary>
        /// Settable, so the linked reference can be replaced after construction without touching
        /// the copied task fields.
        /// </summary>
        public Reference<T> Reference { get; set; }
    }
}
