/*
 * Lifecycle states of a task's activity; the explicit numbers keep each member's value fixed if
 * members are reordered.
 */
namespace DorleTor.Camunda.Infrastructures.Enums
{
    public enum ActivityInstanceState
    {
        DEFAULT = 0,
        SCOPE_COMPLETE = 1,
        CANCELED = 2,
        STARTING = 3,
        ENDING = 4
    }
}
