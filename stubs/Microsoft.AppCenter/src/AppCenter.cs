// Stand-in for the App Center SDK (analytics and crash reporting service), which is not served
// here: only the names the test tool's Program calls. It sends nothing anywhere: Start notes the
// services, TrackEvent and TrackError write one line to the trace output when started.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static readonly List<Type> Services = new List<Type>();

        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            foreach (var service in services.Where(s => !Services.Contains(s))) Services.Add(service);
        }

        internal static bool IsStarted(Type service) => Configured && Services.Contains(service);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics))) return;
            Trace.WriteLine($"AppCenter stand-in: event {name}" +
                            (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        public string Id { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
        public object Exception { get; internal set; }
    }

    public delegate void SendingErrorReportEventHandler(object sender, SendingErrorReportEventArgs e);

    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);

    public static class Crashes
    {
        public static event SendingErrorReportEventHandler SendingErrorReport;

        // Never raised: there is no service to fail.
        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport;

        /// <summary>
        /// Nothing is sent: the report is announced to SendingErrorReport and written to the trace
        /// output.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Crashes))) return;
            var report = new ErrorReport { Id = Guid.NewGuid().ToString(), Exception = exception };
            SendingErrorReport?.Invoke(null, new SendingErrorReportEventArgs { Report = report });
            Trace.WriteLine($"AppCenter stand-in: error {exception.GetType().Name}: {exception.Message}");
        }
    }
}
