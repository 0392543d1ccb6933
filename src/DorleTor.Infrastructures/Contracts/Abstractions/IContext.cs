/*
 * Context contract for the repositories that every business document type T gets: its
 * references, its histories, and the shared code counters.
 */
using DorleTor.Infrastructures.Entities;

namespace DorleTor.Infrastructures.Contracts.Abstractions
{
    public interface IContext
    {
        IRepository<Reference<T>> ResolveReferenceRepository<T>() where T : BaseEntity;

        IRepository<History> ResolveHistoryRepository<T>() where T : BaseEntity;

        IRepository<CodeGenerate> CodeGenerateRepository { get; }
    }
}
