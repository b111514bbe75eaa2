/*
 * Declares the callbacks a worker is given, which check for work, do it and go idle, plus a
 * Dispatch event that carries a string.
 */
namespace gs.worker
{
    public delegate void WorkerDelegateEvent(object sender, string args);

    public interface WorkerDelegate
    {
        event WorkerDelegateEvent Dispatch;

        bool hasWork(Worker worker);

        void doWork(Worker worker);

        void idle(Worker worker);
    }
}
