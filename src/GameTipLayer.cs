/*
 * Shows a short text banner that rises slowly and then removes itself. Calling UpdateTipText
 * places the banner at 40% of the parent's height and starts the movement. Update then raises the
 * anchors a little each frame until they reach 50%, and after that the object is destroyed 1.5
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GameTipLayer : MonoBehaviour
{
    public GameObject nodeTipText;

    /// <summary>
    /// Mirrors the vertical anchor value that Update writes to both anchorMin and anchorMax.
    /// </summary>
    float CurrentPostY;
    // -1 没开始 0开始 1完成
    int TipLayerState=-1;

    void Start()
    {

    }

    void Update()
    {
        // While the state is -1 (before UpdateTipText) or 1 (waiting for destruction), the banner
        // does not move.
        if (TipLayerState == 0)
        {
            // The step is per frame, not per second. Starting from 0.4, it reaches the 0.5 clamp
            // after about ten frames.
            CurrentPostY += 0.01f;
            if (CurrentPostY >= 0.5)
            {
                 CurrentPostY = 0.5f;
                TipLayerState = 1;
                // Setting the state to 1 before starting the coroutine keeps the coroutine from
                // being started again on later frames.
                StartCoroutine("DelectTipLayer");
            }
            RectTransform rect = GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, CurrentPostY);
            rect.anchorMax = new Vector2(1, CurrentPostY);
        }
    }

    IEnumerator DelectTipLayer()
    {
        yield return new WaitForSeconds(1.5f);
        Destroy(gameObject);
    }

    /// <summary>
    /// Must be called after instantiation, or the banner never moves and is never destroyed.
    /// </summary>
    public void UpdateTipText(string showTip)
    {
        nodeTipText.GetComponent<Text>().text = showTip;
        RectTransform rect = GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 0.4f);
        rect.anchorMax = new Vector2(1, 0.4f);

        CurrentPostY = 0.4f;
        TipLayerState = 0;
    }
}
