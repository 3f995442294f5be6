// Stand-in for the settings, log and service-message types of Fenlalio.CommonLibrary.
namespace Fenlalio.CommonLibrary.Common
{
    using System.Configuration;

    public static class CommonSettings
    {
        public static string ApplicationName => ConfigurationManager.AppSettings["ApplicationName"];

        public static string SystemCompanyCode => ConfigurationManager.AppSettings["SystemCompanyCode"];

        public static string SystemUserCode => ConfigurationManager.AppSettings["SystemUserCode"];
    }
}

namespace Fenlalio.CommonLibrary.Helpers
{
    using System;

    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        public void Error(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}

namespace Fenlalio.CommonLibrary.SOA
{
    public class RequestMessageInfo
    {
        public string ApplicationName { get; set; }

        public string CompanyCode { get; set; }

        public string UserCode { get; set; }
    }
}

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    using System;

    public class ApplicationInfo
    {
        public string ClientApplicationName { get; set; }

        public DateTime ClientApplicationDateTime { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }

        public string LoggedCompanyCode { get; set; }
    }

    public class ProcessInfo
    {
    }
}
