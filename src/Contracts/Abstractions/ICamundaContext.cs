/*
 * Context contract giving one repository for cases and one for tasks, on top of IContext.
 */
using DorleTor.Camunda.Infrastructures.Entities;
using DorleTor.Infrastructures.Contracts.Abstractions;

namespace DorleTor.Camunda.Infrastructures.Contracts.Abstractions
{
    public interface ICamundaContext : IContext
    {
        IRepository<CamundaCase> CamundaCaseRepository { get; }
        IRepository<CamundaTask> CamundaTaskRepository { get; }
    }
}
