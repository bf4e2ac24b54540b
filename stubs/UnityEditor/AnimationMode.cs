// Part of the Unity editor stand-in (stubs/UnityEditor): animation recording mode (plain: never on).
namespace UnityEditor
{
    public class AnimationMode
    {
        public static bool InAnimationMode()
        {
            return false;
        }
    }
}
