/*
 * Tags a handler class with a command number, casting the constructor argument, such as an enum
 * member, to int.
 */
using System;

namespace ChimaeraPlatform
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CommandHandlerAttribute : Attribute
    {
        public readonly int command;
        public CommandHandlerAttribute(object command)
        {
            this.command = (int)command;
        }
    }
}
