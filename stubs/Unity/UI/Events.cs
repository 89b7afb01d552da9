// Stand-in for Unity's events (UnityEngine.Events): GameView imports the namespace and takes no type from it.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
