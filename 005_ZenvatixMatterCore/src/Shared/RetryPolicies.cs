/*
 * Retry policies shared by the library: each runs an async operation up to a fixed number of
 * attempts, logging each failure, pausing between attempts and rethrowing the last exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvatix.Matter.Shared;

public static class RetryPolicies
{
    /// <summary>
    /// Starting the mDNS layer: 3 attempts, 1 s apart.
    /// </summary>
    public static readonly RetryPolicy MdnsInitialisationRetry = new RetryPolicy("mDNS initialisation", 3, 1000);
}

public sealed class RetryPolicy
{
    private const string MOD = "Matter/RetryPolicy";
    private readonly string _label;
    private readonly int _attempts;
    private readonly int _delayMs;

    public RetryPolicy(string label, int attempts, int delayMs)
    {
        _label = label;
        _attempts = attempts;
        _delayMs = delayMs;
    }

    public async Task ExecuteAsync(Func<Task> action, CancellationToken cancellationToken)
    {
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                await action();
                return;
            }
            catch (Exception ex) when (attempt < _attempts && !(ex is OperationCanceledException))
            {
                Logger.Warning(MOD, nameof(ExecuteAsync), $"FAILED ATTEMPT #{attempt}, {_label}, Exception: {ex.GetType().Name}, Message: {ex.Message}");
                await Task.Delay(_delayMs, cancellationToken);
            }
        }
    }
}
