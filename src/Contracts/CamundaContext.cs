/*
 * Database context exposing one repository for cases and one for tasks. The injected builder is
 * handed to BaseContext, and each repository resolution builds a new CamundaRepository over the
 * database from GetDatabase.
 */
using DorleTor.Camunda.Infrastructures.Entities;
using DorleTor.Camunda.Infrastructures.Contracts.Abstractions;
using DorleTor.Infrastructures.Contracts;
using DorleTor.Infrastructures.Contracts.Abstractions;

namespace DorleTor.Camunda.Infrastructures.Contracts
{
    public class CamundaContext : BaseContext, ICamundaContext
    {
        public CamundaContext(ICamundaDbBuilder builder) : base(builder)
        { }

        /// <summary>
        /// Evaluated anew on every access. The name "case" is passed to the base class's named
        /// ResolveRepository overload.
        /// </summary>
        public IRepository<CamundaCase> CamundaCaseRepository => ResolveRepository<CamundaCase>("case");

        public IRepository<CamundaTask> CamundaTaskRepository => ResolveRepository<CamundaTask>("task");

        /// <summary>
        /// Returns a fresh repository on each call; nothing is cached here.
        /// </summary>
        public override IRepository<T> ResolveRepository<T>() => new CamundaRepository<T>(GetDatabase());
    }
}
