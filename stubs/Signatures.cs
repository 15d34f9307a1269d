// Stand-in for the host agent's framework: types that this module names only in signatures.
namespace dradaria.agent.framework.Communication
{
    /// <summary>
    /// A file that the agent downloads
    /// </summary>
    public class GenericFileComponent
    {
    }
}

namespace dradaria.agent.framework.serverproxy
{
    /// <summary>
    /// A configuration entry sent by the server
    /// </summary>
    public class T_Config
    {
    }
}

namespace System
{
    /// <summary>
    /// A setting that is on, off, or not set
    /// </summary>
    public enum TriState
    {
        False,
        True,
        Undefined
    }
}
