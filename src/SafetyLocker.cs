/*
 * Calls Lock on an ISafetyObject when constructed and Unlock when disposed, so a using block keeps
 * the object locked throughout.
 */
using System;

namespace FenlaVex
{
    /// <summary>
    /// 生成時にロックし、破棄時にアンロックするロックオブジェクト
    /// </summary>
    public class SafetyLocker : IDisposable
    {
        private ISafetyObject _target;

        public SafetyLocker(ISafetyObject target)
        {
            _target = target;
            _target.Lock();
        }

        public void Dispose()
        {
            _target.Unlock();
        }
    }
}
