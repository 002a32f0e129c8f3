/*
 * Sets up Web API at startup with attribute routes and a conventional "{controller}/{id}" route.
 * Removing the XML formatter leaves JSON for responses.
 */
using System;
using System.Web.Http;

public class GlobalAsax : System.Web.HttpApplication
{
    void Application_Start(object sender, EventArgs e)
    {
        GlobalConfiguration.Configure(Register);
    }
    private void Register(HttpConfiguration config) {
        config.MapHttpAttributeRoutes();

        config.Formatters.Remove(config.Formatters.XmlFormatter);

        config.Routes.MapHttpRoute(
            name: "DefaultApi",
            routeTemplate: "{controller}/{id}",
            defaults: new { id = RouteParameter.Optional }
        );
    }
}
