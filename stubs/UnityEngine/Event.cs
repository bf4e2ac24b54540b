// Part of the Unity engine stand-in (stubs/UnityEngine): the GUI event being handled; the host sets its type and mouse position.
namespace UnityEngine
{
    public sealed class Event
    {
        private static readonly Event CurrentEvent = new Event();

        /// <summary>One event the host reuses for every draw pass (see GUIHost).</summary>
        public static Event current
        {
            get { return CurrentEvent; }
        }

        public EventType type { get; set; } = EventType.Repaint;

        public Vector2 mousePosition { get; set; }

        /// <summary>Marks the event handled, so later controls in the pass ignore it.</summary>
        public void Use()
        {
            type = EventType.Used;
        }
    }
}
