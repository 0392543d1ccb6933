/*
 * Service contract for a business document type T. It pages and fetches cases and tasks wrapped
 * with their reference to T, reads histories by reference code, creates and updates the reference
 * document, and starts, completes or deletes cases and tasks. Page queries take a filter on the
 * stored entity, a page number, a page size that defaults to 10, and optional sort and projection
 * that default to null.
 */
using System;
using System.Linq.Expressions;
using DorleTor.Commons.Models;
using MongoDB.Driver;
using System.Threading.Tasks;
using DorleTor.Infrastructures.Entities;
using System.Collections.Generic;
using DorleTor.Camunda.Infrastructures.Models;

namespace DorleTor.Camunda.Infrastructures.Serivces.Abstractions
{
    public interface ICamundaService<T> where T : BaseEntity
    {
        Task<FetchResult<RefCamundaCase<T>>> GetCasePageByExpression(Expression<Func<Entities.CamundaCase, bool>> filter, int page, int quantity = 10, SortDefinition<Entities.CamundaCase> sort = null, ProjectionDefinition<Entities.CamundaCase> projection = null);

        Task<RefCamundaCase<T>> GetCaseByCode(string code);

        /// <summary>
        /// The pending variants take the same filter, paging, sort and projection arguments as the
        /// general queries.
        /// </summary>
        Task<FetchResult<RefCamundaCase<T>>> GetPendingCasePageByExpression(Expression<Func<Entities.CamundaCase, bool>> filter, int page, int quantity = 10, SortDefinition<Entities.CamundaCase> sort = null, ProjectionDefinition<Entities.CamundaCase> projection = null);

        Task<IEnumerable<RefCamundaTask<T>>> GetTasksByCase(string code);

        Task<IEnumerable<History>> GetHistoriesByRefCode(string code);

        Task<FetchResult<RefCamundaTask<T>>> GetPendingTaskPageByExpression(Expression<Func<Entities.CamundaTask, bool>> filter, int page, int quantity = 10, SortDefinition<Entities.CamundaTask> sort = null, ProjectionDefinition<Entities.CamundaTask> projection = null);

        Task<FetchResult<RefCamundaTask<T>>> GetTaskPageByExpression(Expression<Func<Entities.CamundaTask, bool>> filter, int page, int quantity = 10, SortDefinition<Entities.CamundaTask> sort = null, ProjectionDefinition<Entities.CamundaTask> projection = null);

        Task<RefCamundaTask<T>> GetTaskByCode(string code);

        Task<string> CreateRef(T document);
        Task UpdateRef(string code, T document);

        /// <summary>
        /// StartCase and Complete both take a code together with a dictionary of variables, while
        /// the deletes take only the code.
        /// </summary>
        Task StartCase(string code, Dictionary<string, object> variables);

        Task Complete(string code, Dictionary<string, object> variables);

        Task DeleteCase(string code);
        Task DeleteTask(string code);
    }
}
