/*
 * ITask declares a parameterless Execute; the Execute overloads of Task do nothing until
 * overridden, and Worker threads call them.
 */
namespace WELVOLIA.Common
{
  public interface ITask
  {
    void Execute();
  } // ITask

  public class Task
  {
    protected Worker m_worker;

    internal void SetWorker(Worker Worker)
    {
      m_worker = Worker;
    } // SetWorker

    public virtual void Execute()
    {
    }

    public virtual void Execute(Task[] Tasks)
    {
    }
  }
}
