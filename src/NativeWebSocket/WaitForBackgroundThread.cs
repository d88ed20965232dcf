/*
 * Awaiting an instance moves the rest of an async method onto a thread-pool thread.
 */
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public class WaitForBackgroundThread
    {
        public System.Runtime.CompilerServices.ConfiguredTaskAwaitable.ConfiguredTaskAwaiter GetAwaiter()
        {
            return Task.Run(() => { }).ConfigureAwait(false).GetAwaiter();
        }
    }
}
