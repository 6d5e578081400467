namespace Priveren.Web.Common
{
    using System;

    /// <summary>
    /// An error of the client pages, carrying the description of what went wrong.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message)
            : base(message)
        {
        }
    }
}
