/*
 * Enumerations shared across the policy code. Each type's first member is its default value, so an
 * unset ScheduleType field reads as RunOnce.
 */
namespace ElreVan.Policy
{
	public enum ConfigurationType
	{
		Computer,
		User
	}

    public enum TargetType
    {
        Domain,
        OU,
        Group,
        Computer,
        User
    }

    public enum CopyOption
    {
        None,
        CopyFile,
        CopyFolder
    }

    public enum PolicyMode
    {
        Startup,
        Logon,
        Refresh
    }

    public enum ScheduleType
    {
        RunOnce,
        RunUntilSuccess,
        RunRegularly,
        RunOnlyIfNetworkNotReachable
    }
}
