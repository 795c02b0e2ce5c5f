/*
 * Runs an async operation up to a fixed number of attempts, logging each failure, pausing between
 * attempts, and rethrowing the final exception unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenvatix.Matter.Shared;

namespace Zenvatix.Matter.Core.Utilities;

internal static class RetryHelper
{
    private const string MOD = "Matter/RetryHelper";

    /// <summary>
    /// With the defaults there are 4 attempts and at most 3 pauses of 500 ms. A maxRetries below 1
    /// runs nothing and reaches the exception at the end.
    /// </summary>
    public static async Task<T> RetryAsync<T>(Func<Task<T>> action, string label, int maxRetries = 4, int delayMs = 500, CancellationToken cancellationToken = default)
    {
        for (int attempt = 1; attempt <= maxRetries; attempt++)
        {
            try
            {
                return await action();
            }
            catch (Exception ex)
            {
                Logger.Warning(MOD, nameof(RetryAsync), $"FAILED ATTEMPT #{attempt}, {label}, Exception: {ex.GetType().Name}, Message: {ex.Message}");

                if (attempt == maxRetries)
                {
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }

                await Task.Delay(delayMs, cancellationToken);
            }
        }

        // Reached only when maxRetries is less than 1, because every attempt either returns or, on
        // the last one, rethrows.
        throw new Exception("Unexpected retry logic failure");
    }
}
