/*
 * Destroys the GameObject carrying this component when the method is called.
 */
using UnityEngine;

public class ResetLevelDelete : MonoBehaviour
{


    public void RemoveToReset()
    {
        Destroy(this.gameObject);
    }
}
