/*
 * Builder contract for the workflow's database: the connection settings of IDbBuilder, under a
 * type of its own so that a context asks for the Camunda store by name.
 */
using DorleTor.Infrastructures.Contracts.Abstractions;

namespace DorleTor.Camunda.Infrastructures.Contracts.Abstractions
{
    public interface ICamundaDbBuilder : IDbBuilder
    { }
}
