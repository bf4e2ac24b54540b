// Part of the Unity engine stand-in (stubs/UnityEngine): the audio source component (no sound is played).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
    }
}
