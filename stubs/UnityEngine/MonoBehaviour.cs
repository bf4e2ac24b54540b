// Part of the Unity engine stand-in (stubs/UnityEngine): the base class of scripts.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
    }
}
