using System;

namespace AngelXNA.Infrastructure.Console
{
    /// <summary>
    /// Marks a static method as a developer console command. InFinalBuild keeps the command
    /// available in a final (shipping) build; it is false unless set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ConsoleMethodAttribute : Attribute
    {
        public bool InFinalBuild { get; set; }
    }
}
