/*
 * Record for one user task in the document database. Besides the BaseEntity fields it links to its
 * process instance and definition, and keeps activity, timing, assignee, group and owner.
 */
using DorleTor.Camunda.Infrastructures.Enums;
using DorleTor.Infrastructures.Entities;
using System;

namespace DorleTor.Camunda.Infrastructures.Entities
{
    /// <summary>
    /// Stored fields not declared here are skipped on load instead of causing an error.
    /// </summary>
    [MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
    public class CamundaTask : BaseEntity
    {
        public string ActivityCode { get; set; }
        /// <summary>
        /// Typed by the ActivityInstanceState enum, unlike the case record, which keeps its State
        /// as a string.
        /// </summary>
        public ActivityInstanceState State { get; set; }
        public string EventType { get; set; }
        public string ProcessDefCode { get; set; }
        public string RefCode { get; set; }
        public string ProcessInstanceCode { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string TenantCode { get; set; }
        public string ProcessDesc { get; set; }
        public string ActivityDesc { get; set; }
        public string TaskCode { get; set; }
        public string Assignee { get; set; }
        public string Group { get; set; }
        public string Owner { get; set; }
    }
}
