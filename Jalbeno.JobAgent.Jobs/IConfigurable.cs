/*
 * Generic hook for receiving a configuration value; the contravariant T lets IConfigurable<object>
 * serve where IConfigurable<string> is expected.
 */
namespace Jalbeno.JobAgent.Jobs
{
    public interface IConfigurable<in T>
    {
        void Configure(T configuration);
    }
}
