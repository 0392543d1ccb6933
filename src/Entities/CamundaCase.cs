/*
 * Record for one process case in the document database, adding process definition, state, timing,
 * business key and tenant data to the BaseEntity fields.
 */
using DorleTor.Infrastructures.Entities;
using System;

namespace DorleTor.Camunda.Infrastructures.Entities
{
    /// <summary>
    /// Stored fields not declared here are skipped on load instead of failing deserialization.
    /// </summary>
    [MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
    public class CamundaCase : BaseEntity
    {
        public string RefCode { get; set; }
        public string EventType { get; set; }
        public string ProcessDefCode { get; set; }
        public DateTime StartTime { get; set; }
        public string State { get; set; }
        public DateTime EndTime { get; set; }
        public string BusinessKey { get; set; }
        public int ProcessDefVersion { get; set; }
        public string TenantCode { get; set; }
        public string Group  { get; set; }
        public string Owner  { get; set; }
    }
}
