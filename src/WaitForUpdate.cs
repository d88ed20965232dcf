/*
 * Makes "await new WaitForUpdate()" resume on Unity's main thread. GetAwaiter posts a coroutine
 * through MainThreadUtil. The coroutine yields this instruction and then completes the awaiter,
 * which invokes the continuation the compiler registered.
 */
using System.Collections;
using UnityEngine;

public class WaitForUpdate : CustomYieldInstruction
{
    /// <summary>
    /// False means the yield ends as soon as Unity checks it, so the wait only serves to hop onto
    /// the main thread.
    /// </summary>
    public override bool keepWaiting => false;

    public MainThreadAwaiter GetAwaiter()
    {
        var awaiter = new MainThreadAwaiter();
        MainThreadUtil.Run(CoroutineWrapper(this, awaiter));
        return awaiter;
    }

    public static IEnumerator CoroutineWrapper(IEnumerator theWorker, MainThreadAwaiter awaiter)
    {
        yield return theWorker;
        // This runs inside a coroutine, so the awaiting code continues on the main thread.
        awaiter.Complete();
    }

    public class MainThreadAwaiter : System.Runtime.CompilerServices.INotifyCompletion
    {
        System.Action continuation;

        public bool IsCompleted { get; set; }

        public void GetResult() { }

        public void Complete()
        {
            IsCompleted = true;
            continuation?.Invoke();
        }
        
        void System.Runtime.CompilerServices.INotifyCompletion.OnCompleted(System.Action continuation)
        {
            this.continuation = continuation;
        }
    }
}
