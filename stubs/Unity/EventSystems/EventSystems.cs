// Stand-in for Unity's event system (UnityEngine.EventSystems): the pointer handlers the game
// implements; the host calls them with a PointerEventData.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
