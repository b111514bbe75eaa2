/*
 * Declares a worker driven by a WorkerDelegate that reports idle, running, waiting or stopped and
 * can be notified, resumed, restarted or stopped.
 */
using gs.system;

namespace gs.worker
{
    public interface Worker
    {

        WorkerDelegate Delegate { get; set; }

        bool Idle { get; }

        bool Running { get; }

        bool Waiting { get; }

        bool Stopped { get; }

        void notify();

        void resume(int delay = 0);

        void restart();

        void stop();

    }
}
