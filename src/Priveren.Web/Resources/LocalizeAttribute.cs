namespace Priveren.Web.Resources
{
    using System;

    /// <summary>
    /// Names the resources a page or control takes its texts from, and how it asks for them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizeAttribute : Attribute
    {
        public enum LocalizeMode
        {
            LocLocalize,
            Named,
            GetString
        }

        public string ResourceBaseName { get; set; }

        public LocalizeMode Mode { get; set; }
    }
}
