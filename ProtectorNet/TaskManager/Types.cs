/*
 * Job lifecycle states and job kinds; the TaskType values are bit flags.
 */
namespace ProtectorNet.TaskManager;
public enum ExecutionStatus : byte
{
    Waiting = 0,
    Executing = 1,
    Executed = 2,
    Cancelled = 99
}

public enum TaskType : byte
{
    System = 0x01,
    Linking = 0x02
}
