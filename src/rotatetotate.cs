using UnityEngine;

public class rotatetotate : MonoBehaviour
{
    /// <summary>
    /// Rotation is frame-rate independent because it scales by Time.deltaTime.
    /// </summary>
    public float rotateSpeed = 200.0f;               // degrees per second, adjust as desired

    RectTransform rectComponent;
    UnityEngine.UI.Image imageComp;

    private void Start()
    {
        rectComponent = GetComponent<RectTransform>();
        imageComp = rectComponent.GetComponent<UnityEngine.UI.Image>();
    }

    void Update()
    {
        float rotateByDegrees = rotateSpeed * Time.deltaTime;
        // Positive Z spins the icon counter-clockwise on screen.
        rectComponent.Rotate(0, 0, rotateByDegrees);    // Z axis rotation of the Transform
    }
}
