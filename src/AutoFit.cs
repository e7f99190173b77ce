/*
 * Stretches this object's RectTransform over the device safe area by turning the pixel rectangle
 * Unity reports into anchors. It runs once on Awake, and Refresh applies the rectangle only when
 * it differs from the last one applied.
 */
using UnityEngine;

public class AutoFit : MonoBehaviour
{
    RectTransform Panel;
    /// <summary>
    /// Starts as an empty rect so that the first Refresh sees a difference and applies the real
    /// safe area.
    /// </summary>
    Rect LastSafeArea = new Rect(0, 0, 0, 0);

    void Awake()
    {
        Panel = GetComponent<RectTransform>();
        Refresh();
    }

    void Refresh()
    {
        Rect safeArea = GetSafeArea();
        if (safeArea != LastSafeArea)
        {
            ApplySafeArea(safeArea);
        }
    }

    Rect GetSafeArea()
    {
        return Screen.safeArea;
    }

    void ApplySafeArea(Rect r)
    {
        LastSafeArea = r;

        var showSize = LastSafeArea.size;

        Debug.LogFormat("Current Screen {0},SafeArea {1},ShowSize{2}", new Vector2(Screen.width, Screen.height), r.size, showSize);
        // Convert safe area rectangle from absolute pixels to normalised anchor coordinates
        Vector2 anchorMin = r.position;
        Vector2 anchorMax = r.position + r.size;

        anchorMin.x += (r.width - showSize.x) / 2f;
        anchorMin.y += (r.height - showSize.y) / 2f;

        anchorMax.x -= (r.width - showSize.x) / 2f;
        anchorMax.y -= (r.height - showSize.y) / 2f;

        // Dividing by the screen size in pixels turns the corners into 0–1 anchors. For example, a
        // 1080x2400 screen with safe area (0,80,1080,2240) gives anchorMin (0, 0.033) and
        // anchorMax (1, 0.967).
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;
        Panel.anchorMin = anchorMin;
        Panel.anchorMax = anchorMax;
    }
}
