/*
 * Lists the three states a task can be in: Running, Stoped, Suspended.
 */
namespace MelvaTia
{
    public enum  TaskStatus
    {
        Running,
        Stoped,
        Suspended
    }
}
