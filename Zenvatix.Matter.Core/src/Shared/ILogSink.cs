namespace Zenvatix.Matter.Shared;

/// <summary>
/// Where the library's log goes: a host sets one in <see cref="Logger.Sink" />.
/// </summary>
public interface ILogSink
{
    void Info(string module, string methodId, string fmt, params object[] args);
    void Warning(string module, string methodId, string fmt, params object[] args);
    void Error(string module, string methodId, string fmt, params object[] args);
    void Debug(string module, string methodId, string fmt, params object[] args);
    void WriteLine(string message);
}
