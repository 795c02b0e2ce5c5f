/*
 * Retry policies shared by the library: each runs an async operation through RetryHelper with its
 * own number of attempts and pause.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenvatix.Matter.Core.Utilities;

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
    private readonly string _label;
    private readonly int _attempts;
    private readonly int _delayMs;

    public RetryPolicy(string label, int attempts, int delayMs)
    {
        _label = label;
        _attempts = attempts;
        _delayMs = delayMs;
    }

    public Task ExecuteAsync(Func<Task> action, CancellationToken cancellationToken)
    {
        return RetryHelper.RetryAsync(async () => { await action(); return true; }, _label, _attempts, _delayMs, cancellationToken);
    }
}
