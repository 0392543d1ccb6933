/*
 * Part of the MongoDB stand-in: matches documents against a query filter, sorts, projects and
 * applies update operators, for the operators that the driver renders from this library's calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace Servers
{
    public static class MongoQuery
    {
        public static bool Matches(BsonDocument document, BsonDocument filter)
        {
            return filter.All(element => element.Name switch
            {
                "$and" => element.Value.AsBsonArray.All(part => Matches(document, part.AsBsonDocument)),
                "$or" => element.Value.AsBsonArray.Any(part => Matches(document, part.AsBsonDocument)),
                _ => IsOperators(element.Value)
                    ? element.Value.AsBsonDocument.All(condition => Matches(Get(document, element.Name), condition.Name, condition.Value))
                    : Equal(Get(document, element.Name), element.Value)
            });
        }

        public static bool IsOperators(BsonValue value)
        {
            return value is BsonDocument document && document.ElementCount > 0 && document.GetElement(0).Name.StartsWith("$");
        }

        public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort)
        {
            var comparer = Comparer<BsonDocument>.Create((left, right) => sort
                .Select(key => key.Value.ToInt32() * (Get(left, key.Name) ?? BsonNull.Value).CompareTo(Get(right, key.Name) ?? BsonNull.Value))
                .FirstOrDefault(order => order != 0));
            return documents.OrderBy(document => document, comparer);
        }

        /// <summary>
        /// Keeps the fields set to true, with _id unless it is set to false, or drops the fields
        /// set to false.
        /// </summary>
        public static BsonDocument Project(BsonDocument document, BsonDocument projection)
        {
            if (projection.ElementCount == 0)
            {
                return document;
            }
            var including = projection.Any(field => field.Name != "_id" && field.Value.ToBoolean());
            return new BsonDocument(document.Where(field => projection.GetValue(field.Name, !including || field.Name == "_id").ToBoolean()));
        }

        public static void Update(BsonDocument document, BsonDocument update, bool inserting)
        {
            foreach (var operation in update)
            {
                foreach (var field in operation.Value.AsBsonDocument)
                {
                    switch (operation.Name)
                    {
                        case "$set":
                            // A dotted name becomes one top-level field with the dots in its name,
                            // unlike MongoDB, which sets the field inside embedded documents.
                            document[field.Name] = field.Value;
                            break;
                        case "$setOnInsert":
                            if (inserting)
                            {
                                document[field.Name] = field.Value;
                            }
                            break;
                        case "$inc":
                            document[field.Name] = document.TryGetValue(field.Name, out var value) ? Add(value, field.Value) : field.Value;
                            break;
                        default:
                            // MongoDB also supports operators such as $unset and $push, which
                            // throw here.
                            throw new NotSupportedException("unsupported update operator " + operation.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Null when the path is missing; a dotted path reads into embedded documents.
        /// </summary>
        private static BsonValue Get(BsonDocument document, string path)
        {
            BsonValue value = document;
            foreach (var name in path.Split('.'))
            {
                // A dotted path stops at an array and gives null, unlike MongoDB, which reads the
                // named field in each array element.
                value = value is BsonDocument embedded && embedded.TryGetValue(name, out var inner) ? inner : null;
            }
            return value;
        }

        private static bool Matches(BsonValue value, string operation, BsonValue argument)
        {
            return operation switch
            {
                "$eq" => Equal(value, argument),
                "$ne" => !Equal(value, argument),
                "$in" => argument.AsBsonArray.Any(item => Equal(value, item)),
                "$nin" => !argument.AsBsonArray.Any(item => Equal(value, item)),
                "$gt" => Order(value, argument) > 0,
                "$gte" => Order(value, argument) >= 0,
                "$lt" => Order(value, argument) < 0,
                "$lte" => Order(value, argument) <= 0,
                "$exists" => (value != null) == argument.ToBoolean(),
                _ => throw new NotSupportedException("unsupported query operator " + operation)
            };
        }

        /// <summary>
        /// A missing field equals null; numbers of different types compare by value.
        /// </summary>
        private static bool Equal(BsonValue value, BsonValue argument)
        {
            // The whole value is compared, so a filter on an array field matches only an equal
            // array, unlike MongoDB, which also matches when any element equals the argument.
            return (value ?? BsonNull.Value).CompareTo(argument) == 0;
        }

        /// <summary>
        /// Null when the two are not of one kind, so that no range operator matches across types.
        /// </summary>
        private static int? Order(BsonValue value, BsonValue argument)
        {
            if (value == null || !(value.IsNumeric && argument.IsNumeric) && value.BsonType != argument.BsonType)
            {
                return null;
            }
            return value.CompareTo(argument);
        }

        private static BsonValue Add(BsonValue value, BsonValue increment)
        {
            if (value.IsDouble || increment.IsDouble)
            {
                return value.ToDouble() + increment.ToDouble();
            }
            return value.IsInt64 || increment.IsInt64 ? (BsonValue)(value.ToInt64() + increment.ToInt64()) : value.ToInt32() + increment.ToInt32();
        }
    }
}
