/*
 * Builds the deployment root by appending a "MassDeployer" folder to the domain's SysVol policies
 * path, and reports whether that folder exists. Both methods log their entry and exit through
 * Tracer.
 */
using System.IO;
using ElreVan.Policy.Utilities;

namespace ElreVan.Policy
{
	public class AppUtil
	{
        public static bool CheckRootPathExist()
        {
            bool result = false;
            Tracer.LogEntrace();

            string rootPath = GetRootPath();
            // An empty or null domain path means there is no root, so the result stays false and
            // the file system is never checked.
            if (!string.IsNullOrEmpty(rootPath))
            {
                result = Directory.Exists(rootPath);
            }

            Tracer.LogExit(result);
            return result;
        }

        public static string GetRootPath()
        {
            Tracer.LogEntrace();

            string result = null;
            string domainPolicyPath = DomainUtility.GetDomainSysVolPoliciesPath();

            if (!string.IsNullOrEmpty(domainPolicyPath))
            {
                result = Path.Combine(domainPolicyPath, "MassDeployer");
            }
            
            Tracer.LogExit(result);
            return result;
        }
    }
}
