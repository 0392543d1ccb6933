/*
 * Fields that every stored record shares: identity, code, naming, audit dates and a deleted flag.
 */
using System;
using MongoDB.Bson;

namespace DorleTor.Infrastructures.Entities
{
    public class BaseEntity
    {
        public ObjectId Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastModified { get; set; }
        public bool IsDeleted { get; set; }
    }
}
