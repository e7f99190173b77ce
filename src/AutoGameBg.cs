/*
 * Sets a uniform scale on Start in two steps. It first fits the rect inside the screen by the
 * smaller ratio, then uses the larger screen-to-fitted-size ratio plus 0.1 as localScale.
 */
using UnityEngine;

public class AutoGameBg : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        RectTransform rect = GetComponent<RectTransform>();
        float cx = Screen.width / rect.rect.width;
        float cy = Screen.height / rect.rect.height;
        float c = Mathf.Min(cx, cy);
        Vector2 size_now = new Vector2(rect.rect.width * c, rect.rect.height * c);
        cx = Screen.width / size_now.x;
        cy = Screen.height / size_now.y;
        c = Mathf.Max(cx, cy) + 0.1f;
        rect.localScale = new Vector3(c, c, c);
    }
}
