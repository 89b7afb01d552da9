/*
 * Draws a vertical list of selectable items inside a GUILayout area. Every overload ends in one of
 * two full versions, for string[] or for GUIContent[]. They use the "List Item" style, which Unity
 * looks up by name in the current skin, and no double-click callback when none is given. The
 * caller keeps the selected index and passes it back each frame to get the possibly updated value.
 */
using UnityEngine;

public class GUILayoutx
{
	public delegate void DoubleClickCallback (int index);

	public static int SelectionList (int selected, string[] list)
	{
		return SelectionList (selected, list, "List Item", null);
	}

	public static int SelectionList (int selected, GUIContent[] list)
	{
		return SelectionList (selected, list, "List Item", null);
	}

	public static int SelectionList (int selected, string[] list, DoubleClickCallback callback)
	{
		return SelectionList (selected, list, "List Item", callback);
	}

	public static int SelectionList (int selected, string[] list, GUIStyle elementStyle)
	{
		return SelectionList (selected, list, elementStyle, null);
	}

	public static int SelectionList (int selected, GUIContent[] list, DoubleClickCallback callback)
	{
		return SelectionList (selected, list, "List Item", callback);
	}

	public static int SelectionList (int selected, GUIContent[] list, GUIStyle elementStyle)
	{
		return SelectionList (selected, list, elementStyle, null);
	}

	public static int SelectionList (int selected, string[] list, GUIStyle elementStyle, DoubleClickCallback callback)
	{
		// Each item claims a layout rect on every event, so the layout pass and later passes see
		// the same rects.
		for (int i = 0; i < list.Length; i++)
		{
			Rect r = GUILayoutUtility.GetRect (new GUIContent (list[i]), elementStyle);

			bool hover = r.Contains (Event.current.mousePosition);

			// A double click sends a MouseDown with clickCount 1 first, which selects the item.
			// The second MouseDown has clickCount 2 and fires the callback.
			if (hover && Event.current.type == EventType.MouseDown && Event.current.clickCount == 1)
			{
				selected = i;
				// Use marks the event as consumed, so later items and controls no longer see a
				// MouseDown.
				Event.current.Use ();
			}

			else if (hover && callback != null && Event.current.type == EventType.MouseDown && Event.current.clickCount == 2)
			{
				callback (i);
				Event.current.Use ();
			}

			else if (Event.current.type == EventType.Repaint)
			{
				// The highlighted item is drawn in the style's "on" state. For example, with
				// selected 2, clicking item 0 sets selected to 0 and returns it, and item 0 then
				// draws highlighted.
				elementStyle.Draw (r, list[i], hover, false, i == selected, false);
			}
		}
		return selected;
	}

	/// <summary>
	/// Same logic as the string[] version, but it measures and draws the GUIContent directly.
	/// </summary>
	public static int SelectionList (int selected, GUIContent[] list, GUIStyle elementStyle, DoubleClickCallback callback)
	{
		for (int i = 0; i < list.Length; i++)
		{
			Rect r = GUILayoutUtility.GetRect (list[i], elementStyle);

			bool hover = r.Contains (Event.current.mousePosition);

			if (hover && Event.current.type == EventType.MouseDown && Event.current.clickCount == 1)
			{
				selected = i;
				Event.current.Use ();
			}

			else if (hover && callback != null && Event.current.type == EventType.MouseDown && Event.current.clickCount == 2)
			{
				callback (i);
				Event.current.Use ();
			}

			else if (Event.current.type == EventType.Repaint)
			{
				elementStyle.Draw (r, list[i], hover, false, i == selected, false);
			}
		}
		return selected;
	}
}
