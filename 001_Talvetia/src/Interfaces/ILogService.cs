/*
 * Logging with error, info and debug levels, each taking a tag and a message.
 */
namespace TalveTia.Interfaces
{
    public interface ILogService
    {
        void Error(string tag, string msg);
        void Info(string tag, string msg);
        void Debug(string tag, string msg);
    }
}
