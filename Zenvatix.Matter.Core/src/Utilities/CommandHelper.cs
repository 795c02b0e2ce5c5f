/*
 * Debounces commands across every caller in the process. Each call cancels the previous call's
 * delay and starts its own 100 ms delay. It returns true when a newer call cancelled it and false
 * when its delay ran out undisturbed, so only the last call of a quick burst gets false.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Core.Utilities
{
    public static class CommandHelper
    {
        private static readonly object _lock = new object();
        private static CancellationTokenSource _debounceCts;

        public static async Task<bool> DelayCommand()
        {
            CancellationTokenSource cts;

            lock (_lock)
            {
                _debounceCts?.Cancel();
                _debounceCts = new CancellationTokenSource();
                cts = _debounceCts;
            }

            try
            {
                await Task.Delay(100, cts.Token);
                return false; // Did NOT cancel
            }
            catch (TaskCanceledException)
            {
                return true; // WAS cancelled
            }
        }
    }
}
