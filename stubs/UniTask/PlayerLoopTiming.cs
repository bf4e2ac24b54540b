// Stands in for Cysharp UniTask's PlayerLoopTiming: the point of the frame a continuation runs at.
namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update
    }
}
