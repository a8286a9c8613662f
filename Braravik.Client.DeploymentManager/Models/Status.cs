namespace Braravik.Client.DeploymentManager.Models
{
    /// <summary>
    /// State of a batch row. Unknown comes first so that a new row starts Unknown until queried.
    /// </summary>
    public enum Status
    {
        Unknown,
        Installed,
        NotInstalled,
        Failed
    }
}
