// Stand-in for Unity (coroutine yield instructions): what a coroutine may yield; EngineLoop resumes it.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : CustomYieldInstruction
    {
        bool done;
        /// <summary>
        /// Unlike Unity's read-only isDone, this can be set; setting it to true raises completed
        /// once.
        /// </summary>
        public bool isDone
        {
            get { return done; }
            set
            {
                if (done == value) return;
                done = value;
                if (done && completed != null) completed(this);
            }
        }
        public override bool keepWaiting { get { return !isDone; } }
        public event Action<AsyncOperation> completed;
    }
}
