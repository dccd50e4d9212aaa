// Stand-in for the uLink networking plug-in, not the real one: only the base class that src/ uses.
// Inside Unity the plug-in's own assembly replaces this file.
namespace uLink
{
    /// <summary>
    /// Stand-in for the plug-in's script base class, a UnityEngine.Object like the engine's own.
    /// </summary>
    public class MonoBehaviour : UnityEngine.Object
    {
    }
}
