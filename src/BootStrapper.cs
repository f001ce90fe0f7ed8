/*
 * Configures the Nancy web host with a fixed root directory, cookie-based sessions, detailed error
 * pages and static file routes for images, scripts and stylesheets. Nancy calls these overrides
 * itself during startup, and the static routes resolve against the path that
 * SelfHostRootPathProvider returns.
 */
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.Session;
using System.Security.Claims;
using Mongoose.Common;
using SxL.Common;

namespace BRARETIA.TeltonikaSMSAlarmConnector
{
    public class Bootstrapper : DefaultNancyBootstrapper
    {
        protected override IRootPathProvider RootPathProvider
        {
            get { return new SelfHostRootPathProvider(); }
        }

        protected override void ApplicationStartup(Nancy.TinyIoc.TinyIoCContainer container, Nancy.Bootstrapper.IPipelines pipelines)
        {
            base.ApplicationStartup(container, pipelines);

            // Session data is carried in cookies through hooks added to the pipelines Nancy passes
            // in here.
            CookieBasedSessions.Enable(pipelines);

            StaticConfiguration.DisableErrorTraces = false;
        }

        protected override void ConfigureConventions(NancyConventions nancyConventions)
        {
            base.ConfigureConventions(nancyConventions);
            // Each request path prefix maps to a folder of the same name under the root path, so
            // /js/app.js is served from js/app.js there.
            nancyConventions.StaticContentsConventions.Add(StaticContentConventionBuilder.AddDirectory("/images", @"images"));
            nancyConventions.StaticContentsConventions.Add(StaticContentConventionBuilder.AddDirectory("/js", @"js"));
            nancyConventions.StaticContentsConventions.Add(StaticContentConventionBuilder.AddDirectory("/css", @"css"));
        }
    }

    public class SelfHostRootPathProvider : IRootPathProvider
    {
        public string GetRootPath()
        {
             // The root is a fixed directory, not one derived from the running assembly, and it is
             // logged on every call.
             string WindowsServicePath = "C:\\Program Files (x86)\\Schneider Electric\\SmartConnector";
             
            Logger.LogInfo(LogCategory.Api, "Nancy Server root path is: " + WindowsServicePath);
            return WindowsServicePath;


        }
    }
}
