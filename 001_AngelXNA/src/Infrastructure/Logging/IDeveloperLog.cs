/*
 * Declares a string log with a readable and writable Enabled flag.
 */
namespace AngelXNA.Infrastructure.Logging
{
    public interface IDeveloperLog
    {
        void Log(string val);
        bool Enabled { get; set; }
    }
}
