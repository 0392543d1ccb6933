/*
 * Serves a lending workflow's cases and user tasks, stored as CamundaCase and CamundaTask
 * documents, by pairing each one with the Reference<T> business document whose Code matches its
 * RefCode. The list methods first narrow the caller's filter with the process and task definition
 * keys that a derived class supplies, then count, fetch one page, and load every matching
 * reference in a single query. Writes take two routes: StartCase and Complete send variables to
 * the workflow engine over HTTP, while CreateRef and UpdateRef store business documents and record
 * a History entry for each update. GenerateCode gives every new reference and history row a code
 * from a per-day counter.
 */
using Camunda.Api.Client;
using Camunda.Api.Client.ProcessDefinition;
using Camunda.Api.Client.UserTask;
using DorleTor.Commons;
using DorleTor.Commons.Models;
using DorleTor.Camunda.Infrastructures.Contracts.Abstractions;
using DorleTor.Camunda.Infrastructures.Models;
using DorleTor.Camunda.Infrastructures.Entities;
using DorleTor.Camunda.Infrastructures.Serivces.Abstractions;
using DorleTor.Infrastructures.Contracts.Abstractions;
using DorleTor.Infrastructures.Entities;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System;
using System.Net.Http;
using System.Text;
using System.Linq;

namespace DorleTor.Camunda.Infrastructures.Serivces
{
    /// <summary>
    /// Generic over the business document type T, so each T gets its own reference and history
    /// repositories from the shared context.
    /// </summary>
    public class CamundaService<T> : ICamundaService<T>
        where T : BaseEntity
    {
        private readonly ICamundaContext _context;
        private readonly IContext _ref;
        private readonly IRepository<Reference<T>> _reference;
        private readonly IRepository<History> _history;
        private static readonly HttpMessageHandler _handler = new SocketsHttpHandler();
        /// <summary>
        /// Expression-bodied, so the setting is read again on every access rather than cached.
        /// </summary>
        private static string CAMUNDA_URL => AppSettings.Instance.Get("CAMUNDA_URL");

        public CamundaService(ICamundaContext context, IContext @ref)
        {
            _ref = @ref;
            _context = context;
            // Both repositories are resolved once per T here, and every later lookup and write
            // goes through them.
            _reference = @ref.ResolveReferenceRepository<T>();
            _history = @ref.ResolveHistoryRepository<T>();
        }

        /// <summary>
        /// An empty sequence means no restriction: the list methods add a ProcessDefCode clause
        /// only when this returns at least one key, so a derived class overrides it to limit
        /// results to its own processes.
        /// </summary>
        protected virtual IEnumerable<string> ProcessDefinitionKeys()
        {
            return new List<string>();
        }

        /// <summary>
        /// Same contract as ProcessDefinitionKeys, but the list methods check it against a task's
        /// ActivityCode.
        /// </summary>
        protected virtual IEnumerable<string> TaskDefinitionKeys()
        {
            return new List<string>();
        }

        /// <summary>
        /// Returns null when no case has this code; when the case exists but its reference does
        /// not, the case is still returned, paired with whatever the lookup gave.
        /// </summary>
        public async Task<RefCamundaCase<T>> GetCaseByCode(string code)
        {
            var entity = await _context.CamundaCaseRepository.GetSingleByExpression(x => x.Code == code);

            if(entity != null)
            {
                var @ref = await _reference.GetSingleByExpression(x => x.Code == entity.RefCode);
                return new RefCamundaCase<T>(entity, @ref);
            }

            return null;
        }

        public async Task<FetchResult<RefCamundaCase<T>>> GetCasePageByExpression(Expression<Func<CamundaCase, bool>> filter, int page, int quantity = 10, SortDefinition<CamundaCase> sort = null, ProjectionDefinition<CamundaCase> projection = null)
        {
            var process_keys = ProcessDefinitionKeys();
            if (process_keys.Any())
            {
                // Folded into the filter before counting, so Count and the page both cover only
                // the allowed processes.
                filter = filter.And(x => process_keys.Contains(x.ProcessDefCode));
            }

            // Count covers every match, not just this page, so callers can work out the number of
            // pages.
            var count = await _context.CamundaCaseRepository.Count(filter);
            // A quantity of zero or less falls back to 10, so quantity -5 fetches ten items.
            var entities = await _context.CamundaCaseRepository.GetPageByExpression(page, quantity > 0 ? quantity : 10, filter, sort, projection);
            // Loads the references for the whole page in one $in query on Code, instead of one
            // query per case.
            var refs = await _reference.GetByExpression(Builders<Reference<T>>.Filter.In(x => x.Code, entities.Select(entity => entity.RefCode).ToList()));

            return new FetchResult<RefCamundaCase<T>> 
            { 
                Count = count, 
                Models = entities.Select(entity =>
                {
                    var @ref = refs.FirstOrDefault(x => x.Code == entity.RefCode);
                    return new RefCamundaCase<T>(entity, @ref);
                }) 
            };
        }

        public async Task<IEnumerable<History>> GetHistoriesByRefCode(string code)
        {
            return await _history.GetByExpression(x => x.RefCode == code);
        }

        public async Task<FetchResult<RefCamundaCase<T>>> GetPendingCasePageByExpression(Expression<Func<CamundaCase, bool>> filter, int page, int quantity = 10, SortDefinition<CamundaCase> sort = null, ProjectionDefinition<CamundaCase> projection = null)
        {
            // A null filter becomes match-all, and then any case whose EventType is "end" is
            // excluded, which leaves only cases still open.
            filter = (filter ?? (x => true)).And(x => x.EventType != "end");

            var process_keys = ProcessDefinitionKeys();
            if (process_keys.Any())
            {
                filter = filter.And(x => process_keys.Contains(x.ProcessDefCode));
            }

            var count = await _context.CamundaCaseRepository.Count(filter);
            var entities = await _context.CamundaCaseRepository.GetPageByExpression(page, quantity > 0 ? quantity : 10, filter, sort, projection);
            var refs = await _reference.GetByExpression(Builders<Reference<T>>.Filter.In(x => x.Code, entities.Select(entity => entity.RefCode).ToList()));

            return new FetchResult<RefCamundaCase<T>>
            {
                Count = count,
                Models = entities.Select(entity =>
                {
                    var @ref = refs.FirstOrDefault(x => x.Code == entity.RefCode);
                    return new RefCamundaCase<T>(entity, @ref);
                })
            };
        }

        public async Task<FetchResult<RefCamundaTask<T>>> GetPendingTaskPageByExpression(Expression<Func<CamundaTask, bool>> filter, int page, int quantity = 10, SortDefinition<CamundaTask> sort = null, ProjectionDefinition<CamundaTask> projection = null)
        {
            // Same pending rule as for cases: tasks whose EventType is "end" are dropped.
            filter = (filter ?? (x => true)).And(x => x.EventType != "end");

            var task_keys = TaskDefinitionKeys();
            var process_keys = ProcessDefinitionKeys();
            // Task keys match ActivityCode and process keys match ProcessDefCode. When both lists
            // are non-empty, a task must satisfy both.
            if (task_keys.Any())
            {
                filter = filter.And(x => task_keys.Contains(x.ActivityCode));
            }
            if (process_keys.Any())
            {
                filter = filter.And(x => process_keys.Contains(x.ProcessDefCode));
            }

            var count = await _context.CamundaTaskRepository.Count(filter);
            var entities = await _context.CamundaTaskRepository.GetPageByExpression(page, quantity > 0 ? quantity : 10, filter, sort, projection);
            var refs = await _reference.GetByExpression(Builders<Reference<T>>.Filter.In(x => x.Code, entities.Select(entity => entity.RefCode).ToList()));

            return new FetchResult<RefCamundaTask<T>>
            {
                Count = count,
                Models = entities.Select(entity =>
                {
                    var @ref = refs.FirstOrDefault(x => x.Code == entity.RefCode);
                    return new RefCamundaTask<T>(entity, @ref);
                })
            };
        }

        public async Task<FetchResult<RefCamundaTask<T>>> GetTaskPageByExpression(Expression<Func<CamundaTask, bool>> filter, int page, int quantity = 10, SortDefinition<CamundaTask> sort = null, ProjectionDefinition<CamundaTask> projection = null)
        {
            // Unlike the pending variant, nothing is excluded here except what the definition keys
            // remove, so finished tasks are included.
            filter ??= (x => true);

            var task_keys = TaskDefinitionKeys();
            var process_keys = ProcessDefinitionKeys();
            if (task_keys.Any())
            {
                filter = filter.And(x => task_keys.Contains(x.ActivityCode));
            }
            if (process_keys.Any())
            {
                filter = filter.And(x => process_keys.Contains(x.ProcessDefCode));
            }

            var count = await _context.CamundaTaskRepository.Count(filter);
            var entities = await _context.CamundaTaskRepository.GetPageByExpression(page, quantity > 0 ? quantity : 10, filter, sort, projection);
            var refs = await _reference.GetByExpression(Builders<Reference<T>>.Filter.In(x => x.Code, entities.Select(entity => entity.RefCode).ToList()));

            return new FetchResult<RefCamundaTask<T>>
            {
                Count = count,
                Models = entities.Select(entity =>
                {
                    var @ref = refs.FirstOrDefault(x => x.Code == entity.RefCode);
                    return new RefCamundaTask<T>(entity, @ref);
                })
            };
        }

        public async Task<RefCamundaTask<T>> GetTaskByCode(string code)
        {
            var entity = await _context.CamundaTaskRepository.GetSingleByExpression(x => x.Code == code);
            if (entity != null)
            {
                var @ref = await _reference.GetSingleByExpression(x => x.Code == entity.RefCode);
                return new RefCamundaTask<T>(entity, @ref);
            }

            return null;
        }

        public async Task<IEnumerable<RefCamundaTask<T>>> GetTasksByCase(string code)
        {
            // Matches tasks on ProcessInstanceCode, so the code passed in is the process instance
            // that the case stands for. No paging or key filtering applies.
            var entities = await _context.CamundaTaskRepository.GetByExpression(x => x.ProcessInstanceCode == code );
            var refs = await _reference.GetByExpression(Builders<Reference<T>>.Filter.In(x => x.Code, entities.Select(entity => entity.RefCode).ToList()));

            return entities.Select(entity =>
            {
                var @ref = refs.FirstOrDefault(x => x.Code == entity.RefCode);
                return new RefCamundaTask<T>(entity, @ref);
            });
        }

        /// <summary>
        /// The code is a process definition key on the engine. Every dictionary entry becomes a
        /// process variable on the start request.
        /// </summary>
        public async Task StartCase(string code, Dictionary<string, object> variables)
        {
            var client = GetClient();
            var request = new StartProcessInstance();
            
            foreach(var (name, obj) in variables)
            {
                request.SetVariable(name, obj);
            }

            var instance = await client.ProcessDefinitions.ByKey(code).StartProcessInstance(request);
            // The engine's response is only written to the console; callers receive nothing back.
            System.Console.WriteLine(instance.ToString());
        }

        public async Task Complete(string code, Dictionary<string, object> variables)
        {
            var client = GetClient();
            // The code here is the engine's user task id, and the variables are sent with the
            // completion.
            var service = client.UserTasks[code];
            var request = new CompleteTask();

            foreach (var (name, obj) in variables)
            {
                request.SetVariable(name, obj);
            }

            await service.Complete(request);
        }

        public async Task<string> CreateRef(T document)
        {
            // The tag is the reference collection's name, so reference codes count separately from
            // history codes, and each day's count starts again at 1.
            var code = await GenerateCode(_reference.GetCollection().CollectionNamespace.CollectionName);
            var @ref = new Reference<T>
            {
                Code = code,
                Document = document,
                CreatedDate = DateTime.Now,
                LastModified = DateTime.Now,
                IsDeleted = false
            };

            await _reference.Add(@ref);
            return code;
        }

        public async Task UpdateRef(string code, T document)
        {
            // ReturnDocument.Before hands back the document as it was before the Set, which is the
            // old side of the comparison below. The update is applied before any history is
            // written.
            var @ref = await _reference.FindOneAndUpdate(
                Builders<Reference<T>>.Filter.Where(x => x.Code == code), 
                Builders<Reference<T>>.Update
                    .Set(x => x.Document, document)
                    .Set(x => x.LastModified, DateTime.Now),
                ReturnDocument.Before
            ) ?? throw new KeyNotFoundException("No reference has the code " + code);

            // Diffs the previous document against the new one, and the result becomes the Changes
            // of this History row.
            var compare = new ChangeComparable(@ref.Document, document);
            var change = new History
            {
                Changes = compare.Compare(),
                Code = await GenerateCode(_history.GetCollection().CollectionNamespace.CollectionName),
                RefCode = code,
                CreatedDate = DateTime.Now,
                LastModified = DateTime.Now,
                IsDeleted = false
            };

            await _history.Add(change);
        }

        public async Task<string> GenerateCode(string tag)
        {
            // Uses local server time, so the day boundary and the counter key follow the machine's
            // clock.
            string today = DateTime.Now.ToString("yyyyMMdd");
            var code = tag + "-" + today;
            // An atomic upsert with Inc: the first call of the day inserts the counter with Count
            // 1, and every later call adds 1. ReturnDocument.After returns the new value, so
            // concurrent callers each receive a different number.
            var sequence = await _ref.CodeGenerateRepository.GetCollection().FindOneAndUpdateAsync(
                Builders<CodeGenerate>.Filter.Where(x => x.Code == code),
                Builders<CodeGenerate>.Update
                    .SetOnInsert(x => x.Code, code)
                    .SetOnInsert(x => x.CreatedDate, DateTime.Now)
                    .Set(x => x.LastModified, DateTime.Now)
                    .Inc(x => x.Count, 1), 
                new FindOneAndUpdateOptions<CodeGenerate, CodeGenerate>
                {
                    IsUpsert = true,
                    ReturnDocument = ReturnDocument.After
                });

            // The counter key has a hyphen but the returned code does not: for tag "X", the third
            // call of a day returns "X", then the eight-digit day, then "0003". D4 only sets a
            // minimum, so count 12345 gives five digits.
            return string.Format("{0}{1}{2:D4}", tag, today, sequence.Count);
        }

        public async Task DeleteCase(string code)
        {
            await _context.CamundaCaseRepository.Delete(x => x.Code == code);
        }

        public async Task DeleteTask(string code)
        {
            await _context.CamundaTaskRepository.Delete(x => x.Code == code);
        }

        /// <summary>
        /// Each call builds a new client on a fresh HttpClient over one shared handler, so the
        /// connections are pooled and reused between calls.
        /// </summary>
        protected static CamundaClient GetClient()
        {
            return CamundaClient.Create(GetHttpClient());
        }

        private static HttpClient GetHttpClient()
        {
            // The base address comes from CAMUNDA_URL, read at the moment the client is built.
            var httpClient = new HttpClient(_handler, false)
            {
                BaseAddress = new Uri(CAMUNDA_URL)
            };

            // Sends HTTP Basic authentication built by GetToken, and asks for JSON responses.
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Basic " + GetToken());
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/json");

            return httpClient;
        }

        private static string GetToken()
        {
            var pass = AppSettings.Instance.Get("CAMUNDA_PASSWORD") ?? "demo";
            var user = AppSettings.Instance.Get("CAMUNDA_USER") ?? "demo";

            // Basic credentials are "user:pass" encoded as UTF-8 and then Base64.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pass));
        }
    }
}
