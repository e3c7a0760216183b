using System;

namespace Ralbevel.Exceptions
{
    /// <summary>
    /// A component the program needs could not be created.
    /// </summary>
    public class MissingComponentException : Exception
    {
        public MissingComponentException(string component, ActionType action)
            : base("The component " + component + " is missing or damaged.")
        {
        }
    }
}
