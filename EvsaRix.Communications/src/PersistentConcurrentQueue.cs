/*
 * Subclasses ConcurrentQueue without adding state or behaviour, so it works exactly like the base
 * queue.
 */
using System.Collections.Concurrent;

namespace EvsaRix.Communications
{
    public class PersistentConcurrentQueue<T> : ConcurrentQueue<T>
    {
        public PersistentConcurrentQueue()
        {
        }
    }
}
