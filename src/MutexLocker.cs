/*
 * Holds a Mutex for the span of a using block: the constructor blocks in WaitOne until the mutex
 * is acquired, and Dispose releases it.
 */
using System;
using System.Threading;

namespace FenlaVex
{
    /// <summary>
    /// usingの間Mutexを保持する
    /// </summary>
    public class MutexLocker : IDisposable
    {
        private Mutex _mutex;

        public MutexLocker(Mutex mutex)
        {
            _mutex = mutex;
            _mutex.WaitOne();
        }

        public void Dispose()
        {
            _mutex.ReleaseMutex();
        }
    }
}
