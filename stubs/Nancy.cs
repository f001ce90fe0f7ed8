// Stand-in for Nancy, the web framework that the connector's Bootstrapper configures: it keeps the
// configuration (root path, static content conventions, settings) and serves nothing.
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.TinyIoc;
using System;
using System.Collections.Generic;
using System.IO;

namespace Nancy
{
    public interface IRootPathProvider
    {
        string GetRootPath();
    }

    public static class StaticConfiguration
    {
        public static bool DisableErrorTraces { get; set; }
    }

    public class DefaultNancyBootstrapper
    {
        public NancyConventions Conventions { get; } = new NancyConventions();
        public string RootPath { get; private set; }

        protected virtual IRootPathProvider RootPathProvider
        {
            // This gives null in this stub, so Initialise throws unless a subclass overrides it;
            // Nancy's own bootstrapper supplies a default provider.
            get { return null; }
        }

        public void Initialise()
        {
            RootPath = RootPathProvider.GetRootPath();
            ConfigureConventions(Conventions);
            ApplicationStartup(new TinyIoCContainer(), null);
        }

        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
        }

        protected virtual void ConfigureConventions(NancyConventions nancyConventions)
        {
        }
    }
}

namespace Nancy.Bootstrapper
{
    public interface IPipelines
    {
    }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        // Each maps a request path and the root path to the file it serves, or null.
        public List<Func<string, string, string>> StaticContentsConventions { get; } = new List<Func<string, string, string>>();
    }

    public static class StaticContentConventionBuilder
    {
        public static Func<string, string, string> AddDirectory(string requestedPath, string contentPath)
        {
            return (path, rootPath) => path.StartsWith(requestedPath + "/") ? Path.Combine(rootPath, contentPath, path.Substring(requestedPath.Length + 1)) : null;
        }
    }
}

namespace Nancy.Session
{
    public static class CookieBasedSessions
    {
        /// <summary>
        /// Does nothing in this stub; Nancy's own version hooks cookie session loading and saving
        /// into the pipelines.
        /// </summary>
        public static void Enable(IPipelines pipelines)
        {
        }
    }
}

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
    }
}

namespace Nancy.Json
{
    public class JavaScriptSerializer : System.Web.Script.Serialization.JavaScriptSerializer
    {
    }
}
