// Stands in for Cysharp UniTask's DelayType: which clock a delay counts on.
namespace Cysharp.Threading.Tasks
{
    public enum DelayType
    {
        UnscaledDeltaTime
    }
}
