/*
 * Makes the alpha of this object's Text, or of its Image when there is no Text, rise and fall
 * every frame in one-second ramps.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeInAndOut : MonoBehaviour
{
    private float ChangeTime;
    private bool isFadeOut;
    // Use this for initialization
    void Start()
    {

    }


    private void Update()
    {
        Text button = GetComponent<Text>();
        Color newColor;

        if (button != null)
        {
            newColor = button.color;
        }
        else
        {
            Image testImg = GetComponent<Image>();
            newColor = testImg.color;
        }

        ChangeTime += Time.deltaTime;
        // Once a second the direction flips and the timer restarts, so alpha goes 0→1 and then
        // 1→0. For example, 0.3 s into a fade-out gives alpha 0.7.
        if (ChangeTime > 1)
        {
            isFadeOut = !isFadeOut;
            ChangeTime = 0;
        }
       
        if (isFadeOut)
        {
            newColor.a = 1 - ChangeTime;
        }
        else
        {
            newColor.a = ChangeTime;
        }
        if (button != null)
        {
            button.color = newColor;
            
        }else{
            Image testImg = GetComponent<Image>();
            testImg.color = newColor;
        }
    }
}
