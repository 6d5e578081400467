namespace ASP
{
    /// <summary>
    /// The application class that the Web Forms designer code of the pages names (ApplicationInstance).
    /// The site has no Global.asax: the application runs as a plain HttpApplication.
    /// </summary>
    public class global_asax : System.Web.HttpApplication
    {
    }
}
